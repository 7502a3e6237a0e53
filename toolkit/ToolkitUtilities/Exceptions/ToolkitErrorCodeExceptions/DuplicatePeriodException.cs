/*
 * A toolkit exception for duplicate periods, with error code 2.2.2, a fixed title, and a solution
 * text given by the caller.
 */
using System.Diagnostics.CodeAnalysis;

namespace ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions
{
    [ExcludeFromCodeCoverage]
    public class DuplicatePeriodException : BaseToolkitException
    {
        public DuplicatePeriodException(string message, string solution) : base(message)
        {
            ErrorCode = "2.2.2";
            ErrorTitle = "Duplicate Periods";
            Solution = solution;
        }
    }
}
