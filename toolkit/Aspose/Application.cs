using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Aspose.Cells;
using XlInterface;
using XlInterface.Exceptions;
using IWorksheet = XlInterface.IWorksheet;

namespace Aspose
{
    /// <summary>
    /// Represents aplication related to excel. 
    /// Aspose Excel (aspose.cells aplication) is represented as TApplication type.
    /// </summary>
    public class Application : IApplication<Aspose.Cells.Workbook>
    {
        /// <summary>
        /// The license is applied before the wrapped workbook is stored. This constructor takes an
        /// existing workbook instead of creating one.
        /// </summary>
        public Application(Aspose.Cells.Workbook workbook)
        {
            new License().SetLicense();
            Self = workbook;
        }

        /// <summary>
        /// Constructor for new instanse of workbook.
        /// </summary>
        public Application()
        {
            // The license is applied before any Aspose workbook is created, because the default
            // constructor builds a new empty workbook right after.
            new License().SetLicense();
            Self = new Aspose.Cells.Workbook();
        }

        /// <summary>
        /// A property that sets a new instance of aspose.cells.workbook workbook.
        /// </summary>
        public Aspose.Cells.Workbook Self { get; }

        /// <summary>
        /// A property (getter) that gets the active window of this application.
        /// </summary>
        /// <returns> Not supported (because Aspose is a headless API). </returns>
        public IWindow ActiveWindow => throw new NotSupportedException();

        /// <summary>
        /// A property (getter/setter) that gets/sets DisplayAlerts setting.
        /// </summary>
        /// <returns> Not implemented, because this property is not relevant for Aspose API. </returns>
        public bool DisplayAlerts
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets EnableEvents property;
        /// </summary>
        /// <returns> No return (because Events are not supported in Aspose API). </returns>
        public bool EnableEvents
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets the property which defines whether the application is responding for user input.
        /// </summary>
        /// <returns>False if user input cannot change document. <see langword="true" /> if user input can change document.</returns>
        public bool Interactive
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets the property which determines whether circular references are solved iteratively or yield an error.
        /// </summary>
        /// <returns> True if circular references are solved iteratively, false if circular references yield an error.</returns>
        public bool Iteration
        {
            // This maps straight onto the workbook's iterative-calculation formula setting. No
            // other state is kept in this class.
            get => Self.Settings.FormulaSettings.EnableIterativeCalculation;
            set => Self.Settings.FormulaSettings.EnableIterativeCalculation =value;
        }

        /// <summary>
        /// A property (getter/setter) that gets/sets the indicator that defines whether the changes in opened Excel document should be updated immediatelly or not.
        /// </summary>
        /// <returns>Not supported because this property is unrelevant.</returns>
        public bool ScreenUpdating
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// A property (getter) that gets the active workbook of this application.
        /// </summary>
        public IWorkbook Workbook => new Workbook(Self);

        public IEnumerable<IWindow> Windows => throw new NotSupportedException();

        /// <summary>
        /// A property (getter/setter) that gets/sets  setting which defines visibility of own app.
        /// </summary>
        public bool Visible
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// A property (getter) that gets wheather an application is ready for block query or not.
        /// </summary>
        /// <returns> True, if block query can be ran. False, if block query cannot be ran. </returns>
        public bool Ready { get => throw new NotImplementedException(); }

        /// <summary>
        /// Initialize and add a new Excel Workbook to the instance of Excel.
        /// </summary>
        /// <returns> New Excel Workbook. </returns>
        public IWorkbook AddNewWorkbook()
        {
            // The returned workbook is separate from Self. This application keeps wrapping the
            // same workbook afterwards.
            return new Workbook();
        }

        /// <summary>
        /// Forces all dependent formulas to be calculated.
        /// </summary>
        public void Calculate()
        {
            // IgnoreError makes calculation go on past formula errors instead of stopping at the
            // first one.
            var options = new CalculationOptions { IgnoreError = true };
            Self.CalculateFormula(options);
        }

        /// <summary>
        /// Forces a complete calculation of all cells in all open workbooks.
        /// </summary>
        public void CalculateFull()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Forces a complete recompile of all formulas and a complete recalculation of all cells in all open workbooks.
        /// </summary>
        public void CalculateFullRebuild()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Checks the spelling of a relevant word.
        /// </summary>
        /// <param name="word"> The word to be checked for spelling errors. </param>
        /// <returns> Spelling errors. </returns>
        public bool CheckSpelling(string word)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Exists this instance of instance of Excel. 
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this.Workbook).Dispose();
        }

        /// <summary>
        /// Turns on or off freeze panes option on excel
        /// </summary>
        /// <param name="freeze"> The past value of the frozen cell. </param>
        public void FreezePanes(bool freeze)
        {
             throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the currently selected range.
        /// </summary>
        /// <returns></returns>
        public IRange GetSelectedRange()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// When scroll is true and panes are frozen, they are unfrozen around the first activation.
        /// They are then refrozen at the same row and column, and the range is activated again with
        /// the panes in place. When scroll is false, frozen panes are left as they are.
        /// </summary>
        public void GoTo(IRange range, bool scroll = true)
        {
            IRange freezedCell = range.Worksheet.GetFreezedPanes();
            if (scroll && freezedCell != null)
            {
                range.Worksheet.UnfreezePanes();
                range.Activate();
                range.Worksheet.FreezePanes(freezedCell.Row, freezedCell.Column);
                range.Activate();
            }
            else
            {
                range.Activate();
            }
        }

        /// <summary>
        /// Initializes new aspose.cells.workbook.
        /// </summary>
        /// <returns> New instance of Application (aspose type). </returns>
        public IApplication NewApplication()
        {
            // This returns a fresh licensed application around a new empty workbook. It shares
            // nothing with this instance.
            return new Application();
        }

        /// <summary>
        /// Method for opening the document in read-only and in read-write mode.
        /// Possibility to set an option for contents of already loaded datasets.
        /// </summary>
        /// <param name="path"> The path of the document. </param>
        /// <returns> Opened excel workbook (Aspose type). </returns>
        /// <exception cref="CantOpenWorkbookException"> Thrown if a document cannot be open. </exception>
        public IWorkbook OpenWorkbook(string path)
        {
            try
            {
                return new Workbook(path);
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as CantOpenWorkbookException with the path in the
                // message and the original exception as the inner exception.
                throw new CantOpenWorkbookException("Cannot open workbook at path " + path, ex);
            }
        }

        /// <summary>
        /// Method for opening the document in read-only and in read-write mode. Possibility to set load type and an option for contents of already loaded datasets.
        /// </summary>
        /// <param name="path"> The path of the document</param>
        /// <param name="readOnly"> A boolean value that indicates whether the workbook opens in read-only mode or when you restore the values of your workbook to its saved state, when you undo all your changes in a workbook.</param>
        /// <param name="loadType"> The load type which defines if existing workbook is being loaded or a new workbook is being created.</param>
        /// <returns> Opened workbook with assigned properties. </returns>
        /// <exception cref="CantOpenWorkbookException"> Thrown if workbook cannot be opened. </exception>
        public IWorkbook OpenWorkbook(string path, bool readOnly, WorkbookLoadType loadType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Run a specific command by using a VBA in Excel.
        /// </summary>
        /// <param name="commands"> Commands by using VBA, written in VBA language. </param>
        public object RunVbaMacros(string commands)
        {
            throw new NotImplementedException();
        }

        public void SplitColumn(int columnNumber)
        {
            throw new NotImplementedException();
        }

        public void SplitRow(int rowNumber)
        {
            throw new NotImplementedException();
        }

        public override string ToString()
        {
            // A new Workbook wrapper is built on every call.
            return this.Workbook.FullName;
        }

        public virtual bool IsCutCopyModeOn()
        {
            throw new NotImplementedException();
        }

        public void TurnCutCopyModeOff()
        {
            throw new NotImplementedException();
        }

        public void TurnUpdatingOff()
        {
            // In manual mode, edits no longer trigger recalculation until TurnUpdatingOn is
            // called.
            Self.Settings.FormulaSettings.CalculationMode = CalcModeType.Manual; 
        }

        public void TurnUpdatingOn()
        {
            // Calculate runs right after switching back to automatic, so values edited while in
            // manual mode are brought up to date at once.
            Self.Settings.FormulaSettings.CalculationMode = CalcModeType.Automatic;
            Calculate();
        }

        public void Zoom(int percentage)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Subscribing throws, but unsubscribing is a no-op. This keeps removal from failing in
        /// cleanup code.
        /// </summary>
        public event EventHandler AfterCalculate
        {
            add => throw new NotSupportedException();
            remove { }
        }

        /// <summary>
        /// Builds two maps keyed by the address of a cell. The first maps each formula cell to the
        /// cells it refers to. The second maps each referred cell to the formula cells that depend
        /// on it. Only references to the formula's own sheet are kept, external links are dropped,
        /// and each area is clipped to the sheet's used data range.
        /// </summary>
        public (IDictionary<string, IList<IRange>> precedents, IDictionary<string, IList<IRange>> dependents)
            GetPrecedentsAndDependentsForEachCellWithinTheSameWorksheet(List<string> worksheetNames)
        {
            // A concurrent dictionary is used because it is filled from the parallel loop below.
            var lastDataCellDictionary = new ConcurrentDictionary<string, IRange>();

            // This query is lazy and is enumerated twice, once in parallel and once in the loop
            // below. Names not present in the workbook are skipped without error.
            var sheets = from sheet in this.Self.Worksheets where worksheetNames.Contains(sheet.Name) select sheet;
            // Uses half the processors, at least 1 and at most 8. For example, 16 processors give
            // 8, 6 give 3, and 1 gives max(1, 0) = 1.
            var parallelism = Math.Min(8, Math.Max(1, Environment.ProcessorCount / 2));
            Parallel.ForEach(sheets,
                new ParallelOptions { MaxDegreeOfParallelism = parallelism },
                sheet =>
                {
                    // A sheet the wrapper cannot find gets no last-data-cell entry.
                    IWorksheet worksheet = Workbook.GetWorksheet(sheet.Name);
                    if (worksheet == null)
                    {
                        return;
                    }

                    // GetLastDataCell is evaluated before GetOrAdd runs, even when the key already
                    // exists.
                    lastDataCellDictionary.GetOrAdd(sheet.Name, worksheet.GetLastDataCell());
                });

            var preDictionary = new Dictionary<string, IList<IRange>>();
            var depDictionary = new Dictionary<string, Dictionary<string, IRange>>();
            
            foreach (var sheet in sheets)
            {
                foreach (Aspose.Cells.Cell cell in sheet.Cells)
                {
                    if (!cell.IsFormula)
                    {
                        continue;
                    }

                    // GetPrecedents gives zero-based rows and columns, while GetRange takes
                    // one-based ones. For example, StartRow 0 and StartColumn 0 become GetRange(1,
                    // 1, ...). Areas lying wholly outside the used data range intersect to null
                    // and are dropped.
                    var preList = cell
                        .GetPrecedents()
                        .Where(referredArea => !referredArea.IsExternalLink &&
                                               referredArea.SheetName == cell.Worksheet.Name)
                        .Select(referredArea => Workbook.GetWorksheet(referredArea.SheetName)
                            .GetRange(referredArea.StartRow + 1, referredArea.StartColumn + 1, referredArea.EndRow + 1, referredArea.EndColumn + 1)
                            .IntersectionWithUsedDataRange(lastDataCellDictionary[referredArea.SheetName]))
                        .Where(range => range != null)
                        .SelectMany(range => range.GetCells())
                        .ToList();

                    // The same address arguments are used here and for precedents, so keys in both
                    // dictionaries match.
                    var thisSelf = new Cell(cell).GetAddress(true, true, false, true);

                    preDictionary.Add(thisSelf, preList);
                    foreach (var pre in preList)
                    {
                        var preSelf = pre.GetAddress(true, true, false, true);
                        // The inner dictionary is keyed by the dependent's address. A formula that
                        // reaches the same precedent through overlapping areas is therefore
                        // recorded only once.
                        if (depDictionary.ContainsKey(preSelf))
                        {
                            if (!depDictionary[preSelf].ContainsKey(thisSelf))
                            {
                                depDictionary[preSelf].Add(thisSelf, new Cell(cell));
                            }
                        }
                        else
                        {
                            depDictionary.Add(preSelf, new Dictionary<string, IRange> { { thisSelf, new Cell(cell) } });
                        }
                    }
                }
            }

            // Dependent lists hold no duplicate addresses. Precedent lists may, when a formula's
            // areas overlap.
            return (preDictionary, depDictionary.ToDictionary(x => x.Key, y => (IList<IRange>)y.Value.Values.ToList()));
        }
    }
}
