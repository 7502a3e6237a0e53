/*
 * Starts the add-in in-process with model workbooks and checks how the Dravovo Formulas ribbon
 * buttons and the Connect check box talk to a formulas add-in over a WebSocket. The constructor
 * makes ServicesData serve the feature flag and points the toolkit's server URL and flag endpoint
 * at it before any add-in starts. LinkedModel writes a CommunicationId into a workbook's custom
 * XML, and Started waits until the toolkit's listener and combined add-ins are up. Linked connects
 * a FormulasAddin under a given id and passes the socket to the toolkit's private handler. Tests
 * then press buttons and wait for log lines, received messages or dialogs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using Dravovo.Formulas;
using Lanvora.Tests.Fixtures;
using Lanvora.Tests.Services;
using Microsoft.Office.Tools.Ribbon;
using RalmeVel;
using ToolkitUtilities.FeatureFlags;
using XlInterface.Utility.DataObjects;
using XlInterface.Utility.Extensions;
using Xunit;

namespace Lanvora.Tests.Start
{
    // The Dravovo Formulas group and its check box, the flag tk_addin_communication served on 127.0.0.1. Under Mono the
    // toolkit's HttpListener accepts no WebSockets: the formulas add-in is linked only by the test's hand (Linked).
    [Collection("Aspose")]
    public class FormulasTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own service, disposed in Dispose.
        /// </summary>
        private readonly ServicesData services = new ServicesData();
        /// <summary>
        /// GetRandomFileName gives a fresh folder under the temp path for the workbooks the tests
        /// build.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public FormulasTests()
        {
            services.Write("flags.json", "{\"tk_addin_communication\": true}");
            // Both the toolkit's base URL and FeatureFlagClient's private static endpoint must
            // point at the service, or the flag would be fetched from elsewhere.
            ToolkitUtilities.Properties.Resources.toolkit_server_url_base = services.BaseUrl;
            typeof(FeatureFlagClient).GetField("FeatureFlagEndpoint", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, services.BaseUrl + "flags/toolkit");
        }

        public void Dispose()
        {
            services.Dispose();
        }

        /// <summary>A model linked to Dravovo Formulas before: its CommunicationId in a custom XML part.</summary>
        private string LinkedModel()
        {
            // Build writes the workbook into folder, and the custom XML part is then added to that
            // file with the Open XML SDK.
            var path = new ModelWorkbookBuilder().AddRow("IS_Revenue", "Revenue", 100, 110).Build(folder);
            // The document is opened for editing, so the new part is saved when it is disposed.
            using (var document = SpreadsheetDocument.Open(path, true))
            using (var stream = document.WorkbookPart.AddCustomXmlPart(CustomXmlPartType.CustomXml).GetStream(FileMode.Create))
            {
                // The GUID is fresh, so no running formulas add-in knows it; tests that need it
                // read it back with ReadCommunicationId.
                var xml = Encoding.UTF8.GetBytes(new CustomXMLObject { Name = "CommunicationId", Value = Guid.NewGuid().ToString() }.SerializeToXML());
                stream.Write(xml, 0, xml.Length);
            }
            return path;
        }

        private static StartedAddIn Started(params string[] workbooks)
        {
            var started = new StartedAddIn(true, workbooks);
            // Both lines must be logged before any button is pressed: the WebSocket listener is
            // open and the combined add-ins setting has taken effect.
            started.WaitForLog("Listener on port");
            started.WaitForLog("Combined addins has been enabled");
            return started;
        }

        [Fact]
        public void InsertFormulasWithTheFormulasAddinNotRunningSendsNothingAndLogsIt()
        {
            using (var started = Started(LinkedModel()))
            {
                // With no formulas add-in connected, sending fails, and the press ends in a logged
                // error.
                started.Press("insertFormulasButton");

                Assert.Contains("was not present", started.WaitForLog("Exception occurred when trying to send message to functions addin"));
                started.WaitForLog("Error while calling the build table button"); // (sic) the insert button's message
            }
        }

        [Fact]
        public void AWorkbookNeverLinkedGetsACommunicationIdOnItsFirstActivation()
        {
            using (var started = Started(new ModelWorkbookBuilder().Build(folder)))
            {
                var workbook = started.Excel.ActiveWorkbook;
                // Activating a workbook that was never linked both tracks it in the connection
                // manager and writes a CommunicationId into its custom XML.
                Assert.True(Globals.ThisAddIn.webSocketConnectionManager.IsAddinCommunicationInitializedForWorkbook(workbook.FullName).checkPointTracked);
                Assert.NotEmpty(new global::Interop.Workbook(workbook).GetCustomXMLData("CommunicationId"));
            }
        }

        // The formulas add-in (stubs/FormulasAddin) linked to the workbook: Mono's HttpListener can't accept its WebSocket,
        // so the test answers the handshake and hands the socket over as the toolkit's listener does (HandleWebSocketRequests).
        private static FormulasAddin Linked(StartedAddIn started, string communicationId, bool waitForTheLink = true)
        {
            var formulas = new FormulasAddin();
            // Port 0 lets the OS choose a free port, which is read back from LocalEndpoint for the
            // formulas add-in to connect to.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // ConnectAsync runs on another thread because AcceptTcpClient below blocks until it
            // connects.
            var connected = Task.Run(() => formulas.ConnectAsync(communicationId, ((IPEndPoint)listener.LocalEndpoint).Port));
            var stream = listener.AcceptTcpClient().GetStream();
            // The listener stops after one accept, while the accepted connection stays open.
            listener.Stop();
            var handshake = new StreamReader(stream);
            // Reads and discards the HTTP upgrade request up to the empty line that ends its
            // headers.
            while (handshake.ReadLine() != "")
            {
            }
            var upgraded = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nConnection: Upgrade\r\nUpgrade: websocket\r\n\r\n");
            stream.Write(upgraded, 0, upgraded.Length);
            // true makes this the server side of the WebSocket, matching the role of the toolkit's
            // listener.
            var socket = WebSocketProtocol.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
            // The private handler is invoked on the upgraded socket, as the toolkit's own listener
            // would do after accepting it.
            typeof(WebSocketConnectionManager).GetMethod("HandleWebSocketRequests", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Globals.ThisAddIn.webSocketConnectionManager, new object[] { socket, CancellationToken.None });
            if (waitForTheLink)
            {
                // The link counts as made once the connect has finished and the toolkit's first
                // message has arrived.
                started.WaitFor(() => connected.IsCompleted && formulas.Received.Count > 0, "linked (the toolkit's LoginRequest)");
            }
            return formulas;
        }

        [Fact]
        public void ACallerNamingNoCommunicationIdOfAnOpenWorkbookGetsNoKey()
        {
            using (var started = Started(LinkedModel()))
            using (var stranger = Linked(started, Guid.NewGuid().ToString(), false))
            {
                started.WaitForLog("Exception occurred when trying to handle message from functions addin");

                Assert.False(Globals.ThisAddIn.webSocketConnectionManager.FunctionsAddinDetected);
                Assert.Empty(stranger.Received);
            }
        }

        [Fact]
        public void EachPressOfTheFormulasButtonsSendsOneRequestToTheLinkedFormulasAddin()
        {
            var model = LinkedModel();
            // The formulas add-in connects with the id written into the model, so the toolkit
            // should accept it and send LoginRequest first.
            using (var started = Started(model))
            using (var formulas = Linked(started, FormulasAddin.ReadCommunicationId(model)))
            {
                started.Press("insertFormulasButton");
                started.Press("buildTableButton");
                started.Press("refreshFormulasButton");

                started.WaitFor(() => formulas.Received.Any(r => r.EndsWith("RecalculateCells")), "refreshed");
                // The second space-separated word of each message is its request type: one request
                // for each press, in press order, after LoginRequest.
                Assert.Equal(new[] { "LoginRequest", "OpenCompanyData", "OpenDashboardBuilder", "RecalculateCells" }, formulas.Received.Select(r => r.Split(' ')[1]));
            }
        }

        [Fact]
        public void BuildTableWithNoWorkbookOpenHasNoWorkbookLinkToSendOn()
        {
            using (var started = Started())
            {
                started.Press("buildTableButton");

                // With no workbook open there is no link to send on, and the null surfaces in the
                // log as an ArgumentNullException message.
                Assert.Contains("Value cannot be null", started.WaitForLog("Error while calling the build table button"));
            }
        }

        [Fact]
        public void RefreshFormulasWithTheFormulasAddinNotRunningSendsNothingAndLogsIt()
        {
            using (var started = Started(LinkedModel()))
            {
                started.Press("refreshFormulasButton");

                Assert.Contains("was not present", started.WaitForLog("Error while calling the refresh button"));
            }
        }

        [Fact]
        public void WhenTheFormulasAddinIsNotDetectedTheButtonsOfferToInstallIt()
        {
            using (var started = Started(LinkedModel()))
            {
                // The check timer is created only after start-up, so the test polls the private
                // field until it is set.
                var timerField = typeof(WebSocketConnectionManager).GetField("functionsAddinCheckTimer", BindingFlags.NonPublic | BindingFlags.Instance);
                System.Timers.Timer timer;
                while ((timer = (System.Timers.Timer)timerField.GetValue(Globals.ThisAddIn.webSocketConnectionManager)) == null)
                {
                    Thread.Sleep(10);
                }
                timer.Interval = 10; // the minute the toolkit waits for the add-in, shortened
                started.WaitForLog("Functions addin not detected.");

                // Once the formulas add-in is reported missing, the button stays enabled for
                // installing it.
                Assert.True(started.Control("buildTableButton").Enabled);
                // it opens the add-in's AppSource page; Mono opens links with xdg-open, which is not installed here
                Assert.Throws<Win32Exception>(() => started.Press("buildTableButton"));
                // No send to the formulas add-in was attempted.
                Assert.DoesNotContain(started.Logs, l => l.Contains("send message to functions addin"));
            }
        }

        [Fact]
        public void UncheckingConnectDravovoFormulasAsksForARestartAfterWhichTheFormulasButtonsAreHidden()
        {
            try
            {
                using (var started = Started())
                {
                    // The connection starts enabled. Unchecking it saves the setting across
                    // restarts, so finally restores and saves it.
                    Assert.True(((RibbonCheckBox)started.Control("AddinsConnected")).Checked);
                    started.Press("AddinsConnected");
                    started.WaitForDialog("Please restart Excel to complete removing Dravovo Formulas connection");
                }

                // A second start of the add-in reads the setting saved by the first.
                using (var restarted = new StartedAddIn(true))
                {
                    // The button's visibility may update after start-up, so the loop pumps Windows
                    // Forms messages for up to 1500 × 20 ms, about 30 seconds, before checking.
                    for (var i = 0; i < 1500 && restarted.Control("insertFormulasButton").Visible; i++)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(20);
                    }
                    Assert.False(restarted.Control("insertFormulasButton").Visible);
                    Assert.False(((RibbonCheckBox)restarted.Control("AddinsConnected")).Checked);
                    // With the connection off, no WebSocket listener is started.
                    Assert.DoesNotContain(restarted.Logs, l => l.Contains("Listener on port"));
                }
            }
            finally
            {
                RalmeVel.Properties.ToolkitAddin.Default.AddinsConnectionEnabled = true;
                RalmeVel.Properties.ToolkitAddin.Default.Save();
            }
        }
    }
}
