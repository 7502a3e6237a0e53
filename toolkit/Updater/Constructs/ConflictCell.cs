using GardaNia;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using QuavaNix.NamesManagement;
using ToolkitUtilities.Extensions;
using XlInterface;
using static WorkbookDiffer.Constructs.ModelModificationPP;
using ToolkitUtilities.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using WorkbookDiffer.Constructs;
using ToolkitUtilities;

namespace Updater.Constructs
{
    /// <summary>
    /// A single cell where the custom and new workbooks disagree, carrying each side's cell type
    /// and pretty print for display.
    /// </summary>
    public class ConflictCell : IMergeItem, IConflictCell
    {
        /// <summary>
        /// The indexed result cell to be used for added constructs colorizing
        /// </summary>
        public ResultIndexedCell TargetIndexedCell { get; }

        /// <summary>
        /// A container class containing both an indexed cell and its associated workbook
        /// </summary>
        public CustomIndexedCell CustomIndexedCell { get; }

        /// <summary>
        /// A container class containing both an indexed cell and its associated workbook
        /// </summary>
        public NewIndexedCell NewIndexedCell { get; }

        /// <summary>
        /// A container class containing both an indexed cell and its associated workbook
        /// </summary>
        public OriginalIndexedCell OriginalIndexedCell { get; }

        /// <summary>
        /// An indexed cell to update the original model with
        /// </summary>
        public IndexedCell CustomCell { get; }

        /// <summary>
        /// The cell that this cell is in conflict with
        /// </summary>
        public IndexedCell NewCell { get; }

        /// <summary>
        /// The type of the cell, parsed by <see cref="CellTypes" />
        /// </summary>
        public string CustomCellType { get; }

        /// <summary>
        /// The type of the conflicted cell, parsed by <see cref="CellTypes" />
        /// </summary>
        public string NewCellType { get; }

        /// <summary>
        /// The column that the new cell exists in
        /// </summary>
        public Column Column => TargetIndexedCell.Column;

        /// <summary>
        /// The row name of the row that the conflicting cell appears on in the FSG/Diff workbook, or in the custom/downloaded workbook
        /// </summary>
        public string RowName => NewIndexedCell.RowName;

        /// <summary>
        /// Whether this cell exists historically with respect to the new MRQ.
        /// </summary>
        public bool IsHistoric { get; }

        /// <summary>
        /// Compares the rendered strings, not the cells, so differing formulas that render alike
        /// count as the same.
        /// </summary>
        public bool PrettyPrintIsSame => CustomCellPrettyPrint == NewCellPrettyPrint;

        public string CustomCellPrettyPrint { get; }

        public string NewCellPrettyPrint { get; }

        /// <summary>
        /// customIndexedCell, newIndexedCell and targetIndexedCell are dereferenced and must not be
        /// null. originalIndexedCell is only stored. RowName later reads NewIndexedCell.
        /// </summary>
        public ConflictCell(
            Period newMrq, 
            CustomIndexedCell customIndexedCell,
            NewIndexedCell newIndexedCell,
            OriginalIndexedCell originalIndexedCell,
            ResultIndexedCell targetIndexedCell)
        {
            CustomIndexedCell = customIndexedCell;
            NewIndexedCell = newIndexedCell;
            OriginalIndexedCell = originalIndexedCell;
            TargetIndexedCell = targetIndexedCell;

            CustomCell = customIndexedCell.IndexedCell;
            NewCell = newIndexedCell.IndexedCell;

            // Column reads TargetIndexedCell, so the target must be assigned first. The bound is
            // inclusive, so the new MRQ itself counts as historic.
            IsHistoric = Column.ToolkitColumnCompareTo(newMrq) <= 0;
            CustomCellType = GetCellType(CustomIndexedCell);
            NewCellType = GetCellType(NewIndexedCell);

            CustomCellPrettyPrint = CellFormulaPrettyPrinter.BuildCellPrettyPrint(customIndexedCell.Cell, customIndexedCell.UpdaterWorkbook);
            NewCellPrettyPrint = CellFormulaPrettyPrinter.BuildCellPrettyPrint(newIndexedCell.Cell, newIndexedCell.UpdaterWorkbook);
        }

        /// <summary>
        /// Same as the first constructor, except that the new side's pretty print is built from the
        /// mod-casted formula. It is rendered against the target cell's worksheet and workbook.
        /// </summary>
        public ConflictCell(
            Period newMrq,
            string castedModFormula,
            CustomIndexedCell customIndexedCell,
            NewIndexedCell newIndexedCell,
            OriginalIndexedCell originalIndexedCell,
            ResultIndexedCell targetIndexedCell)
        {
            CustomIndexedCell = customIndexedCell;
            NewIndexedCell = newIndexedCell;
            OriginalIndexedCell = originalIndexedCell;
            TargetIndexedCell = targetIndexedCell;

            CustomCell = customIndexedCell.IndexedCell;
            NewCell = newIndexedCell.IndexedCell;

            IsHistoric = Column.ToolkitColumnCompareTo(newMrq) <= 0;
            CustomCellType = GetCellType(CustomIndexedCell);
            NewCellType = GetCellType(NewIndexedCell);

            CustomCellPrettyPrint = CellFormulaPrettyPrinter.BuildCellPrettyPrint(customIndexedCell.Cell, customIndexedCell.UpdaterWorkbook);
            NewCellPrettyPrint = CellFormulaPrettyPrinter.BuildFormulaStringWithRowNames(castedModFormula, targetIndexedCell.Cell.Worksheet, targetIndexedCell.UpdaterWorkbook);
        }

        public override string ToString()
        {
            // Produces "RowName|Column", for example "Revenue|Q1".
            return $"{RowName}|{Column}";
        }

        private string GetCellType(UpdaterIndexedCell cell)
        {
            // A formula takes precedence over a value. A null value without a formula is Empty,
            // and any other value is Constant.
            if (cell.Cell.HasFormula) return CellTypes.Formula.ToString();
            else if (cell.Cell.Value is null) return CellTypes.Empty.ToString();
            else return CellTypes.Constant.ToString();
        }
    }
}
