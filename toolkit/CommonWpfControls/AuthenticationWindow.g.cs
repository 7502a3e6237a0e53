using System.Windows;
using System.Windows.Controls;

namespace CommonWpfControls
{
    /// <summary>
    /// What the XAML compiler generates from AuthenticationWindow.xaml (markup is not compiled here):
    /// the named element and the same element tree, built in code.
    /// </summary>
    public partial class AuthenticationWindow
    {
        internal Frame Main;

        public void InitializeComponent()
        {
            Main = new Frame();
            var grid = new Grid();
            grid.Children.Add(Main);
            Content = grid;
        }
    }
}
