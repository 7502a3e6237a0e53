// Stands in for the calculation settings and options of Aspose.Cells (WorkbookSettings, FormulaSettings,
// CalculationOptions, AbstractCalculationMonitor, CalculationCell); the calculation itself is ClosedXML's.
namespace Aspose.Cells
{
    using System.Collections;
    using ClosedXML.Excel;

    public class WorkbookSettings
    {
        private readonly Workbook workbook;

        internal WorkbookSettings(Workbook workbook)
        {
            this.workbook = workbook;
            FormulaSettings = new FormulaSettings(workbook.X);
        }

        public FormulaSettings FormulaSettings { get; }

        public bool IsHScrollBarVisible { get; set; } = true;

        public bool IsVScrollBarVisible { get; set; } = true;

        public bool ShowTabs { get; set; } = true;

        public string Author
        {
            get => workbook.X.Author;
            set => workbook.X.Author = value;
        }
    }

    public class FormulaSettings
    {
        private readonly XLWorkbook workbook;

        internal FormulaSettings(XLWorkbook workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>
        /// Kept only on this object and never written to the ClosedXML workbook, unlike
        /// Aspose.Cells, which saves it with the file.
        /// </summary>
        public bool EnableIterativeCalculation { get; set; }

        public CalcModeType CalculationMode
        {
            get => workbook.CalculateMode == XLCalculateMode.Manual ? CalcModeType.Manual : CalcModeType.Automatic;
            // AutomaticExceptTable is written as automatic and never read back, unlike
            // Aspose.Cells, which keeps that mode.
            set => workbook.CalculateMode = value == CalcModeType.Manual ? XLCalculateMode.Manual : XLCalculateMode.Auto;
        }

        public bool CalculateOnOpen
        {
            get => workbook.FullCalculationOnLoad;
            set => workbook.FullCalculationOnLoad = value;
        }
    }

    public enum CalcModeType
    {
        Automatic = 0,
        AutomaticExceptTable = 1,
        Manual = 2,
    }

    public class CalculationOptions
    {
        public bool IgnoreError { get; set; }

        public AbstractCalculationMonitor CalculationMonitor { get; set; }
    }

    public abstract class AbstractCalculationMonitor
    {
        public virtual bool OnCircular(IEnumerator circularCellsData)
        {
            return true;
        }
    }

    public class CalculationCell
    {
        internal CalculationCell(Cell cell)
        {
            Cell = cell;
        }

        public Cell Cell { get; }
    }
}
