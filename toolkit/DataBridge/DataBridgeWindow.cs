using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using DataBridge.Constructs;
using FunctionsMapper.Constructs;
using Newtonsoft.Json;
using Serilog;
using ToolkitUtilities.MDS;
using ToolkitUtilities.WebHost;

namespace DataBridge
{
    /// <summary>
    /// The Data Bridge window of a workbook, in place of the Data Bridge page: the company (picked from the covered
    /// companies), the worksheets' period row, description column and period columns the functions mapper found in it,
    /// each value entered highlighted in the workbook, and Run, which starts the data update with the inputs as edited.
    /// </summary>
    public class DataBridgeWindow : Form
    {
        // the highlight manager's identifiers of a worksheet's period row and description column, as the page sends them
        private const string PeriodRowIdentifier = "periodRow";
        private const string DescriptionColumnIdentifier = "metricColumn";

        private readonly ILogger logger;
        private readonly CustomModelInformation workbookDefaults;
        private readonly DataBridgeWebHostClient client;
        private readonly ComboBox companyBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
        private readonly Label companyLabel = new Label { AutoSize = true };
        private readonly TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
        /// <summary>
        /// Set once the form has closed, so a later Closed event from the client does not close it
        /// again.
        /// </summary>
        private bool closed;
        /// <summary>
        /// The last highlight request; Run awaits it.
        /// </summary>
        private Task highlighting = Task.CompletedTask;

        public DataBridgeWindow(CustomModelInformation workbookDefaults, DataBridgeWebHostClient client, ILogger logger)
        {
            this.logger = logger;
            this.workbookDefaults = workbookDefaults;
            this.client = client;
            client.Closed += CloseWindow;
            ClientSize = new Size(520, 320);
            ShowInputs();
            Controls.Add(layout);
            var runButton = new Button { Text = "Run", Dock = DockStyle.Bottom };
            runButton.Click += RunButton_Click;
            Controls.Add(runButton);
            companyBox.SelectionChangeCommitted += CompanyBox_SelectionChangeCommitted;
            Shown += DataBridgeWindow_Shown;
            FormClosed += (_, __) =>
            {
                closed = true;
                Send("close"); // cancels a running update
            };
        }

        /// <summary>Raised with true when a data update starts in the window, false when it ends.</summary>
        public event EventHandler<bool> EnableDataBridgeWindow;

        protected void OnDataUpdateRunning(bool running) => EnableDataBridgeWindow?.Invoke(this, running);

        /// <summary>The company and each worksheet's period row, description column and period columns.</summary>
        private void ShowInputs()
        {
            // Rebuilds every row with new text boxes. Edits survive because each change was
            // already written into workbookDefaults.
            layout.Controls.Clear();
            Text = $"Data Bridge - {workbookDefaults?.CompanyName}";
            companyLabel.Text = $"Ticker: {workbookDefaults?.LanvoraTicker}, CSIN: {workbookDefaults?.Csin}, " +
                                $"Most recent period: {workbookDefaults?.MostRecentPeriod}, Reporting frequency: {workbookDefaults?.ReportingFrequency}";
            AddRow("Company:", companyBox);
            AddRow("", companyLabel);
            foreach (var worksheet in workbookDefaults?.CustomModelWorksheetsInformation ?? new List<CustomModelWorksheetInformation>())
            {
                AddRow("Worksheet:", new Label { Text = worksheet.WorksheetName, AutoSize = true });
                AddRow("Period row:", Input(worksheet, PeriodRowIdentifier, worksheet.PeriodHeaderRow.ToString(),
                    value => worksheet.PeriodHeaderRow = int.TryParse(value, out var row) ? row : 0));
                AddRow("Descriptions in:", Input(worksheet, DescriptionColumnIdentifier, worksheet.MetricColumn, value => worksheet.MetricColumn = value));
                foreach (var period in worksheet.PeriodsInformation ?? new List<PeriodInformation>())
                {
                    AddRow($"{period.Period} in:", Input(worksheet, period.Period, period.ColumnToGenerateFunctionsIn, value => period.ColumnToGenerateFunctionsIn = value));
                }
            }
        }

        private void AddRow(string label, Control control)
        {
            layout.Controls.Add(new Label { Text = label, AutoSize = true });
            layout.Controls.Add(control);
        }

        /// <summary>
        /// A worksheet's input: each change is kept in the inputs; the value entered is highlighted in the worksheet when
        /// the user leaves the input.
        /// </summary>
        private TextBox Input(CustomModelWorksheetInformation worksheet, string identifier, string value, Action<string> keep)
        {
            var input = new TextBox { Text = value, Width = 60 };
            // Each keystroke is written into the inputs, so Run sends what is typed even if the
            // input was never left.
            input.TextChanged += (_, __) => keep(input.Text);
            // Only the latest highlight task is kept.
            input.Leave += (_, __) => highlighting = Send("highlightRowColumn", "worksheetName", worksheet.WorksheetName, "identifier", identifier, "value", input.Text);
            return input;
        }

        /// <summary>Shown: the selection found in the workbook is highlighted, and the covered companies are listed.</summary>
        private async void DataBridgeWindow_Shown(object sender, EventArgs e)
        {
            try
            {
                // Only selected worksheets are highlighted, one request at a time.
                foreach (var worksheet in workbookDefaults?.CustomModelWorksheetsInformation?.Where(w => w.IsSelected) ?? Enumerable.Empty<CustomModelWorksheetInformation>())
                {
                    await Request("highlightCurrentSelection", string.Empty, "worksheetName", worksheet.WorksheetName,
                        "periodsInformation", JsonConvert.SerializeObject(worksheet.PeriodsInformation), "periodHeaderRow", worksheet.PeriodHeaderRow.ToString(), "descriptionColumn", worksheet.MetricColumn);
                }

                // The companies come as CSV whose header holds the ticker and name columns mapped
                // on Company.
                var companies = (string)(await Request("fetchCompanies", string.Empty)).Content;
                using (var csv = new CsvReader(new StringReader(companies), CultureInfo.InvariantCulture))
                {
                    companyBox.Items.AddRange(csv.GetRecords<Company>().ToArray());
                }
                // Nothing is selected when the workbook's ticker is not in the list.
                companyBox.SelectedItem = companyBox.Items.Cast<Company>().FirstOrDefault(c => c.Ticker == workbookDefaults?.LanvoraTicker);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "[Data Bridge] Failed to open the window's inputs");
            }
        }

        /// <summary>A company picked: its ticker, name, CSIN and most recent period come from the company's data.</summary>
        private async void CompanyBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            try
            {
                var company = (Company)companyBox.SelectedItem;
                var companyData = (string)(await Request("fetchCompanyData", string.Empty, "companyTicker", company.Ticker)).Content;
                var series = JsonConvert.DeserializeObject<MdsResponseRoot<EquityModelSeries>>(companyData)?.Results?.FirstOrDefault();
                workbookDefaults.LanvoraTicker = company.Ticker;
                workbookDefaults.CompanyName = series?.Company?.Name ?? company.Name;
                // Becomes null when the company data has no series; the run then fails with the
                // no-model validation error.
                workbookDefaults.Csin = series?.Csin;
                // Keeps the previous most recent period when the company data has none.
                workbookDefaults.MostRecentPeriod = series?.LatestEquityModel?.MostRecentPeriod?.PeriodName ?? workbookDefaults.MostRecentPeriod;
                // the company's most recent period is offered on each worksheet that doesn't have it, for the user to place
                foreach (var worksheet in workbookDefaults.CustomModelWorksheetsInformation.Where(w => workbookDefaults.MostRecentPeriod != null && w.PeriodsInformation?.All(p => p.Period != workbookDefaults.MostRecentPeriod) == true))
                {
                    // The added period has no column yet, so the runner skips it until the user
                    // enters one.
                    worksheet.PeriodsInformation.Add(new PeriodInformation { Period = workbookDefaults.MostRecentPeriod });
                }
                ShowInputs();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "[Data Bridge] Failed to fetch the company's data");
            }
        }

        /// <summary>Run: sends the window's inputs to the client's run request, as the Data Bridge page does.</summary>
        private async void RunButton_Click(object sender, EventArgs e)
        {
            // Raised before the try, so the finally always pairs it with false.
            OnDataUpdateRunning(true);
            try
            {
                await highlighting; // the input left for Run is highlighted before the run cleans the highlights
                var response = await Request("run", JsonConvert.SerializeObject(workbookDefaults));
                // Only a response carrying Success false warns; any other content shows nothing.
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

        /// <summary>Sends a request whose answer the window doesn't need.</summary>
        private async Task Send(string operation, params string[] parameters)
        {
            try
            {
                await Request(operation, string.Empty, parameters);
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"[Data Bridge] {operation} failed");
            }
        }

        /// <summary>
        /// Posts the body to the client's operation through a listener on 127.0.0.1, as the page's request reaches it; the
        /// parameters (names and values in turn) follow the operation and the request type in the query, in the page's order.
        /// </summary>
        private async Task<WebHostResponse> Request(string operation, string body, params string[] parameters)
        {
            // Port 0 takes a free port from the system; the probe is stopped so the HttpListener
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            // Names sit at even indexes and are not escaped; values are escaped, and a null value
            // becomes empty. For example ("worksheetName", "Sheet 1") gives
            // "&worksheetName=Sheet%201".
            var query = $"?operationName={operation}&requestType={operation}" +
                        string.Concat(parameters.Select((p, i) => i % 2 == 0 ? $"&{p}=" : Uri.EscapeDataString(p ?? string.Empty)));
            using (var listener = new HttpListener())
            using (var http = new HttpClient())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Started before waiting for the context so the listener has a request to receive.
                // It is awaited only after the response is closed, because the POST does not
                // finish before then.
                var post = http.PostAsync(url + query, new StringContent(body));
                var context = await listener.GetContextAsync();
                try
                {
                    // The client handles the request exactly as if it had come from the page.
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
            // Skips Close when the form has already closed.
            if (closed)
            {
                return;
            }
            logger.Information($"Closing {Text}");
            Close();
        }

        /// <summary>A covered company, as the companies list gives it.</summary>
        private class Company
        {
            [Name("ticker")]
            public string Ticker { get; set; }

            [Name("name")]
            public string Name { get; set; }

            public override string ToString() => $"{Name} ({Ticker})";
        }
    }
}
