/*
 * Looks for the change log next to the add-in's own DLL and shows its text in a read-only,
 * scrollable window, or a short notice if the file is missing.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace RalmeVel.ChangeLog
{
    /// <summary>Shows the add-in's change log (CHANGELOG.md beside the add-in).</summary>
    public class ChangeLogViewer
    {
        public const string ChangeLogFileName = "CHANGELOG.md";

        public void ShowChangeLog()
        {
            // Assembly.Location is the full path of the loaded DLL, so the log is found beside the
            // add-in whatever Excel's working directory is.
            var path = Path.Combine(Path.GetDirectoryName(typeof(ChangeLogViewer).Assembly.Location), ChangeLogFileName);
            var text = File.Exists(path) ? File.ReadAllText(path) : "No change log was installed with the add-in.";
            var form = new Form { Text = "Lanvora Toolkit - Change Log", ClientSize = new Size(600, 400) };
            form.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = text });
            // Show, not ShowDialog, so the window doesn't block Excel while it is open.
            form.Show();
        }
    }
}
