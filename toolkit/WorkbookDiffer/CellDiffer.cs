using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Construct;
using WorkbookDiffer.Constructs;
using WorkbookDiffer.Constructs.CellModifications;
using WorkbookDiffer.Constructs.WorkbookDifferCells;

namespace WorkbookDiffer
{
    /// <summary>
    /// Diffs changes to cells
    /// </summary>
    public class CellDiffer
    {
        /// <summary>
        /// Overwritten by each public DiffCells call and read by the private overload, so calls
        /// must not interleave.
        /// </summary>
        private RowDiffProperties RowDiffProperties { get; set; }
        private StandardWorksheet ModifiedWorksheet { get; }
        private StandardWorksheet OriginalWorksheet { get; }

        public CellDiffer(StandardWorksheet modifiedWorksheet, StandardWorksheet originalWorksheet)
        {
            ModifiedWorksheet = modifiedWorksheet;
            OriginalWorksheet = originalWorksheet;
        }

        /// <summary>
        /// Diffs the modified and original cells of the row in the given column and returns the resulting cell
        /// modification object.
        /// </summary>
        /// <param name="column">The column to diff</param>
        /// <param name="rowDiffProperties">Diff-related properties from the row</param>
        /// <returns>Returns a CellDiff object, or null if the column is missing from either row.</returns>
        public Constructs.CellModifications.CellDiff DiffCells(Column column, RowDiffProperties rowDiffProperties)
        {  
            RowDiffProperties = rowDiffProperties;
            return DiffCells(column);
        }

        /// <summary>
        /// Creates the implementation of CellDiff appropriate for the two cells, call its Diff method, and return the object
        /// </summary>
        /// <param name="modifiedCell">The modified cell in the workbook</param>
        /// <param name="originCell">The origin cell in the workbook</param>
        /// <returns>Returns a CellDiff object which is the implementation of CellDiff Diff</returns>
        public Constructs.CellModifications.CellDiff BuildCellDiff(Column rowName,
                                         DifferCell modifiedCell,
                                         DifferCell originCell)
        {
            // Exact type checks mean that a formula cell paired with a constant or blank cell, or
            // any FormulaCell subclass, gets a ConstantDiff.
            if ((modifiedCell.GetType() == typeof(FormulaCell)) &&
                originCell.GetType() == typeof(FormulaCell))
            {
                return new FormulaDiff(rowName, modifiedCell as FormulaCell, originCell as FormulaCell);
            }

            return new ConstantDiff(rowName, modifiedCell, originCell);
        }

        /// <summary>
        /// Takes an IndexedCell and determines whether it is one of our WorkbookDifferCell types
        /// </summary>
        /// <param name="indexedCell">The indexedCell in the workbook</param>
        /// <returns>Returns a DifferCell object of type ConstantCell, BlankCell, or FormulaCell</returns>
        public DifferCell WorkbookDifferCellFactory(IndexedCell indexedCell, StandardWorksheet worksheet)
        {
            // WorkbookDifferCell Factory
            if (indexedCell.Cell.HasFormula && indexedCell.Column.Identifier != "ColumnA")
            {
                // A formula in the column identified as ColumnA skips this branch and is classed
                // by its value.
                return new FormulaCell(indexedCell, worksheet);
            }
            else if (indexedCell.Cell.Value == null)
            {
                return new BlankCell(indexedCell);
            }
            else
            {
                return new ConstantCell(indexedCell);
            }
        }

        /// <summary>
        /// Processes fence posts and creates a cell modification object if the cell_origin and cell_modified are not equal
        /// </summary>
        /// <param name="column">The column to diff</param>
        /// <returns>Returns a CellDiff object</returns>
        private Constructs.CellModifications.CellDiff DiffCells(Column column)
        {
            // Null is also returned for a null column.
            if (column != null)
            {
                if (RowDiffProperties.OriginCellsInRow.ContainsKey(column))
                {
                    if (RowDiffProperties.ModifiedCellsInRow.ContainsKey(column))
                    {
                        // Both cells share the company-specific row name but are built against
                        // their own worksheets.
                        var modifiedCell = WorkbookDifferCellFactory(new IndexedCell
                        (
                            RowDiffProperties.ModifiedCellsInRow[column],
                            RowDiffProperties.CompanySpecificRowName,
                            column
                        ), ModifiedWorksheet);

                        var originCell = WorkbookDifferCellFactory(new IndexedCell
                        (
                            RowDiffProperties.OriginCellsInRow[column],
                            RowDiffProperties.CompanySpecificRowName,
                            column
                        ), OriginalWorksheet);

                        return BuildCellDiff(column, modifiedCell, originCell);
                    }
                }
            }
            return null;
        }
    }
}
