/*
 * A modeless form that shows where the selected workbook cell's value came from, and lets the user
 * open or cite that source. The controller maps a cell to a source identifier, and maps the
 * identifier to a cached source. The window keeps the current identifier in a field that the
 * buttons read when clicked, so each click acts on the cell shown most recently. Buttons are added
 * in order to a bottom panel. A button's failures are logged rather than raised.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MdsRequests.Auth.App;
using Serilog;
using XlInterface;

namespace SourceFileAttribution
{
    /// <summary>
    /// The Audit Sources window of a workbook: the source of the selected cell (document, section, value, links),
    /// with "Preview source" and "Copy citation".
    /// </summary>
    public class SourceFileAttributionWindow : Form, ISourceFileAttributionWinodow
    {
        protected readonly ILogger logger;
        protected readonly SourceFileAttributionMain controller;
        protected readonly UserProfile userProfile;
        private readonly TextBox sourceBox = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
        /// <summary>
        /// Null when the shown cell has no source, and the source buttons then do nothing.
        /// </summary>
        private string selectedIdentifier;

        public SourceFileAttributionWindow(ILogger logger, SourceFileAttributionMain controller, UserProfile userProfile, IRange activeCell)
        {
            this.logger = logger;
            this.controller = controller;
            this.userProfile = userProfile;
            // The title falls back to the workbook name when the controller has no company name.
            Text = $"Audit Sources - {controller.CompanyName ?? controller.WorkbookName}";
            ClientSize = new Size(560, 320);
            Controls.Add(sourceBox);
            Controls.Add(buttons);
            AddButton("Preview source", () => controller.OpenValueUrlInBrowserByIdentifier(selectedIdentifier));
            AddButton("Copy citation", () => controller.CopyCitationToClipboardByIdentifier(selectedIdentifier));
            // Set on the first activation and never cleared.
            Activated += (_, __) => IsActivatedBefore = true;
            if (activeCell != null)
            {
                SetAndShowSelectedCell(activeCell);
                // shown again once the window is shown: the sources' sections are filled between building and showing it
                Shown += (_, __) => SetAndShowSelectedCell(activeCell);
            }
        }

        public bool IsActivatedBefore { get; private set; }

        public void SetAndShowSelectedCell(IRange cell)
        {
            var result = controller.CheckIfCellHasDataSource(cell);
            selectedIdentifier = result.dataSourceIdentifier;
            // No cache lookup is made without an identifier, and a cache miss is shown the same
            // way as no source.
            var source = selectedIdentifier == null ? null : controller.GetDataSourceFromCache(selectedIdentifier);
            // The address is relative, e.g. B7 rather than $B$7, and the no-source text adds the
            // controller's screen tip message.
            sourceBox.Text = source == null
                ? $"{cell.GetAddress(false, false)}: no source. {result.screenTipMessage}"
                : string.Join(Environment.NewLine,
                    $"{source.MetricName} - {source.Period}: {source.ValueInCurrencyOrDateFormat}",
                    $"Document: {source.FileTitle}",
                    $"Section: {source.SectionHeader}",
                    $"Value link: {source.ValueURL}",
                    $"Filing link: {source.FilingURL}");
            logger.Information($"Audit Sources: showing the source of {cell.GetAddress(false, false)}");
        }

        /// <summary>
        /// Hides Form.ShowDialog and opens the window modelessly; a call through a Form-typed
        /// reference still runs the modal version.
        /// </summary>
        public new void ShowDialog()
        {
            Show();
        }

        protected void AddButton(string text, Action action)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (_, __) =>
            {
                try
                {
                    // Contact Support is the one button allowed to run when no source is selected.
                    if (selectedIdentifier != null || text == "Contact Support")
                    {
                        action();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, $"Audit Sources: {text} failed");
                }
            };
            buttons.Controls.Add(button);
        }
    }
}
