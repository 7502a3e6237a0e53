/*
 * Serves one web client's requests by reading the operationName query parameter and dispatching to
 * a handler registered in the constructor. Fetching returns the attribution list given at
 * construction as JSON. Closing raises the Closed event and returns a null response. Errors are
 * turned into JSON by the supplied graphical error handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using Serilog;
using ToolkitUtilities.WebHost;

namespace SourceFileAttribution
{
    /// <summary>
    /// This class client class defines all possible messages that it can receive. There are 2 types of messages:
    /// 1. fetchDataSources - handles requests for data source, when it has been called it returns a list of cachedSourceFileAttribution items
    /// 2. close - closes the listener connection
    /// </summary>
    public class SfaWebHostClient : IWebHostClient
    {
        public event Action Closed;

        public string ClientId { get { return clientId; } }

        public string ClientURL => "https://react.toolkit";

        private Dictionary<string, Func<HttpListenerRequest, Task<WebHostResponse>>> operations =
            new Dictionary<string, Func<HttpListenerRequest, Task<WebHostResponse>>>();

        private const string OperationName = "operationName";

        private readonly IWebHostClientGraphicalErrorHandler ErrorHandler;

        private ILogger logger;

        /// <summary>
        /// A new GUID per instance, so each client gets a distinct id.
        /// </summary>
        private string clientId;

        /// <summary>
        /// Holds the caller's list itself, so later changes to that list appear in later fetches.
        /// </summary>
        private List<CachedSourceFileAttributionItem> dataSource;

        public SfaWebHostClient(ILogger logger, IWebHostClientGraphicalErrorHandler errorHandler, List<CachedSourceFileAttributionItem> dataSource)
        {
            clientId = Guid.NewGuid().ToString();
            this.logger = logger;
            ErrorHandler = errorHandler;
            this.dataSource = dataSource;

            operations.Add("fetchDataSources", FetchDataSources);
            operations.Add("close", Close);
        }

        public async Task<WebHostResponse> Execute(HttpListenerRequest request)
        {
            var operation = request.QueryString.Get(OperationName);

            // Lookup is case-sensitive; a missing or unregistered operation gets a plain-text
            // reply instead of an exception.
            if (operation == null || !operations.ContainsKey(operation))
            {
                return new WebHostResponse("Operation Not Found", ResponseContentType.Text);
            }

            return await operations[operation].Invoke(request);
        }

        public async Task<WebHostResponse> HandleError(Exception exception)
        {
            // The handler's awaited result becomes the JSON body of the response.
            return new WebHostResponse(await ErrorHandler.HandleException(exception), ResponseContentType.Json);
        }

        void IWebHostClient.Closed()
        {
            Closed?.Invoke();
        }

        private Task<WebHostResponse> Close(HttpListenerRequest request)
        {
            if (Closed != null)
            {
                Closed();
            }

            // Completes with a null response once any subscribers have been notified.
            return Task.FromResult<WebHostResponse>(null);
        }

        private Task<WebHostResponse> FetchDataSources(HttpListenerRequest request)
        {
            logger.Information("SFA data source requested from react web application");
            // Returns the whole stored list whatever the request's other parameters are.
            return Task.FromResult(new WebHostResponse(dataSource, ResponseContentType.Json));
        }
    }
}
