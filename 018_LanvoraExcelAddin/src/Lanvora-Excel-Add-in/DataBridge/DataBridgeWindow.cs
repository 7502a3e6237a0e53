using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FunctionsMapper.Constructs;
using Serilog;

namespace DataBridge
{
    /// <summary>
    /// The Data Bridge window of a workbook: the model information the functions mapper found in it (ticker,
    /// company, most recent period, the worksheets and their periods), from which a data update is started.
    /// </summary>
    public class DataBridgeWindow : Form
    {
        private readonly ILogger logger;

        public DataBridgeWindow(CustomModelInformation workbookDefaults, ILogger logger)
        {
            this.logger = logger;
            Text = $"Data Bridge - {workbookDefaults?.CompanyName}";
            ClientSize = new Size(520, 320);
            var worksheets = workbookDefaults?.CustomModelWorksheetsInformation?.Select(w => w.ToString()) ?? Enumerable.Empty<string>();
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
        }

        /// <summary>Raised with true when a data update starts in the window, false when it ends.</summary>
        public event EventHandler<bool> EnableDataBridgeWindow;

        protected void OnDataUpdateRunning(bool running) => EnableDataBridgeWindow?.Invoke(this, running);

        public void CloseWindow()
        {
            logger.Information($"Closing {Text}");
            Close();
        }
    }
}
