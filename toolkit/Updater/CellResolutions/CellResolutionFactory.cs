/*
 * Turns a matched set of result, source, original, custom and new cells into a concrete
 * CellResolution. It builds a FormulaResolution when the source cell holds a formula and no value
 * override is given, and a ValueResolution otherwise. Along the way it classifies the target
 * column against the original workbook's MRQ and the new MRQ period given at construction, and
 * decides whether the source is the custom workbook. The created resolution only stores these
 * decisions; the workbook changes later, when its SetResolution is called.
 */
using QuavaNix.ColumnManagement.Construct;

using System;

using ToolkitUtilities;

using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;


using WorkbookDiffer.Constructs.CellModifications;


using Column = QuavaNix.ColumnManagement.Construct.Column;
using ValueColumn = Updater.CellResolutions.CellResolution.ColumnType;

namespace Updater.CellResolutions
{
    public class CellResolutionFactory
    {
        private readonly Period newMrqPeriod;
        private readonly UpdaterWorkbookContainer workbookContainer;
        /// <summary>
        /// When true, GetTargetCellValue may carry a hard-coded value from a cell diff into an
        /// annual column whose target cell holds a formula.
        /// </summary>
        private readonly bool preserveDrivers;

        public CellResolutionFactory(Period newMrqPeriod, UpdaterWorkbookContainer workbookContainer, bool preserveDrivers)
        {
            this.newMrqPeriod = newMrqPeriod;
            this.workbookContainer = workbookContainer;
            this.preserveDrivers = preserveDrivers;
        }

        public CellResolution Create(ResultIndexedCell targetIndexedCell,
                                        UpdaterIndexedCell sourceIndexedCell,
                                        OriginalIndexedCell originalIndexedCell = null,
                                        CustomIndexedCell customIndexedCell = null,
                                        NewIndexedCell newIndexedCell = null,
                                        UpdaterIndexedCell formattingSourceIndexedCell = null,
                                        CellDiff cellDiff = null,
                                        CellComment targetCellComment = null,
                                        bool isConflict = false,
                                        bool clearTargetContents = false,
                                        object targetCellValueOverride = null,
                                        CellComment customDecisionComment = null,
                                        bool is_hardcodeExtrapolation = false,
                                        CustomIndexedCell customTargetIndexedCell = null,
                                        bool takenOverrideComment = false,
                                        UpdaterIndexedCell tempCell = null,
                                        bool clearCellContents = false,
                                        double? overrideValue = null)
        {
            // Callers name some arguments differently: customDecisionComment is the target cell comment,
            // customTargetIndexedCell the custom cell, tempCell the formatting source, clearCellContents clears
            // the target and overrideValue overrides its value. is_hardcodeExtrapolation and takenOverrideComment
            // only tell why the resolution was made.
            targetCellComment = targetCellComment ?? customDecisionComment;
            customIndexedCell = customIndexedCell ?? customTargetIndexedCell;
            formattingSourceIndexedCell = formattingSourceIndexedCell ?? tempCell;
            clearTargetContents = clearTargetContents || clearCellContents;
            // overrideValue is a double? boxed into object here; a null double? stays null, so the
            // formula branch below can still be reached.
            targetCellValueOverride = targetCellValueOverride ?? overrideValue;

            var isTakingCustom = CheckIfCustom(sourceIndexedCell);
            var columnType = IdentifyColumnType(targetIndexedCell.Column, originalIndexedCell, customIndexedCell, newIndexedCell);

            // A value override always forces a ValueResolution, even for a formula source, so the
            // override is written as a plain value in place of the formula.
            if (sourceIndexedCell.Cell.HasFormula && targetCellValueOverride == null)
            {
                var formattingSource = formattingSourceIndexedCell == null ? sourceIndexedCell : formattingSourceIndexedCell;
                var targetCellValue = GetTargetCellValue(targetIndexedCell, cellDiff, targetIndexedCell.CellIndex);
                return new FormulaResolution(sourceIndexedCell, targetIndexedCell, isConflict, isTakingCustom,
                                                        originalIndexedCell, customIndexedCell, newIndexedCell, columnType, formattingSource, targetCellValue, targetCellComment, clearTargetContents);
            }
            else
            {
                var formattingSource = formattingSourceIndexedCell == null ? sourceIndexedCell : formattingSourceIndexedCell;
                var value = sourceIndexedCell.Cell.Value;
                return new ValueResolution(sourceIndexedCell, targetIndexedCell, formattingSource, originalIndexedCell, customIndexedCell, newIndexedCell, columnType, value, isConflict, isTakingCustom, targetCellComment, clearTargetContents, targetCellValueOverride);
            }
        }

        public virtual bool CheckIfCustom(UpdaterIndexedCell sourceCell)
        {
            // Uses SameTypeAs against the container's custom workbook; the result becomes
            // TakingCustom, which FormulaResolution uses to pick its SourceWorkbook.
            return sourceCell.UpdaterWorkbook.SameTypeAs(workbookContainer.CustomWorkbook);
        }

        /// <summary>
        /// Returns one of the ColumnType strings, or an AddedColumn's own identifier. Take a period
        /// column with the original MRQ at period A and a later new MRQ at period B: a column at or
        /// before A is Normal, one after A up to B is Update, and one after B is classed by which
        /// of the custom, new and original sheets list that period.
        /// </summary>
        private string IdentifyColumnType(Column column, OriginalIndexedCell originalIndexedCell, CustomIndexedCell customIndexedCell, NewIndexedCell newIndexedCell)
        {
            if (column is Period)
            {
                var period = column as Period;

                // Period for value to be updated to.
                if (period <= workbookContainer.OriginalWorkbook.MrqPeriod)
                {
                    return ValueColumn.Normal;
                }

                if (period <= newMrqPeriod)
                {
                    return ValueColumn.Update;
                }

                // Special combination cases when the column does not exist in the result workbook
                bool customHasColumn = customIndexedCell != null && customIndexedCell.StandardWorksheet.ColumnManager.PeriodHeaders.ContainsKey(period);
                bool newHasColumn = newIndexedCell != null && newIndexedCell.StandardWorksheet.ColumnManager.PeriodHeaders.ContainsKey(period);
                bool originalHasColumn = originalIndexedCell != null && originalIndexedCell.StandardWorksheet.ColumnManager.PeriodHeaders.ContainsKey(period);


                // Example: a period present in the custom and new sheets but not the original
                // gives CustomNewAdded, and one present only in custom gives CustomAdded. Every
                // other combination falls through to NewAdded, including a period in none of them
                // or one the original already has.
                if (customHasColumn && newHasColumn && !originalHasColumn)
                {
                    return ValueColumn.CustomNewAdded;
                }

                if (customHasColumn && !newHasColumn && !originalHasColumn)
                {
                    return ValueColumn.CustomAdded;
                }

                return ValueColumn.NewAdded;
            }

            if (column is AddedColumn)
            {
                return column.Identifier;
            }

            // A column that is neither a Period nor an AddedColumn is handled as a Title. Only the
            // exact identifier ColumnA maps to CommonColumnA, and every other title maps to
            // CommonColumnB.
            var columnIdentifier = (column as Title).Identifier;

            if (columnIdentifier.Equals("ColumnA"))
            {
                return ValueColumn.CommonColumnA;
            }
            else
            {
                return ValueColumn.CommonColumnB;
            }
        }

        /// <summary>
        /// Returns a number only when all of these hold: a diff is given, the diff's modified cell
        /// has no formula, the target cell has a formula, the column is an annual period, and
        /// preserveDrivers is on. The modified value's text is then parsed, so 12.5 gives 12.5,
        /// while text or null gives null.
        /// </summary>
        private double? GetTargetCellValue(ResultIndexedCell targetCell, CellDiff cellDiff, WorkbookDiffer.Constructs.CellIndex cellIndex)
        {
            if (cellDiff != null &&
                !cellDiff.ModifiedCell.Cell.HasFormula &&
                targetCell.Cell.HasFormula && cellIndex.Column is Period && (cellIndex.Column as Period).IsAnnual && preserveDrivers)
            {
                try
                {
                    if (double.TryParse(cellDiff?.ModifiedCell.Cell.Value?.ToString(), out double value))
                    {
                        return value;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (InvalidCastException)
                {
                    return null;
                }
            }
            return null;
        }
    }
}
