namespace XlInterface
{
    /// <summary>Interface that represents a Window object in Microsoft Excel.</summary>
    public interface IWindow
    {
        /// <summary>Gets the application for a window.</summary>
        IApplication Application { get; }

        /// <summary>Gets the active sheet in a window.</summary>
        IWorksheet ActiveSheet { get; }

        /// <summary>Gets a bool value indicating if gridlines are displayed in the window.</summary>
        bool DisplayGridlines { get; }

        /// <summary>Gets the split column in a <see cref="IWindow"/>.</summary>
        int SplitColumn { get; }

        /// <summary>Gets the split row in a <see cref="IWindow"/>.</summary>
        int SplitRow { get; }

        /// <summary>Gets the window number of a <see cref="IWindow"/>.</summary>
        int WindowNumber { get; }

        /// <summary>Gets the level of zoom in a <see cref="IWindow"/> from percentage.</summary>
        double Zoom { get; }

        /// <summary>Closes <see cref="IWindow"/>.</summary>
        void Close();

        /// <summary>Sets the pane freezing state of a <see cref="IWindow"/>.</summary>
        /// <param name="numberOfRowsToFreeze">	Number of rows to freeze before stop.</param>
        /// <param name="numberOfColumnsToFreeze">Number of columns to freeze before stop.</param>
        void FreezePane(int numberOfRowsToFreeze, int numberOfColumnsToFreeze);

        /// <summary>Turns on or off display gridlines in an <see cref="IWindow"/>.</summary>
        /// <param name="displayGridlines">True to display gridlines.</param>
        void SetDisplayGridLines(bool displayGridlines);

        /// <summary>Sets the zoom level of a <see cref="IWindow"/> from a percentage.</summary>
        /// <param name="zoomLevel">Percentage of zoom.</param>
        void SetZoom(double zoomLevel);
    }

    /// <inheritdoc />
    public interface IWindow<TWindow> : IWindow
    {
        /// <summary>
        /// Typed access to this window as TWindow. Zoom and SetZoom work in percent, so 100 is
        /// normal size and 150 enlarges by half. FreezePane takes counts of rows and columns to
        /// freeze, not cell positions.
        /// </summary>
        TWindow Self { get; }
    }
}
