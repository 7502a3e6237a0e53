/*
 * A modal dialog for choosing two workbook files, a new one and an original one, each prefilled
 * from the constructor. Each path has a row with a caption, a text box and a Browse button that
 * opens a file picker. OK closes the dialog only when both paths name files that exist. After the
 * dialog closes, callers read the chosen paths from NewFileName and OriginalFileName.
 */
using System.IO;
using System.Windows.Forms;

namespace LandeZo.UIService
{
    /// <summary>
    /// Asks for the new and the original model workbook of an offline update
    /// </summary>
    public class WorkbookOverrideForm : Form
    {
        /// <summary>
        /// Open-file filter with display text before the bar and patterns after it; it offers only
        /// .xlsx and .xlsm files.
        /// </summary>
        private const string WorkbookFilter = "Excel Workbook (*.xlsx;*.xlsm)|*.xlsx;*.xlsm";

        private readonly TextBox newFileTextBox;
        private readonly TextBox originalFileTextBox;

        public WorkbookOverrideForm(string newFileName, string originalFileName)
        {
            Text = "Offline Update";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var layout = new TableLayoutPanel { ColumnCount = 3, AutoSize = true, Padding = new Padding(10) };
            newFileTextBox = AddFileRow(layout, 0, "New workbook:", newFileName);
            originalFileTextBox = AddFileRow(layout, 1, "Original workbook:", originalFileName);

            var okButton = new Button { Text = "OK" };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // Setting DialogResult closes a modal form, so the form closes only when both paths
            // exist; otherwise it warns and stays open.
            okButton.Click += (sender, e) =>
            {
                if (!File.Exists(NewFileName) || !File.Exists(OriginalFileName))
                {
                    MessageBox.Show("Please choose two existing workbook files.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                DialogResult = DialogResult.OK;
            };
            // Right-to-left flow puts the first control added, Cancel, at the right edge and OK to
            // its left.
            var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            // The button panel sits in the middle column of the third row, under the two text
            // boxes.
            layout.Controls.Add(buttons, 1, 2);
            Controls.Add(layout);

            // Enter clicks OK, so it runs the same file check; Escape clicks Cancel, which closes
            // the dialog with DialogResult.Cancel.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Reads the text box live, so the value includes anything typed by hand as well as a path
        /// picked with Browse.
        /// </summary>
        public string NewFileName => newFileTextBox.Text;

        public string OriginalFileName => originalFileTextBox.Text;

        private static TextBox AddFileRow(TableLayoutPanel layout, int row, string caption, string fileName)
        {
            // A null file name becomes an empty text box.
            var textBox = new TextBox { Text = fileName ?? string.Empty, Width = 350 };
            var browseButton = new Button { Text = "Browse..." };
            browseButton.Click += (sender, e) =>
            {
                // The picker's title is the caption without its colon, for example "New workbook:"
                // gives "New workbook".
                using (var dialog = new OpenFileDialog { Filter = WorkbookFilter, Title = caption.TrimEnd(':') })
                {
                    // The text box changes only when a file is picked; cancelling the picker keeps
                    // the old path.
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        textBox.Text = dialog.FileName;
                    }
                }
            };
            layout.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            layout.Controls.Add(textBox, 1, row);
            layout.Controls.Add(browseButton, 2, row);
            return textBox;
        }
    }
}
