// Stand-in for WPF's System.Windows elements and windows (PresentationFramework/PresentationCore), which Mono
// doesn't have: state kept in memory, nothing rendered. DependencyObject, DependencyProperty, Rect and the
// Dispatcher are the framework's WindowsBase.
using System;
using System.Collections.Generic;
using System.Windows.Media.Animation;

namespace System.Windows
{
    public enum Visibility { Visible, Hidden, Collapsed }

    public enum WindowStartupLocation { Manual, CenterScreen, CenterOwner }

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));

        public UIElement()
        {
            // WPF's DispatcherObject makes the thread's Dispatcher; Mono's only looks it up, so make it here.
            _ = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }

        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }

        public virtual Visibility Visibility { get; set; } = Visibility.Visible;

        public bool IsVisible => Visibility == Visibility.Visible;

        /// <summary>No clock runs here: the property takes the animation's final value at once.</summary>
        public void BeginAnimation(DependencyProperty dp, AnimationTimeline animation)
        {
            if (animation is DoubleAnimation doubleAnimation && doubleAnimation.To.HasValue)
            {
                SetValue(dp, doubleAnimation.To.Value);
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;

        /// <summary>The element holding this one (its Content or a panel's child), as WPF's element tree has it.</summary>
        public DependencyObject Parent { get; private set; }

        internal static object WithParent(object child, FrameworkElement parent)
        {
            if (child is FrameworkElement element)
            {
                element.Parent = parent;
            }
            return child;
        }
    }

    public class Window : System.Windows.Controls.ContentControl
    {
        private bool _closed;

        public Window()
        {
            base.Visibility = Visibility.Collapsed;
        }

        public event EventHandler Closed;

        /// <summary>The window holding the element, up its parents.</summary>
        public static Window GetWindow(DependencyObject dependencyObject)
        {
            while (dependencyObject is FrameworkElement element && !(element is Window))
            {
                dependencyObject = element.Parent;
            }
            return dependencyObject as Window;
        }

        /// <summary>WPF's Invoke(Action) and Invoke&lt;T&gt;(Func&lt;T&gt;) of the window's dispatcher, which Mono's WindowsBase lacks.</summary>
        public new WindowDispatcher Dispatcher => new WindowDispatcher(base.Dispatcher);

        public string Title { get; set; }
        public double Top { get; set; } = double.NaN;
        public double Left { get; set; } = double.NaN;
        public bool Topmost { get; set; }
        public bool ShowInTaskbar { get; set; } = true;
        public WindowStartupLocation WindowStartupLocation { get; set; }

        public override Visibility Visibility
        {
            get => base.Visibility;
            set
            {
                if (_closed && value == Visibility.Visible)
                {
                    throw new InvalidOperationException("Cannot set Visibility or call Show, ShowDialog, or WindowInteropHelper.EnsureHandle after a Window has closed.");
                }
                base.Visibility = value;
            }
        }

        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        public void Close()
        {
            if (_closed)
            {
                return;
            }
            _closed = true;
            base.Visibility = Visibility.Collapsed;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A window's dispatcher. Mono's Dispatcher runs no queue (its Invoke waits for ever), so a call runs at once on the
    /// window's own thread, as WPF runs it there; from another thread it throws as WPF's access check does.
    /// </summary>
    public class WindowDispatcher
    {
        private readonly System.Windows.Threading.Dispatcher _dispatcher;

        public WindowDispatcher(System.Windows.Threading.Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void Invoke(Action callback) => Invoke(() => { callback(); return 0; });

        public TResult Invoke<TResult>(Func<TResult> callback)
        {
            _dispatcher.VerifyAccess();
            return callback();
        }
    }

    public static class SystemParameters
    {
        /// <summary>The work area of the primary screen (the display's, e.g. Xvfb's).</summary>
        public static Rect WorkArea
        {
            get
            {
                var area = Forms.Screen.PrimaryScreen.WorkingArea;
                return new Rect(area.X, area.Y, area.Width, area.Height);
            }
        }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; }

        public static implicit operator Duration(TimeSpan timeSpan) => new Duration(timeSpan);
    }

    public sealed class RoutedEvent
    {
        internal RoutedEvent(string name, Type handlerType, Type ownerType)
        {
            Name = name;
            HandlerType = handlerType;
            OwnerType = ownerType;
        }

        public string Name { get; }
        public Type HandlerType { get; }
        public Type OwnerType { get; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public RoutedEventArgs() { }

        public RoutedEventArgs(RoutedEvent routedEvent)
        {
            RoutedEvent = routedEvent;
        }

        public RoutedEvent RoutedEvent { get; set; }
        public bool Handled { get; set; }
        public object Source { get; set; }
    }

    /// <summary>An element of a document: routed events are raised on it and reach its own handlers.</summary>
    public class ContentElement : DependencyObject
    {
        public static readonly RoutedEvent MouseLeftButtonDownEvent =
            new RoutedEvent("MouseLeftButtonDown", typeof(Input.MouseButtonEventHandler), typeof(ContentElement));

        private readonly List<(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)> _handlers =
            new List<(RoutedEvent, Delegate, bool)>();

        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            _handlers.Add((routedEvent, handler, handledEventsToo));
        }

        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
        {
            _handlers.RemoveAll(h => h.routedEvent == routedEvent && h.handler == handler);
        }

        public void RaiseEvent(RoutedEventArgs e)
        {
            e.Source = e.Source ?? this;
            foreach (var (routedEvent, handler, handledEventsToo) in _handlers.ToArray())
            {
                if (routedEvent == e.RoutedEvent && (!e.Handled || handledEventsToo))
                {
                    handler.DynamicInvoke(this, e);
                }
            }
        }
    }
}
