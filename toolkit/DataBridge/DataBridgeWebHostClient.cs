/*
 * Answers HTTP requests from a web front end by reading the "operationName" query parameter and
 * calling the matching handler, which the constructor registers in a dictionary. A run request
 * clears highlights, reads a CustomModelInformation JSON body, clears each worksheet's back-test
 * period mapping and awaits the runner with a new cancellation token. The Closed event is raised
 * only if the run succeeds. Close reads the shared isUpdateRunning flag and cancellation source:
 * it cancels a run in progress, otherwise it raises Closed. The other handlers return the stored
 * defaults, pass MDS company lookups back as text, or forward highlight requests built from
 * positional query parameters.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DataBridge.Constructs;
using FunctionsMapper.Constructs;
using Newtonsoft.Json;
using Serilog;
using ToolkitUtilities.MDS;
using ToolkitUtilities.WebHost;

#endregion

namespace DataBridge
{
    public class DataBridgeWebHostClient : IWebHostClient
    {
        /// <summary>
        /// Query-string key whose value picks the handler from the operations dictionary.
        /// </summary>
        private const string OperationParamName = "operationName";
        private const string TickerParamName = "companyTicker";

        private readonly IDataBridgeRunner dataBridgeRunner;
        private readonly IDataBridgeHighlightManager highlightManager;
        private readonly IWebHostClientGraphicalErrorHandler ErrorHandler;
        /// <summary>
        /// Maps each operation name to its handler; it is filled once in the constructor and only
        /// read afterwards.
        /// </summary>
        private readonly Dictionary<string, Func<HttpListenerRequest, Task<WebHostResponse>>> operations = new Dictionary<string, Func<HttpListenerRequest, Task<WebHostResponse>>>();

        private string clientId;
        private CustomModelInformation defaults;
        private IMDSClient mdsClient;
        private ILogger logger;

        /// <summary>
        /// Replaced on every run so that a later Close request cancels the run currently in
        /// progress.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// True only while RunAsync awaits the runner; Close uses it to choose between cancelling
        /// and closing.
        /// </summary>
        private bool isUpdateRunning;

        public event Action Closed;

        public string ClientId
        {
            get => clientId;
        }

        public string ClientURL
        {
            get => "https://react.toolkit";
        }

        public DataBridgeWebHostClient(IDataBridgeRunner dataBridgeRunner, CustomModelInformation defaults, IMDSClient mdsClient, IWebHostClientGraphicalErrorHandler errorHandler, ILogger logger, IDataBridgeHighlightManager highlightManager)
        {
            // Each instance gets a new GUID, exposed through ClientId.
            this.clientId = Guid.NewGuid().ToString();
            this.dataBridgeRunner = dataBridgeRunner;
            this.defaults = defaults;
            this.mdsClient = mdsClient;
            this.logger = logger;
            this.highlightManager = highlightManager;
            this.ErrorHandler = errorHandler;


            // Dictionary.Add throws if the same name is registered twice, so every operation name
            // must be unique.
            operations.Add("run", RunAsync);
            operations.Add("fetchDefaults", FetchDefaults);
            operations.Add("fetchCompanies", FetchCompanies);
            operations.Add("fetchCompanyData", FetchCompanyData);
            operations.Add("close", Close);

            operations.Add("highlightRowColumn", HighlightRowColumnRequest);
            operations.Add("highlightCurrentSelection", HighlightCurrentSelectionRequest);
        }

        public async Task<WebHostResponse> Execute(HttpListenerRequest request)
        {
            var operation = request.QueryString.Get(OperationParamName);

            // Names with no registered handler get a plain-text "Operation Not Found" response
            // instead of an exception.
            if (operations.ContainsKey(operation))
            {
                return await operations[operation](request);
            }

            return new WebHostResponse("Operation Not Found", ResponseContentType.Text);
        }

        public async Task<WebHostResponse> HandleError(Exception exception)
        {
            // The error handler builds the body, and it is sent as JSON.
            return new WebHostResponse(await this.ErrorHandler.HandleException(exception), ResponseContentType.Json);
        }

        void IWebHostClient.Closed()
        {
            // The explicit interface member forwards to the public Closed event.
            Closed();
        }

        public async Task<WebHostResponse> RunAsync(HttpListenerRequest request)
        {
            // reset highlights every time a run is executed
            highlightManager.CleanAllHighlights();

            // A fresh source per run means cancelling one run does not affect the next one.
            cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            string jsonString;

            // The whole request body is read as one JSON string before it is deserialized.
            using (var inputStreamReader = new StreamReader(request.InputStream))
            {
                jsonString = inputStreamReader.ReadToEnd();
            }

            var customModelInformation = JsonConvert.DeserializeObject<CustomModelInformation>(jsonString);

            foreach (var worksheetInfo in customModelInformation.CustomModelWorksheetsInformation)
            {
                // The null-conditional call skips worksheets that have no mapping, so only
                // existing mappings are emptied.
                worksheetInfo.PeriodsToBackTestMapping?.Clear();
            }


            // The flag covers only the await, so Close cancels the run during this window and
            // closes the host outside it.
            isUpdateRunning = true;

            // The runner result is cast to WebHostClientResponse, and its Success value decides
            // between closing and returning the response.
            var runnerResponse = await dataBridgeRunner.RunAsync(customModelInformation, cancellationToken) as WebHostClientResponse;

            isUpdateRunning = false;

            // On success the host closes and the caller gets plain "Closed" text; on failure the
            // runner's response is returned as JSON.
            if (runnerResponse.Success)
            {
                this.Closed?.Invoke();
                return new WebHostResponse("Closed", ResponseContentType.Text);
            }

            return new WebHostResponse(runnerResponse, ResponseContentType.Json);
        }

        private Task<WebHostResponse> Close(HttpListenerRequest request)
        {
            // If update is running cancel it.
            // Otherwise close the dataBridgeWebHost
            if (isUpdateRunning)
            {
                CancelUpdate();
            }
            else
            {
                this.Closed?.Invoke();
            }

            // Both branches return an already-completed task holding a null response.
            return Task.FromResult((WebHostResponse)null);
        }

        private Task<WebHostResponse> FetchDefaults(HttpListenerRequest request)
        {
            return Task.FromResult(new WebHostResponse(this.defaults, ResponseContentType.Json));
        }

        private async Task<WebHostResponse> FetchCompanies(HttpListenerRequest request)
        {
            try
            {
                // GetCompanies runs synchronously, and Task.FromResult only wraps its result, so
                // the await finishes at once.
                return new WebHostResponse(await Task.FromResult(this.mdsClient.GetCompanies()), ResponseContentType.Text);
            }
            catch (Exception e)
            {
                // Errors are logged as warnings and their message becomes the response body
                // instead of being rethrown.
                this.logger.Warning($"Trying to fetch companies encountered error {e.Message}", e);
                return new WebHostResponse($"Trying to fetch companies encountered error {e.Message}", ResponseContentType.Json);
            }
        }

        private async Task<WebHostResponse> FetchCompanyData(HttpListenerRequest request)
        {
            try
            {
                // The ticker comes from the companyTicker query parameter and is passed on
                // unchanged.
                return new WebHostResponse(await Task.FromResult(this.mdsClient.GetCompanyData(request.QueryString.Get(TickerParamName))), ResponseContentType.Text);
            }
            catch (Exception e)
            {
                this.logger.Warning($"Trying to fetch company data encountered error {e.Message}", e);
                return new WebHostResponse($"Trying to fetch company data encountered error {e.Message}", ResponseContentType.Json);
            }
        }


        private Task<WebHostResponse> HighlightCurrentSelectionRequest(HttpListenerRequest request)
        {
            // Index 0 is the operationName, 1 is the actual request type
            var worksheetName = request.QueryString[2];
            // A missing period parameter is replaced by an empty string before JSON
            // deserialization.
            var periodsInformation = JsonConvert.DeserializeObject<List<PeriodInformation>>(request.QueryString[3] ?? string.Empty);
            var periodHeaderCell = request.QueryString[4];
            var descriptionColumn = request.QueryString[5];

            highlightManager.HighlightCurrentSelection(worksheetName, periodsInformation, periodHeaderCell, descriptionColumn);

            return Task.FromResult((WebHostResponse)null);
        }

        private Task<WebHostResponse> HighlightRowColumnRequest(HttpListenerRequest request)
        {
            // Index 0 is the operationName, 1 is the actual request type
            var worksheetName = request.QueryString[2];
            // The identifier and value are forwarded as raw strings; interpreting them is left to
            // the highlight manager.
            var identifier = request.QueryString[3];
            var value = request.QueryString[4];

            highlightManager.HighlightRowColumn(worksheetName, identifier, value);

            return Task.FromResult((WebHostResponse)null);
        }


        private void CancelUpdate()
        {
            // This check skips cancelling when no run has started yet or when cancellation was
            // already requested.
            if (cancellationTokenSource != null && !cancellationTokenSource.IsCancellationRequested)
            {
                this.cancellationTokenSource?.Cancel();
            }
        }
    }
}
