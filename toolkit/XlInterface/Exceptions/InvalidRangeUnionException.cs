/*
 * Its message names both worksheets; a null worksheet yields an empty name instead of another
 * exception.
 */
using System;

namespace XlInterface.Exceptions
{
    public class InvalidRangeUnionException : Exception
    {
        public InvalidRangeUnionException(IWorksheet worksheet, IWorksheet otherWorksheet)
            : base($"Can't unite a range of worksheet {worksheet?.Name} with a range of worksheet {otherWorksheet?.Name}.")
        {
        }
    }
}
