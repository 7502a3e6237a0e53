/*
 * Toolkit exception that ClassicColorizerWrapper throws in place of
 * InvalidColorizerPropertiesException, reusing its message.
 */
using ToolkitUtilities.Exceptions;

namespace ColorizerWrapper.Exceptions
{
    public class InvalidColorizerPropertiesToolkitException : BaseToolkitException
    {
        public InvalidColorizerPropertiesToolkitException(string message) : base(message) { }
    }
}
