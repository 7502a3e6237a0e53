using System;
using System.Threading.Tasks;

namespace ToolkitUtilities.WebHost
{
    /// <summary>
    /// Shows a web host client's error to the user and gives the answer to send back to the web page.
    /// </summary>
    public interface IWebHostClientGraphicalErrorHandler
    {
        /// <summary>
        /// Returns a plain object, not a WebHostResponse, as the answer for the page.
        /// </summary>
        Task<object> HandleException(Exception exception);
    }
}
