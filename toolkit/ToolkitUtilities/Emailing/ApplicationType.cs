namespace ToolkitUtilities.Emailing
{
    /// <summary>
    /// The application an e-mail to Support comes from.
    /// </summary>
    public enum ApplicationType
    {
        /// <summary>
        /// Its name goes into every e-mail body and is passed along when sending.
        /// </summary>
        DravovoToolkitAddIn,
    }
}
