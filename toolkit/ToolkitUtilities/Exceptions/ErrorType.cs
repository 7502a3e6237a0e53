namespace ToolkitUtilities.Exceptions
{
    /// <summary>
    /// The kind of error a web host client reports: a validation of the user's input, or a business rule.
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// Validation is 0 and Business is 1; adding members at the end keeps these numbers.
        /// </summary>
        Validation,
        Business,
    }
}
