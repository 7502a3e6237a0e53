// Stand-in for WPF's System.Windows.Documents (PresentationFramework), which Mono doesn't have: the flow
// document's blocks and inlines as plain trees; a hyperlink raises RequestNavigate on its own handlers.
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Documents
{
    public abstract class TextElement : ContentElement
    {
        public Brush Foreground { get; set; }
    }

    public abstract class Inline : TextElement { }

    public abstract class Block : TextElement { }

    public class InlineCollection : Collection<Inline> { }

    public class BlockCollection : Collection<Block> { }

    public class FlowDocument : ContentElement
    {
        public BlockCollection Blocks { get; } = new BlockCollection();
    }

    public class Paragraph : Block
    {
        public InlineCollection Inlines { get; } = new InlineCollection();
    }

    public class Run : Inline
    {
        public Run() { }

        public Run(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }

    public class LineBreak : Inline { }

    public class Span : Inline
    {
        public Span() { }

        public Span(Inline childInline)
        {
            if (childInline != null)
            {
                Inlines.Add(childInline);
            }
        }

        public InlineCollection Inlines { get; } = new InlineCollection();
    }

    public class Bold : Span
    {
        public Bold(Inline childInline) : base(childInline) { }
    }

    public class Hyperlink : Span
    {
        public static readonly RoutedEvent RequestNavigateEvent =
            new RoutedEvent("RequestNavigate", typeof(RequestNavigateEventHandler), typeof(Hyperlink));

        public Hyperlink(Inline childInline) : base(childInline) { }

        public Uri NavigateUri { get; set; }

        /// <summary>
        /// RaiseEvent reaches only this hyperlink's own handlers and no parent's, unlike WPF's
        /// bubbling. Nothing here raises it on a click, as WPF does when NavigateUri is set.
        /// </summary>
        public event RequestNavigateEventHandler RequestNavigate
        {
            add => AddHandler(RequestNavigateEvent, value, false);
            remove => RemoveHandler(RequestNavigateEvent, value);
        }
    }
}
