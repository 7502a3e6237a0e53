/*
 * Error raised by the drop-in template tool, optionally wrapping the exception that caused it.
 */
using System;

namespace DropInTemplateTool
{
    public class DropInTemplateToolException : Exception
    {
        public DropInTemplateToolException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
