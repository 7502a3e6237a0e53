// Stand-in for WPF's System.Windows.Input and System.Windows.Navigation event types (PresentationCore,
// PresentationFramework), which Mono doesn't have.
using System.Windows.Documents;

namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    /// <summary>
    /// Carries no button, button state or click count, unlike WPF's.
    /// </summary>
    public class MouseButtonEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Navigation
{
    public delegate void RequestNavigateEventHandler(object sender, RequestNavigateEventArgs e);

    public class RequestNavigateEventArgs : RoutedEventArgs
    {
        public RequestNavigateEventArgs(Uri uri, string target) : base(Hyperlink.RequestNavigateEvent)
        {
            Uri = uri;
            Target = target;
        }

        public Uri Uri { get; }
        public string Target { get; }
    }
}
