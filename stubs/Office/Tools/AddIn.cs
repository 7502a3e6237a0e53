// Stands in for the VSTO add-in runtime (Microsoft.Office.Tools: AddInBase, CustomTaskPane(s);
// Microsoft.Office.Tools.Excel: ApplicationFactory). A host constructs the add-in with an ApplicationFactoryClass
// and a service provider giving its Excel Application, calls RunStartup() as the VSTO runtime does, and shows the
// ribbons GetRibbons() returns.
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0, msoCTPDockPositionTop = 1, msoCTPDockPositionRight = 2,
        msoCTPDockPositionBottom = 3, msoCTPDockPositionFloating = 4
    }

    /// <summary>A task pane holding a user control. Excel shows a pane beside the workbook; the stand-in shows the control
    /// docked in a window of its own, titled as the pane, while Visible is true (closing the window hides the pane, as
    /// Excel's close button does).</summary>
    public class CustomTaskPane : IDisposable
    {
        private bool _visible;
        private Form _window;

        public CustomTaskPane(UserControl control, string title)
        {
            Control = control;
            Title = title;
        }

        public UserControl Control { get; }
        public string Title { get; }
        public int Width { get; set; }
        public int Height { get; set; }
        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value) return;
                _visible = value;
                ShowOrHide();
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler VisibleChanged;

        private void ShowOrHide()
        {
            if (_window == null)
            {
                // a right-docked pane is as tall as Excel's window; the stand-in gives it a usable size when none was set
                _window = new Form { Text = Title, ClientSize = new System.Drawing.Size(Math.Max(Width, 300), Math.Max(Height, 400)) };
                Control.Dock = DockStyle.Fill;
                _window.Controls.Add(Control);
                _window.FormClosing += (_, e) =>
                {
                    if (e.CloseReason == CloseReason.UserClosing)
                    {
                        e.Cancel = true;
                        Visible = false;
                    }
                };
            }
            _window.Visible = _visible;
        }

        public void Dispose()
        {
            _window?.Dispose();
            Control.Dispose();
        }
    }

    public class CustomTaskPaneCollection : Collection<CustomTaskPane>, IDisposable
    {
        public CustomTaskPane Add(UserControl control, string title)
        {
            var pane = new CustomTaskPane(control, title);
            Add(pane);
            return pane;
        }

        public void Dispose()
        {
            foreach (var pane in this) pane.Dispose();
            Clear();
        }
    }

    public abstract class AddInBase
    {
        protected AddInBase(Excel.ApplicationFactory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            Factory = factory;
            ServiceProvider = serviceProvider;
            Identifier = identifier;
        }

        public Excel.ApplicationFactory Factory { get; }
        protected IServiceProvider ServiceProvider { get; }
        public string Identifier { get; }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>The host item by its type (the Excel Application), from the host's service provider.</summary>
        protected T GetHostItem<T>(Type type, string cookie) => (T)ServiceProvider.GetService(type);

        protected virtual void Initialize()
        {
        }

        protected virtual void InitializeDataBindings()
        {
        }

        /// <summary>The generated add-in overrides this to run its InternalStartup and OnStartup.</summary>
        protected virtual void FinishInitialization() => OnStartup();

        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);

        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        /// <summary>What the VSTO runtime does when Excel loads the add-in: Initialize, data bindings, FinishInitialization.</summary>
        public void RunStartup()
        {
            Initialize();
            InitializeDataBindings();
            FinishInitialization();
        }

        /// <summary>What the VSTO runtime does when Excel unloads the add-in.</summary>
        public void RunShutdown() => OnShutdown();

        /// <summary>The ribbons of the add-in, as VSTO asks for them after startup.</summary>
        public IRibbonExtension[] GetRibbons() => CreateRibbonObjects();

        protected virtual IRibbonExtension[] CreateRibbonObjects() => new IRibbonExtension[0];
    }
}

namespace Microsoft.Office.Tools.Excel
{
    public interface ApplicationFactory
    {
        RibbonFactory GetRibbonFactory();
        CustomTaskPaneCollection CreateCustomTaskPaneCollection(object hostItemProvider, object serviceProvider, string primaryCookie, string identifier, object containerComponent);
    }

    public class ApplicationFactoryClass : ApplicationFactory
    {
        private readonly RibbonFactory _ribbonFactory = new RibbonFactoryClass();

        public RibbonFactory GetRibbonFactory() => _ribbonFactory;

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(object hostItemProvider, object serviceProvider, string primaryCookie, string identifier, object containerComponent) =>
            new CustomTaskPaneCollection();
    }
}
