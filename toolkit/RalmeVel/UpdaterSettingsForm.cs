/*
 * Shows a modal dialog of checkboxes over the Updater's stored user settings and writes them back
 * only when Save is clicked. Each box starts from the current setting. Closing the dialog any
 * other way leaves the stored values as they were.
 */
using System.Drawing;
using System.Windows.Forms;
using RalmeVel.Properties;

namespace RalmeVel
{
    /// <summary>The Updater's settings: what the Updater preserves and the variance report it writes.</summary>
    public static class UpdaterSettingsForm
    {
        /// <param name="showPreserveRowGroupings">Whether preserving row groupings may be chosen (its feature flag).</param>
        public static void ShowDialog(bool showPreserveRowGroupings)
        {
            // This is the add-in's shared settings instance, so once changed, values are visible
            // to every other reader even before Save.
            var settings = ToolkitAddin.Default;
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoSize = true };
            // Adds each box to the top-down flow panel in call order, so the dialog lists the
            // options in the order of the calls below.
            CheckBox Add(string text, bool value, bool visible = true)
            {
                var box = new CheckBox { Text = text, Checked = value, AutoSize = true, Visible = visible };
                layout.Controls.Add(box);
                return box;
            }

            var preserveDrivers = Add("Preserve drivers", settings.PreserveDrivers);
            var preserveRowPositioning = Add("Preserve row positioning", settings.PreserveRowPositioning);
            // The box is created even when hidden, so it always holds the stored value; whether
            // its value is written back is decided after the dialog closes.
            var preserveRowGroupings = Add("Preserve row groupings", settings.PreserveRowGroupings, showPreserveRowGroupings);
            var varianceReportWorkbook = Add("Create a variance report workbook", settings.CreateVarianceReportWorkbook);
            var varianceReportTab = Add("Create a variance report tab", settings.CreateVarianceReportTab);
            var disableComments = Add("Don't write the Updater's cell comments", settings.DisableComments);
            // A button's DialogResult closes a modal form with that result, and AcceptButton makes
            // Enter do the same; closing the window returns Cancel.
            var saveButton = new Button { Text = "Save", DialogResult = DialogResult.OK };
            layout.Controls.Add(saveButton);

            using (var form = new Form { Text = "Dravovo Updater Settings", ClientSize = new Size(320, 240), AcceptButton = saveButton })
            {
                form.Controls.Add(layout);
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
            }

            settings.PreserveDrivers = preserveDrivers.Checked;
            settings.PreserveRowPositioning = preserveRowPositioning.Checked;
            // When the feature flag hides the box, the stored PreserveRowGroupings value is left
            // untouched.
            if (showPreserveRowGroupings)
            {
                settings.PreserveRowGroupings = preserveRowGroupings.Checked;
            }
            settings.CreateVarianceReportWorkbook = varianceReportWorkbook.Checked;
            settings.CreateVarianceReportTab = varianceReportTab.Checked;
            settings.DisableComments = disableComments.Checked;
            // Until Save runs, the new values exist only in memory; Save writes them to the user's
            // settings file.
            settings.Save();
        }
    }
}
