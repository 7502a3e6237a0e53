namespace ResearchUtilities.MiscUtilities.Exceptions
{
    using QuavaNix.Exceptions;

    /// <summary>
    /// The exception that is thrown when a work that requires a valid
    /// file path cannot be found in the workbook originaltemplatepath.
    /// </summary>
    public class NullOriginalWorkbookPathException : BaseLanvoraException
    {
        /// <summary>
        /// No message is passed to the base class.
        /// </summary>
        public NullOriginalWorkbookPathException()
        {

        }
    }
}
