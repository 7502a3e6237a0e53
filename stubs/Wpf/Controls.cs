// Stand-in for WPF's System.Windows.Controls (PresentationFramework), which Mono doesn't have: the controls
// the built windows use, kept in memory, nothing rendered.
using System.Collections.ObjectModel;
using System.Windows.Documents;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public Brush Foreground { get; set; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UIElementCollection : Collection<UIElement> { }

    public class Panel : FrameworkElement
    {
        public UIElementCollection Children { get; } = new UIElementCollection();
    }

    public class Grid : Panel { }

    public class RichTextBox : Control
    {
        public FlowDocument Document { get; set; } = new FlowDocument();
    }
}
