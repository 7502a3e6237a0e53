/*
 * Exception type with a parameterless constructor and a message constructor; it adds no state or
 * behaviour.
 */
using System;

namespace ResearchUtilities.ModelModifications.Exceptions
{
    public class AnchorRowHasNoNameException : Exception
    {
        public AnchorRowHasNoNameException() { }

        public AnchorRowHasNoNameException(string message) : base(message) { }
    }
}
