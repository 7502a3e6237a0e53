using QuavaNix.Exceptions;

namespace QuavaNix.RelationalTranslating.Exceptions
{
    /// <summary>
    /// Class for custom exceptions that indicate that the <see
    /// cref="RelationalTranslater"/> could not find a new period.
    /// </summary>
    public class CannotFindNewPeriodException : BaseLanvoraException
    {
        /// <summary>
        /// Initializes a new instance of the <see
        /// cref="CannotFindNewPeriodException"/> class.
        /// </summary>
        /// <param name="message">
        /// The error message associated with the translating issue.
        /// </param>
        public CannotFindNewPeriodException(string message) :
            base(message)
        {
        }
    }
}
