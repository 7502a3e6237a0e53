using Updater.Constructs.UpdaterWorkbooks;
using Updater.CellResolutions;
using WorkbookDiffer.Constructs;
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Construct;

namespace Updater.Constructs
{
		/// <summary>
		/// Represents a CellResolution to write debug info about for a running Mod.
		/// </summary>
		public class DebugCellResolution
		{
				/// <summary>
				/// Gets the UpdaterCell from the original LanvoraWorkbook.
				/// </summary>
				/// <value>The original UpdaterCell.</value>
				public UpdaterCell OriginalCell { get; private set; }

				/// <summary>
				/// Gets the UpdaterCell from the custom LanvoraWorkbook.
				/// </summary>
				/// <value>The custom UpdaterCell.</value>
				public UpdaterCell CustomCell { get; private set; }

				/// <summary>
				/// Gets the UpdaterCell from the new LanvoraWorkbook.
				/// </summary>
				/// <value>The new UpdaterCell.</value>
				public UpdaterCell NewCell { get; private set; }

		        /// <summary>
		        /// Gets the target cell index corresponding to this cell resolution.
		        /// </summary>
		        /// <value>The target cell.</value>
		        public CellIndex TargetIndex { get; }

		        /// <summary>
		        /// Gets the column type of the cell resolution.
		        /// </summary>
		        /// <value>The type of colum that the cell resolution concerns.</value>
		        public string ColumnType { get; }

				/// <summary>
				/// Gets a value indicating whether this resolution is a conflict.
				/// </summary>
				/// <value><c>true</c> if is conflict; otherwise, <c>false</c>.</value>
				public bool IsConflict { get; }

				/// <summary>
				/// Gets a value indicating whether this <see cref="T:Updater.Constructs.DebugCellResolution"/> took
				/// custom values from the CustomCells.
				/// </summary>
				/// <value><c>true</c> if took custom; otherwise, <c>false</c>.</value>
				public bool TookCustom { get; }

				/// <summary>
				/// Gets the name of the row of the resolution, e.g., Sales or Total Expenses.
				/// </summary>
				/// <value>The name of the row of the resolution.</value>
				public string RowName { get; }

				/// <summary>
				/// Gets the result address of the cell resolution in A1 format.
				/// </summary>
				/// <value>The result address in A1 format compatible with standard Excel and database
				/// tables.</value>
				public string ResultAddress { get; }

				/// <summary>
				/// Gets the main Extrapolator used during the Mod to get a reference to the various
				/// workbooks in use.
				/// </summary>
				/// <value>The main.</value>
                private MainExtrapolator Main { get; }

                /// <summary>
                /// Initializes a new instance of the <see cref="T:Updater.Constructs.DebugCellResolution"/>
                /// class already pre-bound to a Mod's MainExtrapolator workbooks.
                /// </summary>
                /// <param name="resolution">The CellResolution to make the debug container for.</param>
                /// <param name="main">The MainExtrapolator to pre-bind to.</param>
		        public DebugCellResolution(CellResolution resolution, MainExtrapolator main)
		        {
		            Main = main;
		            RowName = resolution.CellIndex.RowName;
		            ColumnType = resolution.TargetColumnType;
                    IsConflict = resolution.IsConflict;
		            TookCustom = resolution.TakingCustom;
		            // This lookup has no guard like the one in TryGetUpdaterCell, so a failure to
		            // find the cell in the result workbook propagates out of the constructor.
		            ResultAddress = main.ResultWorkbook.GetCell(resolution.CellIndex).GetAddress(false, false, false, false);
		            TargetIndex = resolution.CellIndex;

		            // Must run after Main is assigned, because the fallback lookups read Main's
		            // workbooks.
		            AssignUpdaterCells(resolution);
		        }

				/// <summary>
				/// Intelligently assign the UpdaterCells for debugging purposes. If the cells were synthetic,
				/// we perform a lookup; if they are not, we should use the previously bound cells to avoid any
				/// problems with phantom original cells arising where original cells did not exist.
				/// </summary>
				private void AssignUpdaterCells(CellResolution resolution)
				{
                    // A cell already bound on the resolution always wins. Only when it is null is
                    // the cell looked up by CellIndex in Main's matching workbook. That lookup can
                    // leave the property null, so consumers must allow for it.
                    OriginalCell = resolution.OriginalIndexedCell == null
                        ? TryGetUpdaterCell(resolution, Main.OriginalWorkbook)
                        : new UpdaterCell(resolution.OriginalIndexedCell.IndexedCell,
                                          resolution.OriginalIndexedCell.UpdaterWorkbook);

                    CustomCell = resolution.CustomIndexedCell == null
                        ? TryGetUpdaterCell(resolution, Main.CustomWorkbook)
                        : new UpdaterCell(resolution.CustomIndexedCell.IndexedCell,
                                          resolution.CustomIndexedCell.UpdaterWorkbook);

                    NewCell = resolution.NewIndexedCell == null
                        ? TryGetUpdaterCell(resolution, Main.NewWorkbook)
                        : new UpdaterCell(resolution.NewIndexedCell.IndexedCell,
                                          resolution.NewIndexedCell.UpdaterWorkbook);
				    
				}

				/// <summary>
				/// Tries to get the UpdaterCell from a resolution and a workbook. Returns null if the
				/// cell cannot be retrieved from the workbook.
				/// </summary>
				/// <returns>The UpdaterCell.</returns>
				/// <param name="resolution">The CellResolution to check</param>
				/// <param name="workbook">The LanvoraWorkbook to pull from</param>
				private UpdaterCell TryGetUpdaterCell(CellResolution resolution, UpdaterWorkbook workbook)
				{
						// Starts null so that a lookup that throws falls through to the null
						// return.
						XlInterface.IRange cell = null;
						try
						{
								// Any exception here is swallowed. A cell missing from one
								// workbook yields null instead of aborting the whole debug dump.
								cell = workbook.GetCell(resolution.CellIndex);
						}
						catch { }
						if (cell != null)
						{
						    // The workbook must also be a LanvoraWorkbook. This cast sits outside
						    // the try, so a mismatch throws InvalidCastException to the caller.
						    IndexedCell indexedCell = new IndexedCell(cell, (LanvoraWorkbook)workbook);
								return new UpdaterCell(indexedCell, workbook);
						}
				    return null;
				}
		}
}
