/*
 * Abstract base for web host client failures: subclasses must build a diagnostics string, and
 * ErrorType can be set by the constructor or later through its public setter.
 */
using System.Diagnostics.CodeAnalysis;
using QuavaNix.Exceptions;

namespace ToolkitUtilities.Exceptions
{
    [ExcludeFromCodeCoverage]
    public abstract class BaseWebHostClientException : BaseLanvoraException
    {
        public ErrorType ErrorType { get; set; }

        public abstract string GenerateDiagnosticsString();

        public BaseWebHostClientException(string message, System.Exception innerException) : base(message, innerException) { }

        public BaseWebHostClientException(string message, ErrorType errorType, System.Exception innerException) : base(message, innerException)
        {
            this.ErrorType = errorType;
        }
    }
}
