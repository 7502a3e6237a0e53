using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using DataBridge.Constructs;
using FunctionsMapper.Constructs;
using Newtonsoft.Json;
using Serilog;
using ToolkitUtilities.WebHost;

namespace DataBridge
{
    /// <summary>
    /// The Data Bridge window of a workbook: the model information the functions mapper found in it (ticker,
    /// company, most recent period, the worksheets and their periods), from which a data update is started.
    /// </summary>
    public class DataBridgeWindow : Form
    {
        private readonly ILogger logger;
        private readonly CustomModelInformation workbookDefaults;
        private readonly DataBridgeWebHostClient client;

        public DataBridgeWindow(CustomModelInformation workbookDefaults, DataBridgeWebHostClient client, ILogger logger)
        {
            this.logger = logger;
            this.workbookDefaults = workbookDefaults;
            this.client = client;
            client.Closed += CloseWindow;
            Text = $"Data Bridge - {workbookDefaults?.CompanyName}";
            ClientSize = new Size(520, 320);
            var worksheets = workbookDefaults?.CustomModelWorksheetsInformation?.Select(w =>
                $"{w.WorksheetName}: period row {w.PeriodHeaderRow}, descriptions in {w.MetricColumn}, " + string.Join(", ", (w.PeriodsInformation ?? new System.Collections.Generic.List<PeriodInformation>()).Select(p => $"{p.Period} in {p.ColumnToGenerateFunctionsIn}"))) ?? Enumerable.Empty<string>();
            Controls.Add(new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                Dock = DockStyle.Fill,
                ScrollBars = ScrollBars.Vertical,
                Text = string.Join(Environment.NewLine,
                    new[]
                    {
                        $"Ticker: {workbookDefaults?.LanvoraTicker}",
                        $"CSIN: {workbookDefaults?.Csin}",
                        $"Reporting frequency: {workbookDefaults?.ReportingFrequency}",
                        $"Most recent period: {workbookDefaults?.MostRecentPeriod}",
                        "Worksheets:"
                    }.Concat(worksheets))
            });
            var runButton = new Button { Text = "Run", Dock = DockStyle.Bottom };
            runButton.Click += RunButton_Click;
            Controls.Add(runButton);
        }

        /// <summary>Raised with true when a data update starts in the window, false when it ends.</summary>
        public event EventHandler<bool> EnableDataBridgeWindow;

        protected void OnDataUpdateRunning(bool running) => EnableDataBridgeWindow?.Invoke(this, running);

        /// <summary>Run: sends the window's inputs to the client's run request, as the Data Bridge page does.</summary>
        private async void RunButton_Click(object sender, EventArgs e)
        {
            OnDataUpdateRunning(true);
            try
            {
                var response = await Request("run", JsonConvert.SerializeObject(workbookDefaults));
                if (response.Content is WebHostClientResponse runnerResponse && !runnerResponse.Success)
                {
                    MessageBox.Show("The data update did not complete.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "[Data Bridge] The data update failed");
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                OnDataUpdateRunning(false);
            }
        }

        /// <summary>Posts the body to the client's operation through a listener on 127.0.0.1, as the page's request reaches it.</summary>
        private async Task<WebHostResponse> Request(string operation, string body)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            using (var listener = new HttpListener())
            using (var http = new HttpClient())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var post = http.PostAsync(url + "?operationName=" + operation, new StringContent(body));
                var context = await listener.GetContextAsync();
                try
                {
                    return await client.Execute(context.Request);
                }
                finally
                {
                    context.Response.Close();
                    await post;
                }
            }
        }

        public void CloseWindow()
        {
            logger.Information($"Closing {Text}");
            Close();
        }
    }
}
