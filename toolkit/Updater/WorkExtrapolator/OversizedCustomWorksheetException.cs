using ToolkitUtilities.Exceptions;

namespace Updater.WorkExtrapolator
{
    /// <summary>
    /// Thrown when a worksheet the user added is too large for the update to copy
    /// </summary>
    public class OversizedCustomWorksheetException : BaseToolkitException
    {
        /// <summary>
        /// The message is passed unchanged to BaseToolkitException.
        /// </summary>
        public OversizedCustomWorksheetException(string message)
            : base(message)
        {
        }
    }
}
