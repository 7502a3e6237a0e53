/*
 * Toolkit exception that ClassicColorizerWrapper throws in place of
 * ColorizerTemplateVersionException, reusing its message.
 */
using ToolkitUtilities.Exceptions;

namespace ColorizerWrapper.Exceptions
{
    public class ColorizerTemplateVersionToolkitException : BaseToolkitException
    {
        public ColorizerTemplateVersionToolkitException(string message) : base(message) { }
    }
}
