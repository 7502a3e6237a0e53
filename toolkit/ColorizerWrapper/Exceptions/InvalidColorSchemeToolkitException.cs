/*
 * Toolkit exception that ClassicColorizerWrapper throws in place of InvalidColorSchemeException,
 * reusing its message.
 */
using ToolkitUtilities.Exceptions;

namespace ColorizerWrapper.Exceptions
{
    public class InvalidColorSchemeToolkitException : BaseToolkitException
    {
        public InvalidColorSchemeToolkitException(string message) : base(message) { }
    }
}
