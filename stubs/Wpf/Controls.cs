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
        private object _content;

        public object Content
        {
            get => _content;
            set => _content = WithParent(value, this);
        }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement _logicalParent;

        /// <summary>
        /// The visualParent argument is ignored in this stub, while WPF's collection adds each
        /// child as a visual child of it; only the logical parent is set here.
        /// </summary>
        public UIElementCollection(UIElement visualParent, FrameworkElement logicalParent)
        {
            _logicalParent = logicalParent;
        }

        protected override void InsertItem(int index, UIElement item) => base.InsertItem(index, (UIElement)FrameworkElement.WithParent(item, _logicalParent));
    }

    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this, this);
        }

        public UIElementCollection Children { get; }
    }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    /// <summary>Shows a page (its Content); no navigation journal.</summary>
    public class Frame : ContentControl { }

    public class Page : FrameworkElement
    {
        private object _content;

        public string Title { get; set; }

        public object Content
        {
            get => _content;
            set => _content = WithParent(value, this);
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
    }

    public class PasswordBox : Control
    {
        public string Password { get; set; } = "";
    }

    public class Button : ContentControl
    {
        /// <summary>
        /// Click is a plain event here, so handlers added with AddHandler never see it, unlike
        /// WPF's routed Click event.
        /// </summary>
        public event RoutedEventHandler Click;

        protected virtual void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class RichTextBox : Control
    {
        public FlowDocument Document { get; set; } = new FlowDocument();
    }
}
