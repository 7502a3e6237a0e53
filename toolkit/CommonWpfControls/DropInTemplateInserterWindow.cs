using System.Windows;

namespace CommonWpfControls
{
    /// <summary>
    /// The progress window shown while a drop-in template is inserted.
    /// </summary>
    public class DropInTemplateInserterWindow : Window
    {
        public DropInTemplateInserterWindow()
        {
            Title = "Inserting drop-in template";
            Width = 300;
            Height = 100;
            // Lets the inserter see that the user closed the window. Once set, it never goes back
            // to false.
            Closed += (sender, e) => IsClosed = true;
        }

        public bool IsClosed { get; private set; }
    }
}
