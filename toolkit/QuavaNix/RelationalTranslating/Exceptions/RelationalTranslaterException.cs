using QuavaNix.Exceptions;

namespace QuavaNix.RelationalTranslating.Exceptions
{
    /// <summary>
    /// Class for describing errors in translating relational paths within
    /// <see cref="RelationalTranslater"/>.
    /// </summary>
    public class RelationalTranslaterException : BaseLanvoraException
    {
        /// <summary>
        /// Gets the description of the error the
        /// <see cref="RelationalTranslater"/> encountered.
        /// </summary>
        /// <value>
        /// The <c>System.String</c> of the error message.
        /// </value>
        public string ErrorMessage { get; }

        /// <summary>
        /// Initializes a new instance of the <see
        /// cref="RelationalTranslaterException"/> class.
        /// </summary>
        /// <param name="message">
        /// The error message associated with the translating issue.
        /// </param>
        public RelationalTranslaterException(string message) :
            base(message)
        {
            // Holds the same text that was passed to the base constructor.
            ErrorMessage = message;
        }
    }
}
