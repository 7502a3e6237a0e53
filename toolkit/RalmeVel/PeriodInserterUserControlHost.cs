/*
 * Holds one PeriodInserterUserControl that fills the host and exposes it, so callers can
 * initialize it.
 */
using System.Windows.Forms;

namespace RalmeVel
{
    /// <summary>The period inserter's task pane control.</summary>
    public class PeriodInserterUserControlHost : UserControl
    {
        public PeriodInserterUserControlHost()
        {
            UserControl = new PeriodInserterUserControl { Dock = DockStyle.Fill };
            Controls.Add(UserControl);
        }

        public PeriodInserterUserControl UserControl { get; }
    }
}
