using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DataBridge;
using DataBridge.Constructs;
using FunctionsMapper.Constructs;
using Moq;
using Serilog.Core;
using ToolkitUtilities.WebHost;
using Xunit;

namespace Lanvora.Tests.DataBridge
{
    // The Data Bridge page posts its settings with operationName=run; the client hands them to the runner and
    // closes the page when the run succeeded, else it answers the runner's response.
    public class DataBridgeWebHostClientTests
    {
        /// <summary>
        /// The settings carry one backtest period, and the successful run must reach the runner
        /// with it cleared.
        /// </summary>
        private const string Settings = "{\"LanvoraTicker\":\"ABC_US\",\"CustomModelWorksheetsInformation\":[{\"WorksheetName\":\"Financials\",\"PeriodsToBackTestMapping\":[\"Q1-2021\"]}]}";

        // Posts the settings to a listener on 127.0.0.1 and runs the client on the request it receives
        private static async Task<WebHostResponse> PostRun(DataBridgeWebHostClient client)
        {
            // Port 0 lets the system pick a free port. The probe is stopped so HttpListener can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            using (var listener = new HttpListener())
            using (var http = new HttpClient())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // The post isn't awaited yet. Its reply only completes once the response is
                // closed, so awaiting it first would wait forever.
                var post = http.PostAsync(url + "?operationName=run", new StringContent(Settings));
                var context = await listener.GetContextAsync();
                var response = await client.Execute(context.Request);
                context.Response.Close();
                await post;
                return response;
            }
        }

        private static (DataBridgeWebHostClient, Mock<IDataBridgeRunner>, Mock<IDataBridgeHighlightManager>) Client(bool success)
        {
            var runner = new Mock<IDataBridgeRunner>();
            runner.Setup(r => r.RunAsync(It.IsAny<CustomModelInformation>(), It.IsAny<CancellationToken>()))
                .ReturnsAsync(new WebHostClientResponse { Success = success });
            var highlights = new Mock<IDataBridgeHighlightManager>();
            // Logger.None discards everything the client logs.
            return (new DataBridgeWebHostClient(runner.Object, null, null, null, Logger.None, highlights.Object), runner, highlights);
        }

        [Fact]
        public async Task SuccessfulRunClosesThePageAfterHighlightsAreCleanedAndBacktestPeriodsCleared()
        {
            var (client, runner, highlights) = Client(true);
            var closed = false;
            client.Closed += () => closed = true;

            var response = await PostRun(client);

            // On success the client answers "Closed", raises Closed and clears highlights.
            Assert.Equal("Closed", response.Content);
            Assert.True(closed);
            highlights.Verify(h => h.CleanAllHighlights());
            runner.Verify(r => r.RunAsync(It.Is<CustomModelInformation>(i => i.LanvoraTicker == "ABC_US"
                && i.CustomModelWorksheetsInformation[0].PeriodsToBackTestMapping.Count == 0), It.IsAny<CancellationToken>()));
        }

        [Fact]
        public async Task FailedRunAnswersTheRunnersResponseAndKeepsThePageOpen()
        {
            var (client, _, _) = Client(false);
            var closed = false;
            client.Closed += () => closed = true;

            var response = await PostRun(client);

            // On failure the runner's own response is the content, sent as JSON, and Closed is
            // never raised.
            Assert.False(((WebHostClientResponse)response.Content).Success);
            Assert.Equal(ResponseContentType.Json, response.ContentType);
            Assert.False(closed);
        }
    }
}
