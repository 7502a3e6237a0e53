namespace ResearchUtilities.MiscUtilities.Exceptions
{
    using QuavaNix.Exceptions;
    using XlInterface;

    /// <summary>
    /// The exception that is thrown when a new formula cannot be
    /// constructed from a previous formula. Previous formula will be used.
    /// For example an external reference to a different file or a different sheet.
    /// </summary>
    public class CannotCreateNewFormulaException : BaseLanvoraException
    {
        /// <summary>
        /// Only a message is carried. The formula that could not be rebuilt is not attached.
        /// </summary>
        public CannotCreateNewFormulaException(string message)
            : base(message)
        {
        }
    }
}
