using System.Windows;
using System.Windows.Controls;

namespace CommonWpfControls
{
    /// <summary>
    /// What the XAML compiler generates from NotificationWindow.xaml (markup is not compiled here):
    /// the named element and the same element tree, built in code.
    /// </summary>
    public partial class NotificationWindow
    {
        internal RichTextBox NotificationBox;

        public void InitializeComponent()
        {
            NotificationBox = new RichTextBox();
            var grid = new Grid();
            grid.Children.Add(NotificationBox);
            Content = grid;
        }
    }
}
