using System;
using System.Collections.Generic;

namespace XlInterface
{
    /// <summary>Base Application interface</summary>
    public interface IApplication : IDisposable
    {
        /// <summary>Gets a window object that represents the window in which the the object is displayed.</summary>
        IWindow ActiveWindow { get; }

        /// <summary>Gets True if alerts are displayed while a macro is running.</summary>
        bool DisplayAlerts { get; set; }

        /// <summary>Gets True if events are enabled.</summary>
        bool EnableEvents { get; set; }

        /// <summary>Gets True if Microsoft Excel is in interactive mode.</summary>
        bool Interactive { get; set; }

        /// <summary>Gets or sets a value indicating whether iteration is enabled.</summary>
        bool Iteration { get; set; }

        /// <summary>Gets True if screen updating is turned on.</summary>
        bool ScreenUpdating { get; set; }

        /// <summary>Gets the current workbook.</summary>
        IWorkbook Workbook { get; }

        /// <summary>Gets all the windows in an application.</summary>
        IEnumerable<IWindow> Windows { get; }

        /// <summary>Gets a bool value indicating if the application window is visible or not. This value is guaranteed not to be changed by the library.</summary>
        bool Visible { get; set; }

        /// <summary>Gets if application is ready to set values and formulae</summary>
        bool Ready { get; }

        /// <summary>Raised after a calculation has completed.</summary>
        event EventHandler AfterCalculate;

        /// <summary>Creates a new <see cref="IWorkbook"/> with the same <see cref="IApplication"/> as the existing one.</summary>
        /// <returns>A new blank <see cref="IWorkbook"/>.</returns>
        IWorkbook AddNewWorkbook();

        /// <summary>Calculates all open workbooks, a specific worksheet in a workbook, or a specific range of cells on a worksheet. Calculates only those cells that have changed since the last calculation, and those cells that depend on them.</summary>
        void Calculate();

        /// <summary>Forces a complete recalculation of all open workbooks.</summary>
        void CalculateFull();

        /// <summary>Checks every resulting formula cell. Rebuilds the dependency tree and marks the cells for recalculation.</summary>
        /// <remarks>Provides for full recalculation and rebuilding dependencies. A complete workbook recalculation and dependency rebuild can require a long time.</remarks>
        void CalculateFullRebuild();

        /// <summary>Returns a value that indicates whether the word specified is in the spelling dictionary in use.</summary>
        /// <param name="word">Word to be checked.</param>
        /// <returns>True if spell check passes.</returns>
        bool CheckSpelling(string word);

        /// <summary>Split pane or frozen pane settings.</summary>
        /// <param name="freeze">True if window has a frozen pane, false if it has a split pane.</param>
        void FreezePanes(bool freeze);

        /// <summary>Gets the range that is selected in this window. (Semantically, this is equivalent to this.Selection as in Microsoft's interop.Excel.)</summary>
        /// <returns>A <see cref="IRange"/> referencing the currently selected range.</returns>
        IRange GetSelectedRange();

        /// <summary>Drops the current active selection to the <paramref name="range"/> supplied.  if <paramref name="scroll"/> is true or omitted, then the view will scroll to that cell. If false, then the range will be activated in the active selection but the currently scrolled view will be kept the same.</summary>
        /// <param name="range">Range to place the active.</param>
        /// <param name="scroll">True or not set if window should scroll.</param>
        void GoTo(IRange range, bool scroll = true);

        /// <summary>Creates a new instance of the <see cref="IApplication"/></summary>
        /// <returns>A new instance of <see cref="IApplication"/>.</returns>
        IApplication NewApplication();

        /// <summary>Opens a workbook and returns it as a <see cref="IWorkbook"/>.</summary>
        /// <param name="path">Path to the file to open.</param>
        /// <param name="readOnly">Readonly file check.</param>
        /// <param name="loadType">File load type (<see cref="WorkbookLoadType"/>).</param>
        IWorkbook OpenWorkbook(string path, bool readOnly, WorkbookLoadType loadType);

        /// <summary>Opens a workbook and returns it as a <see cref="IWorkbook"/>.</summary>
        /// <param name="path">Path to the file to open.</param>
        IWorkbook OpenWorkbook(string path);

        /// <summary>Runs the specified VBA commands.</summary>
        /// <param name="commands">Commands to run as a string.</param>
        object RunVbaMacros(string commands);

        /// <summary>Splits the window at the specified column number.</summary>
        /// <param name="columnNumber">Column number.</param>
        void SplitColumn(int columnNumber);

        /// <summary>Splits the window at the specified row number.</summary>
        /// <param name="rowNumber">Row number to split.</param>
        void SplitRow(int rowNumber);

        /// <summary>Turns off recalculation to help speed up writing data to the excel sheet.</summary>
        void TurnUpdatingOff();

        /// <summary>Turns on recalculation after speeding up writing data to the excel sheet.</summary>
        void TurnUpdatingOn();

        /// <summary>Checks if cut/copy (= clipboard) mode is currently on for the current application.</summary>
        /// <returns>True if cut/copy mode is on.</returns>
        bool IsCutCopyModeOn();

        /// <summary>Turns off cut/copy mode (= clipboard) for the current application.</summary>
        void TurnCutCopyModeOff();

        /// <summary>Zooms in and out of the current application.</summary>
        /// <param name="percentage">Percentage to zoom in or out of.</param>
        void Zoom(int percentage);

        /// <summary>
        /// Retrieves all precedents and dependents for each cell occupied within a specified worksheets.
        /// The implementation should only return cells within the same worksheet as the originating cell.
        /// For example a precedent from another worksheet should NOT be returned.
        /// </summary>
        /// <param name="worksheetNames">The names of the worksheets that you want to search precedents and dependents for.</param>
        /// <returns>Precedents and dependents for the request worksheets as a list for each cell.</returns>
        (IDictionary<string, IList<IRange>> precedents, IDictionary<string, IList<IRange>> dependents) GetPrecedentsAndDependentsForEachCellWithinTheSameWorksheet(List<string> worksheetNames);
    }

    /// <inheritdoc />
    public interface IApplication<TApplication> : IApplication
    {
        /// <summary>
        /// Typed access to this application as TApplication. Code written only against IApplication
        /// cannot reach this member. That includes the result of NewApplication, which is declared
        /// as the non-generic IApplication, so a caller that needs Self must cast. The generic form
        /// still inherits IDisposable, so disposal rules are the same whichever form is held.
        /// </summary>
        TApplication Self { get; }
    }
}
