/*
 * Exception for a missing named item; it builds its own message from the name and, optionally, the
 * workbook name.
 */
using System;

namespace XlInterface.Exceptions
{
    public class NamedItemDoesNotExist : Exception
    {
        public NamedItemDoesNotExist(string name)
            : base($"Named item {name} doesn't exist.")
        {
        }

        public NamedItemDoesNotExist(string name, string workbookName)
            : base($"Named item {name} doesn't exist in workbook {workbookName}.")
        {
        }
    }
}
