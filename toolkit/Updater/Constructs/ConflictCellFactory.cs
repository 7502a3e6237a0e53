using QuavaNix.ColumnManagement.Construct;
using System;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;

namespace Updater.Constructs
{
    using Utilities = WorkbookDiffer.Constructs;
	/// <summary>
	/// Creates ConflictCell objects. Existing in order to centralize the logic of
	/// FormulaConflictCell vs. ConflictCell determination.
	/// </summary>
	public class ConflictCellFactory
    {
        private readonly UpdaterWorkbookContainer workbookContainer;
        private readonly Period newMrqPeriod;

        /// <summary>
        /// Creates a new ConflictCellFactory configured to make ConflictCells that
        /// use a specific <paramref name="mrqPeriod"/> and come from a specific
        /// <paramref name="workbookContainer"/>.
        /// </summary>
        /// <param name="mrqPeriod">The mrqPeriod to assign to ConflictCells...
        /// </param>
        /// <param name="workbookContainer">...originating with the UpdaterWorkbooks
        /// stored in this WorkbookContainer</param>
        public ConflictCellFactory(Period mrqPeriod, UpdaterWorkbookContainer workbookContainer)
        {
            // Every conflict cell this factory creates receives this same MRQ period and
            // container.
            newMrqPeriod = mrqPeriod;
            this.workbookContainer = workbookContainer;
        }


        /// <summary>
        /// Creates a ConflictCell from a pair of differing cells found via the WorkbookDiffer.
		/// The FormulaConflictCell type will be used if both cells are formula cells.
		/// The ConflictCell type will be used otherwise.
        /// </summary>
        /// <returns>The created conflict cell</returns>
        /// <param name="customCell">The custom cell as handed back by the WorkbookDiffer</param>
        /// <param name="newCell">The new cell as handed back by the WorkbookDiffer</param>
        /// <param name="originalIndexedCell">The corresponding original cell</param>
        /// <param name="targetIndexedCell">The cell corresponding to the target result for the merge</param>
        public ConflictCell Create(Utilities.WorkbookDifferCells.DifferCell customCell,
                                   Utilities.WorkbookDifferCells.DifferCell newCell,
                                   OriginalIndexedCell originalIndexedCell,
                                   ResultIndexedCell targetIndexedCell)
        {
            // Only a pair of formula differ cells becomes a FormulaConflictCell. A mixed pair or a
            // pair of values becomes a plain ConflictCell.
            if (newCell is Utilities.WorkbookDifferCells.FormulaCell
                && customCell is Utilities.WorkbookDifferCells.FormulaCell)
            {
                return new FormulaConflictCell(newMrqPeriod, workbookContainer,
                    customCell as Utilities.WorkbookDifferCells.FormulaCell,
                    newCell as Utilities.WorkbookDifferCells.FormulaCell,
                    originalIndexedCell, targetIndexedCell);
            }

            // customCell is indexed into the custom workbook and newCell into the new workbook, so
            // they must not be swapped.
            return new ConflictCell(newMrqPeriod,
                                    workbookContainer.CustomWorkbook.GetIndexedCell(customCell.IndexedCell),
                                    workbookContainer.NewWorkbook.GetIndexedCell(newCell.IndexedCell),
                                    originalIndexedCell,
                                    targetIndexedCell);
        }


        /// <summary>
        /// Creates a ConflictCell from a valid pair of indexed Cells.
        /// A FormulaConflictCell constructed of the valid indexed cells will result
        /// if both the custom and the new indexed cell have formulas.
        /// A standard ConflictCell will be constructed of the indexed cells otherwise.
        /// </summary>
        /// <returns>The created conflict cell</returns>
        /// <param name="customIndexedCell">The custom indexed cell</param>
        /// <param name="newIndexedCell">The new indexed cell</param>
        /// <param name="originalIndexedCell">The corresponding original cell</param>
        /// <param name="targetIndexedCell">The cell corresponding to the target result for the merge</param>
        public ConflictCell Create(CustomIndexedCell customIndexedCell,
                                   NewIndexedCell newIndexedCell,
                                   OriginalIndexedCell originalIndexedCell,
                                   ResultIndexedCell targetIndexedCell)
        {
            // This overload does no workbook check. Callers must pass cells that already come from
            // the matching workbooks.
            if (newIndexedCell.Cell.HasFormula && customIndexedCell.Cell.HasFormula)
            {
                return new FormulaConflictCell(newMrqPeriod, customIndexedCell, newIndexedCell,
                                               originalIndexedCell, targetIndexedCell);
            }

            return new ConflictCell(newMrqPeriod, customIndexedCell, newIndexedCell,
                                    originalIndexedCell, targetIndexedCell);
        }


        /// <summary>
        /// Creates a ConflictCell from a UpdaterIndexedCell whose formula has been explicitly
        /// casted by a Merge Mod.
        /// </summary>
        /// <returns>The created conflict cell</returns>
        /// <param name="customIndexedCell">The custom indexed cell</param>
        /// <param name="newIndexedCell">The new indexed cell</param>
        /// <param name="originalIndexedCell">The original cell</param>
        /// <param name="targetIndexedCell">The target cell whose formula has been casted</param>
        /// <param name="castedModFormula">The formula casted by the Merge Mod</param>
        public ConflictCell Create(CustomIndexedCell customIndexedCell,
                                   NewIndexedCell newIndexedCell,
                                   OriginalIndexedCell originalIndexedCell,
                                   ResultIndexedCell targetIndexedCell,
                                   string castedModFormula)
        {
            // The check runs first, so a cell from the wrong workbook throws ArgumentException
            // before any conflict cell is built. Null cells pass the check, but the constructors
            // below still dereference the custom, new and target cells.
            CheckCellWorkbooks(customIndexedCell, originalIndexedCell, newIndexedCell, targetIndexedCell);

            // The type choice depends on the source cells' formulas, not on castedModFormula.
            if (newIndexedCell.Cell.HasFormula && customIndexedCell.Cell.HasFormula)
            {
                return new FormulaConflictCell(newMrqPeriod, castedModFormula, customIndexedCell,
                                               newIndexedCell, originalIndexedCell, targetIndexedCell);
            }

            return new ConflictCell(newMrqPeriod, castedModFormula, customIndexedCell,
                                    newIndexedCell, originalIndexedCell, targetIndexedCell);
        }


		/// <summary>
		/// Verifies that the UpdaterIndexedCells for the purpose of making ConflictCells
        /// are from the correct UpdaterWorkbooks.
        /// </summary>
		/// <param name="customCell">The custom cell</param>
		/// <param name="originalCell">The original cell</param>
		/// <param name="newCell">The new cell</param>
		/// <param name="targetCell">The target cell</param>
		private void CheckCellWorkbooks(CustomIndexedCell customCell,
		                                OriginalIndexedCell originalCell,
		                                NewIndexedCell newCell,
		                                ResultIndexedCell targetCell)
		{
			// Each non-null cell must come from a workbook of the same kind as its counterpart in
			// the container. The checks run in order custom, new, original, target, and the first
			// mismatch throws.
			if (customCell != null && !WorkbooksAreSame(customCell.UpdaterWorkbook,
			                                            workbookContainer.CustomWorkbook))
			{
				throw new ArgumentException("The provided custom cell does not come from "
				                            + "the custom workbook");
			}

			if (newCell != null && !WorkbooksAreSame(newCell.UpdaterWorkbook,
			                                         workbookContainer.NewWorkbook))
			{
				throw new ArgumentException("The provided new cell does not come from the "
				                            + "new workbook");
			}

			if (originalCell != null && !WorkbooksAreSame(originalCell.UpdaterWorkbook,
			                                              workbookContainer.OriginalWorkbook))
			{
				throw new ArgumentException("The provided original cell does not come from "
				                            + "the original workbook");
			}

			if (targetCell != null && !WorkbooksAreSame(targetCell.UpdaterWorkbook,
			                                            workbookContainer.ResultWorkbook))
			{
				throw new ArgumentException("The provided target cell does not come from "
				                            + "the target workbook");
			}
		}


				/// <summary>
				/// Checks via SameTypeAs whether the two UpdaterWorkbooks are of the same kind.
				/// </summary>
				/// <returns><c>True</c> if the two UpdaterWorkbooks are of the same kind,
				/// otherwise <c>false</c>.</returns>
				/// <param name="actualWorkbook">The "actual" or cell-containing workbook.</param>
				/// <param name="expectedWorkbook">The input WorkbookContainer workbook to
				/// compare to.</param>
				private bool WorkbooksAreSame(UpdaterWorkbook actualWorkbook, UpdaterWorkbook expectedWorkbook)
				{
            // Workbooks are compared by kind via SameTypeAs rather than by reference.
            return actualWorkbook.SameTypeAs(expectedWorkbook);
        }
    }
}
