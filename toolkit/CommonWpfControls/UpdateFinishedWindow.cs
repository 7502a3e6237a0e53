using System.Windows;

namespace CommonWpfControls
{
    /// <summary>
    /// The transient "Update finished" popup shown after the updater succeeds.
    /// </summary>
    public class UpdateFinishedWindow : Window
    {
        /// <summary>
        /// A fixed 300 by 100 window; only the title and size are set here.
        /// </summary>
        public UpdateFinishedWindow()
        {
            Title = "Update finished";
            Width = 300;
            Height = 100;
        }
    }
}
