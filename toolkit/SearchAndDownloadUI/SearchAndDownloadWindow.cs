/*
 * Builds the search form in code and refilters the list on every keystroke. On Download it fetches
 * the user's variant preference, requests the workbook bytes for the chosen CSIN, writes them
 * under LanvoraAppDataPath's Downloads folder and opens them through the add-in's Excel
 * Application. A timer keeps the form's messages pumped through the creating thread's dispatcher.
 * isSuccess turns false only when a download is refused for authentication, and that path also
 * closes the window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using Serilog;
using ToolkitStorage;
using ToolkitUtilities;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;
using ToolkitUtilities.WorkbookFetcher;
using Updater.VariantPreferenceFetcher;

namespace SearchAndDownloadUI
{
    /// <summary>
    /// Search+Download: finds a model by name, ticker or CSIN among the models of the local database and
    /// downloads its newest workbook into the user's Lanvora folder, then opens it.
    /// </summary>
    public class SearchAndDownloadWindow : Form
    {

        private readonly ILogger logger;
        private readonly string jwt;
        private readonly List<Model> allModels;
        private readonly TextBox searchBox = new TextBox { Dock = DockStyle.Top };
        private readonly ListBox resultsBox = new ListBox { Dock = DockStyle.Fill };
        private readonly Button downloadButton = new Button { Text = "Download", Dock = DockStyle.Bottom };
        /// <summary>
        /// Fires every 50 ms on a thread-pool thread, and is disposed when the form closes.
        /// </summary>
        private readonly System.Threading.Timer messagePump;

        /// <summary>False when a download was refused for the user's sign-in, so that the user signs in again.</summary>
        public bool isSuccess = true;

        public SearchAndDownloadWindow(ILogger logger, string jwt, IEnumerable<Model> allModels)
        {
            this.logger = logger;
            this.jwt = jwt;
            this.allModels = allModels.ToList();
            // Captured here so the timer callback, which runs off this thread, can post work back
            // to the window's thread.
            Dispatcher = Dispatcher.CurrentDispatcher;

            Text = "Lanvora - Find a Model";
            ClientSize = new Size(520, 420);
            // The Fill list is added first because Windows Forms docks controls from the last
            // added to the first: the button and search box claim their edges, and the list fills
            // the space left over.
            Controls.Add(resultsBox);
            Controls.Add(searchBox);
            Controls.Add(downloadButton);
            searchBox.TextChanged += (_, __) => ShowResults();
            downloadButton.Click += DownloadButton_Click;
            // Run once here so the list shows every model, sorted by name, before anything is
            // typed.
            ShowResults();

            // The window's thread runs a dispatcher loop (Dispatcher.Run) rather than a Windows Forms one: pump the
            // form's messages from it (posted to it: Mono's dispatcher runs no DispatcherTimer).
            messagePump = new System.Threading.Timer(_ => Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Application.DoEvents)), null, 50, 50);
            Closed += (_, __) => messagePump.Dispose();
        }

        /// <summary>The dispatcher of the thread the window was created on.</summary>
        public Dispatcher Dispatcher { get; }

        public IEnumerable<Model> Search(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return allModels;
            }
            // Case-insensitive substring match on name, ticker or CSIN, using the trimmed search
            // text and skipping null fields; "abc" matches the ticker "XABC".
            return allModels.Where(m => new[] { m.Name, m.Ticker, m.CSIN }.Any(v => v != null && v.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0));
        }

        private void ShowResults()
        {
            resultsBox.BeginUpdate();
            resultsBox.Items.Clear();
            foreach (var model in Search(searchBox.Text).OrderBy(m => m.Name))
            {
                resultsBox.Items.Add(new ModelItem(model));
            }
            resultsBox.EndUpdate();
        }

        private async void DownloadButton_Click(object sender, EventArgs e)
        {
            if (!(resultsBox.SelectedItem is ModelItem item))
            {
                return;
            }

            try
            {
                // Kept disabled for the whole download so another click can't start a second one;
                // finally re-enables it whatever the outcome.
                downloadButton.Enabled = false;
                var preference = await new VariantPreferenceFetcher(jwt).GetVariantPreferenceAsync();
                var response = await new WorkbookFetcher(jwt, logger).GetNewExcelFileBytes(item.Model.CSIN, preference.PeriodOrderType, preference.IncludesDriversWorksheet, preference.ModelColorScheme);
                var folder = Path.Combine(WellKnownPaths.LanvoraAppDataPath, "Downloads");
                Directory.CreateDirectory(folder);
                var path = FileManagement.FileNameUtils.BuildLegalFilePath(folder, WorkbookFetcher.GetModelFileName(response.ModelName));
                File.WriteAllBytes(path, response.DownloadResponse.RawBytes);
                logger.Information($"Downloaded {item.Model.Name} to {path}");
                // If opening throws, the general handler below shows the error and the window
                // stays open.
                RalmeVel.Globals.ThisAddIn.Application.Workbooks.Open(path);
                Close();
            }
            catch (AuthenticationErrorException ex)
            {
                // A refused sign-in closes the window with isSuccess false and shows no message.
                logger.Error(ex, "The download was refused for the user's sign-in");
                isSuccess = false;
                Close();
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Failed to download {item.Model.Name}");
                // Any other failure is shown to the user and leaves the window open for another
                // try.
                MessageBox.Show($"Failed to download {item.Model.Name}: {ex.Message}", Text);
            }
            finally
            {
                downloadButton.Enabled = true;
            }
        }

        private class ModelItem
        {
            public ModelItem(Model model)
            {
                Model = model;
            }

            public Model Model { get; }

            /// <summary>
            /// The ListBox shows each entry through this ToString: the name, the ticker in
            /// parentheses, then the most recent version.
            /// </summary>
            public override string ToString() => $"{Model.Name} ({Model.Ticker}) - {Model.MostRecentVersion}";
        }
    }
}
