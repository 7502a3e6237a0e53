/*
 * Outcome of inserting a drop-in template: whether it succeeded and, optionally, the exception
 * that came with it.
 */
using System;

namespace DropInTemplateTool
{
    public class DropInTemplateInsertionResult
    {
        public bool Success { get; }
        public Exception Exception { get; }

        public DropInTemplateInsertionResult(bool success, Exception exception = null)
        {
            Success = success;
            Exception = exception;
        }
    }
}
