/*
 * Toolkit exception that ClassicColorizerWrapper throws in place of
 * AlreadyInDesiredColorSchemeException, reusing its message.
 */
using ToolkitUtilities.Exceptions;

namespace ColorizerWrapper.Exceptions
{
    public class AlreadyInDesiredColorSchemeToolkitException : BaseToolkitException
    {
        public AlreadyInDesiredColorSchemeToolkitException(string message) : base(message) { }
    }
}
