/*
 * A small fixed-size form with one centred label, shown as a placeholder while the source-auditing
 * window is being prepared.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SourceFileAttribution
{
    /// <summary>Shown while the Audit Sources window loads.</summary>
    public class LoadingWindow : Form
    {
        public LoadingWindow()
        {
            Text = "Audit Sources";
            ClientSize = new Size(240, 60);
            Controls.Add(new Label { Text = "Loading sources...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }
}
