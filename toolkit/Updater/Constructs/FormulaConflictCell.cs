using WorkbookDiffer.Constructs.WorkbookDifferCells;
using QuavaNix.ColumnManagement.Construct;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.Constructs.UpdaterIndexedCells;
using QuavaNix.Construct;

namespace Updater.Constructs
{
		/// <summary>
		/// Subclass of ConflictCell to add information relating to the two conflicting formulas.
		/// </summary>
		public class FormulaConflictCell : ConflictCell
		{
				/// <summary>
				/// Gets a value indicating whether the formulas of the two conflicted cells are the same.
				/// </summary>
				/// <value><c>true</c> if the formulas are the same; otherwise, <c>false</c>.</value>
				public virtual bool FormulasAreSame
				{
						get
						{
						    // Compares only the custom formula against the new one; the original
						    // cell plays no part. It is re-evaluated on every read, not cached.
						    return CustomFormulaCell.CheckFormulas(NewFormulaCell).AreSame;
						}
				}

				/// <summary>
				/// Gets the custom FormulaCell corresponding to the custom formula conflicting with the new
				/// cell formula.
				/// </summary>
				/// <value>The custom formula cell.</value>
				public FormulaCell CustomFormulaCell { get; }

				/// <summary>
				/// Gets the new FormulaCell corresponding to the new formula conflicting with the custom
				/// cell formula.
				/// </summary>
				/// <value>The new formula cell.</value>
				public FormulaCell NewFormulaCell { get; }
		    
		    /// <summary>
            /// Constructs a FormulaConflictCell, which has explicit references to the two
		    /// cell's formulas.
		    /// </summary>
		    /// <param name="newMrq">The new Mrq to assign to the underlying newCell.</param>
		    /// <param name="workbookContainer">The container from which the custom UpdaterWorkbook
		    /// and the new UpdaterWorkbook will be drawn from for the IndexedCells.</param>
		    /// <param name="customCell">The custom Differ formula cell to use in the conflict</param>
		    /// <param name="newCell">The new Differ formula cell to use in the conflict.</param>
		    /// <param name="originalCell">The UpdaterCell that was the initial value of this cell.</param>
		    /// <param name="targetCell">The target Native Cell of the UpdaterCell in the returned
		    /// workbook.</param>
            public FormulaConflictCell(Period newMrq, UpdaterWorkbookContainer workbookContainer,
                                       FormulaCell customCell, FormulaCell newCell, OriginalIndexedCell originalCell,
                                       ResultIndexedCell targetCell)
                : base(newMrq, workbookContainer.CustomWorkbook.GetIndexedCell(customCell.IndexedCell),
                       workbookContainer.NewWorkbook.GetIndexedCell(newCell.IndexedCell), originalCell, targetCell)
            {
		        // The base constructor receives the indexed cells found in the container's custom
		        // and new workbooks. The differ's FormulaCell instances are kept as given.
		        CustomFormulaCell = customCell;
                NewFormulaCell = newCell;
            }

		    /// <summary>
		    /// Constructs a FormulaConflictCell, which has explicit references to the two
		    /// cell's formulas.
		    /// </summary>
		    /// <param name="newMrq">The new Mrq to assign to the underlying newCell.</param>
		    /// <param name="customCell">The UpdaterIndexedCell containing a custom formula to use in the conflict</param>
		    /// <param name="newCell">The new UpdaterIndexedCell containing a new formula to use in the conflict.</param>
		    /// <param name="originalCell">The UpdaterCell that was the initial value of this cell.</param>
		    /// <param name="targetCell">The target Native Cell of the UpdaterCell in the returned
		    /// workbook.</param>
            public FormulaConflictCell(Period newMrq, CustomIndexedCell customCell, NewIndexedCell newCell,
                                       OriginalIndexedCell originalCell, ResultIndexedCell targetCell)
                : base(newMrq, customCell, newCell, originalCell, targetCell)
            {
                // Each cell's workbook Model must be a StandardWorksheet, or the cast throws
                // InvalidCastException. This runs only after the base constructor has finished.
                CustomFormulaCell = new FormulaCell(customCell.IndexedCell,
                                                    (StandardWorksheet)customCell.UpdaterWorkbook.Model);
                NewFormulaCell = new FormulaCell(newCell.IndexedCell,
                                                 (StandardWorksheet)newCell.UpdaterWorkbook.Model);
            }

        /// <summary>
        /// Constructs a FormulaConflictCell, which has explicit references to the two
		/// cell's formulas.
        /// </summary>
        /// <param name="newMrq">The new Mrq to assign to the underlying newCell.</param>
        /// <param name="castedModFormula">The value to use for edits in the resulting
        /// workbook.</param>
        /// <param name="customCell">The UpdaterCell corresponding to the custom view
        /// of this cell.</param>
        /// <param name="newCell">The UpdaterCell corresponding to the new view
        /// of this cell.</param>
		/// <param name="originalCell">The UpdaterCell that was the initial value of this
		/// cell.</param>
		/// <param name="targetCell">The target Native Cell of the UpdaterCell in the
		/// returned workbook.</param>
        public FormulaConflictCell(Period newMrq, string castedModFormula,
                                   CustomIndexedCell customCell, NewIndexedCell newCell,
                                   OriginalIndexedCell originalCell, ResultIndexedCell targetCell)
            : base(newMrq, castedModFormula, customCell, newCell, originalCell, targetCell)
        {
            // Same construction as above, but the base is also given castedModFormula as the value
            // for edits in the resulting workbook.
            CustomFormulaCell = new FormulaCell(customCell.IndexedCell,
                                                (StandardWorksheet)customCell.UpdaterWorkbook.Model);
            NewFormulaCell = new FormulaCell(newCell.IndexedCell,
                                             (StandardWorksheet)newCell.UpdaterWorkbook.Model);
        }
    }
}
