/*
 * A Yes/No dialog with an icon, a wrapped message and one checkbox. The buttons set DialogResult
 * themselves, and the caller reads IsCheckboxChecked after ShowDialog returns.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LandeZo.UIService
{
    /// <summary>
    /// A Yes/No question with an icon and a checkbox (e.g. "don't ask again")
    /// </summary>
    public class CheckboxDialog : Form
    {
        private readonly CheckBox checkBox;

        public CheckboxDialog(string caption, string message, string checkboxCaption, Bitmap icon)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(10) };
            layout.Controls.Add(new PictureBox { Image = icon, SizeMode = PictureBoxSizeMode.AutoSize }, 0, 0);
            // The zero height in MaximumSize lets the message wrap at 400 pixels and grow
            // downward.
            layout.Controls.Add(new Label { Text = message, AutoSize = true, MaximumSize = new Size(400, 0) }, 1, 0);
            checkBox = new CheckBox { Text = checkboxCaption, AutoSize = true };
            layout.Controls.Add(checkBox, 1, 1);

            var yesButton = new Button { Text = "Yes", DialogResult = DialogResult.Yes };
            var noButton = new Button { Text = "No", DialogResult = DialogResult.No };
            var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            // In right-to-left flow No is added first, so it sits rightmost with Yes to its left.
            buttons.Controls.Add(noButton);
            buttons.Controls.Add(yesButton);
            layout.Controls.Add(buttons, 1, 2);
            Controls.Add(layout);

            AcceptButton = yesButton;
            // Enter answers Yes and Escape answers No; closing the window from its title bar
            // leaves DialogResult.Cancel instead.
            CancelButton = noButton;
        }

        /// <summary>
        /// Still readable after the dialog closes, as long as the form has not been disposed.
        /// </summary>
        public bool IsCheckboxChecked => checkBox.Checked;
    }
}
