/*
 * A toolkit exception with a single message-only constructor, excluded from coverage.
 */
using System.Diagnostics.CodeAnalysis;
namespace ToolkitUtilities.Exceptions
{
    [ExcludeFromCodeCoverage]
    public class InvalidUpdaterPropertiesException : BaseToolkitException
    {
        public InvalidUpdaterPropertiesException(string message) : base(message)
        { }
    }
}
