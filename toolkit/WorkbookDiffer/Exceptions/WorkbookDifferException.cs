/*
 * Exception thrown by the differ that carries only a message, passed unchanged to the base
 * exception, e.g. when a named row cannot be resolved.
 */
using QuavaNix.Exceptions;
using JetBrains.Annotations;
using XlInterface.Exceptions;
using System.Diagnostics.CodeAnalysis;

namespace WorkbookDiffer.Exceptions
{
    [ExcludeFromCodeCoverage]
    public class WorkbookDifferException : BaseLanvoraException
    {
        public WorkbookDifferException(string message)
            : base(message)
        {
        }
    }
}
