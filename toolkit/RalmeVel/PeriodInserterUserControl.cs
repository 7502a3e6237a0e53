/*
 * Collects target years for fiscal years and subyears and runs the period inserter in the
 * background. Initialize stores the services and callbacks and seeds both year pickers from the
 * model's last annual period. It must run before the button is clicked, because the click handler
 * uses every field it sets. A click checks the unsaved-workbook prompt, locks the control through
 * Loading, and gets the workbook and result path from the getActiveWorkbook callback. It then
 * inserts, saves and opens off the UI thread, and on failure logs the error and offers a support
 * email.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MdsRequests.Auth.App;
using PeriodInserterTool;
using QuavaNix;
using Serilog;
using ToolkitUtilities.Emailing;
using ToolkitUtilities.UIServiceInterfaces;
using XlInterface;

namespace RalmeVel
{
    /// <summary>
    /// The period inserter: the user picks the year up to which fiscal years and subyears are added, and the
    /// periods are inserted into a copy of the active workbook, which is saved and opened.
    /// </summary>
    public class PeriodInserterUserControl : UserControl
    {
        private readonly Label currentPeriodsLabel = new Label { Dock = DockStyle.Top, AutoSize = true };
        private readonly CheckBox addAnnualsBox = new CheckBox { Text = "Add fiscal years up to", Dock = DockStyle.Top, Checked = true };
        private readonly NumericUpDown annualsTargetYear = new NumericUpDown { Dock = DockStyle.Top, Minimum = 1900, Maximum = 2200 };
        private readonly CheckBox addSubyearsBox = new CheckBox { Text = "Add subyears up to", Dock = DockStyle.Top };
        private readonly NumericUpDown subyearsTargetYear = new NumericUpDown { Dock = DockStyle.Top, Minimum = 1900, Maximum = 2200 };
        private readonly Button addPeriodsButton = new Button { Text = "Add Periods", Dock = DockStyle.Top };

        private EmailClient emailClient;
        private IUIService uiService;
        private ILogger logger;
        private UserProfile userProfile;
        private Func<(IWorkbook, string)> getActiveWorkbook;
        private Func<bool> unsavedWorkbookPrompt;

        public PeriodInserterUserControl()
        {
            // Top-docked controls stack in reverse order of addition, so adding them bottom-up
            // shows, from the top: the label, the annual box and year, the subyear box and year,
            // then the button.
            Controls.AddRange(new Control[] { addPeriodsButton, subyearsTargetYear, addSubyearsBox, annualsTargetYear, addAnnualsBox, currentPeriodsLabel });
            addPeriodsButton.Click += AddPeriodsButton_Click;
        }

        /// <summary>While true, the control shows that it is loading and can't be used.</summary>
        public bool Loading
        {
            // Loading is just the inverse of Enabled; setting it to false doesn't restore the
            // label text, which is why the click handler's finally clears it.
            get => !Enabled;
            set
            {
                Enabled = !value;
                if (value)
                {
                    currentPeriodsLabel.Text = "Loading...";
                }
            }
        }

        public Task Initialize(LanvoraWorkbook workbook, EmailClient emailClient, IUIService uiService, ILogger logger, UserProfile userProfile,
            Func<(IWorkbook, string)> getActiveWorkbook, CancellationTokenSource cancellationTokenSource, Func<bool> unsavedWorkbookPrompt)
        {
            this.emailClient = emailClient;
            this.uiService = uiService;
            this.logger = logger;
            this.userProfile = userProfile;
            this.getActiveWorkbook = getActiveWorkbook;
            this.unsavedWorkbookPrompt = unsavedWorkbookPrompt;

            // Takes the last annual key in the header dictionary's enumeration order; it throws
            // InvalidOperationException if the model has no annual period.
            var lastAnnualYear = workbook.Model.ColumnManager.PeriodHeaders.Keys.Last(p => p.IsAnnual).Year;
            currentPeriodsLabel.Text = $"The model's last fiscal year is {lastAnnualYear}.";
            // Example: a last fiscal year of 2019 shows 2019 and sets both pickers to 2020. A
            // value outside the pickers' 1900 to 2200 range would make NumericUpDown throw.
            annualsTargetYear.Value = lastAnnualYear + 1;
            subyearsTargetYear.Value = lastAnnualYear + 1;
            return Task.CompletedTask;
        }

        private async void AddPeriodsButton_Click(object sender, EventArgs e)
        {
            // Both targets are read on the UI thread before any await; an unchecked box passes
            // null for that kind of period.
            int? annualsTarget = addAnnualsBox.Checked ? (int?)annualsTargetYear.Value : null;
            int? subyearsTarget = addSubyearsBox.Checked ? (int?)subyearsTargetYear.Value : null;
            // A false answer from the prompt cancels before the control is locked, so nothing
            // needs undoing.
            if (!unsavedWorkbookPrompt())
            {
                return;
            }

            Loading = true;
            // Declared outside the try so the catch can attach the workbook path to the support
            // email; it stays null if getting the workbook itself failed.
            string workbookPath = null;
            try
            {
                var (workbook, resultFilePath) = await Task.Run(getActiveWorkbook);
                workbookPath = resultFilePath;
                // Insertion, saving and opening all run on a thread-pool thread. Note the argument
                // order: subyears first, then annual years.
                await Task.Run(() =>
                {
                    var periodInserter = new PeriodInserterMain(workbook, logger, userProfile);
                    periodInserter.InsertPeriods(subyearsTarget, annualsTarget);
                    periodInserter.SaveAndOpenWorkbook(resultFilePath);
                });
                await uiService.ShowModalDialogAsync("Period Inserter", "The periods were added.", DialogIcon.Info);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to insert periods");
                if (await uiService.ShowYesNoModalDialogAsync("Period Inserter",
                        "We were unable to add the periods to the workbook. Would you like to request assistance from Lanvora Support?",
                        DialogIcon.Question) == YesNoDialogResult.Yes)
                {
                    // The targets go into the email body; an unrequested one is null and prints as
                    // an empty value.
                    await emailClient.TrySendSupportEmail($"Fiscal years up to: {annualsTarget}, subyears up to: {subyearsTarget}", ex,
                        "User requested assistance with inserting periods.", true, workbookPath);
                }
            }
            finally
            {
                // Runs after success, failure or a declined support request, so the control is
                // never left disabled.
                Loading = false;
                currentPeriodsLabel.Text = "";
            }
        }
    }
}
