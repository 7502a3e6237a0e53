using System;
using System.Net;
using System.Threading.Tasks;

namespace ToolkitUtilities.WebHost
{
    /// <summary>
    /// A client of the toolkit's local web host: it answers the operations its web page requests.
    /// </summary>
    public interface IWebHostClient
    {
        string ClientId { get; }

        string ClientURL { get; }

        /// <summary>
        /// Answers one request from the client's web page with text or a JSON object.
        /// </summary>
        Task<WebHostResponse> Execute(HttpListenerRequest request);

        Task<WebHostResponse> HandleError(Exception exception);

        void Closed();
    }
}
