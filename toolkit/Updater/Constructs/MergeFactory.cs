/*
 * Decides how each cell resolves when a customized workbook is merged with a newer standard
 * workbook, using an original workbook as the common base. CreateMergeItem takes a
 * custom-versus-original CellDiff and the matching new cell. For annual target columns it first
 * swaps in cells from comparable fiscal-year columns. DetermineMergeDecision then weighs the
 * custom-versus-original and new-versus-original diffs into New, Custom or Conflict, and
 * CreateCellResolutionFromMergeDecision turns that decision into a merge item. The four workbooks
 * and the CellDiffer are fixed at construction and shared by every call.
 */
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using System;
using ToolkitUtilities.Constructs;
using Updater.CellResolutions;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using UpdaterCommon.Utilities;
using WorkbookDiffer;
using WorkbookDiffer.Constructs;
using WorkbookDiffer.Constructs.CellModifications;
using WorkbookDiffer.Constructs.WorkbookDifferCells;

namespace Updater.Constructs
{
	public class MergeFactory
	{
		private readonly CustomUpdaterWorkbook customWorkbook;
		private readonly OriginalUpdaterWorkbook originalWorkbook;
		private readonly NewUpdaterWorkbook newWorkbook;
		private readonly ResultUpdaterWorkbook resultWorkbook;
		/// <summary>
		/// Built from the custom and original models; CreateMergeItem uses it to rebuild diffs
		/// between comparable fiscal-year cells.
		/// </summary>
		private CellDiffer CellDiffer { get; }
		/// <summary>
		/// Passed into every DetermineMergeDecision call; when set, a hardcoded forecast driver in
		/// the original leans toward keeping the custom value.
		/// </summary>
		private bool PreserveDrivers { get; }
		private readonly CellResolutionFactory resolutionFactory;
		private readonly ConflictCellFactory conflictFactory;

		public MergeFactory(UpdaterWorkbookContainer workbookContainer, CellResolutionFactory resolutionFactory, ConflictCellFactory conflictFactory, bool preserveDrivers)
		{
			this.resolutionFactory = resolutionFactory;
			customWorkbook = workbookContainer.CustomWorkbook;
			originalWorkbook = workbookContainer.OriginalWorkbook;
			newWorkbook = workbookContainer.NewWorkbook;
			resultWorkbook = workbookContainer.ResultWorkbook;
			this.conflictFactory = conflictFactory;
			PreserveDrivers = preserveDrivers;
			// The null-conditional reads pass a null model instead of throwing when the container
			// lacks a custom or original workbook.
			CellDiffer = new CellDiffer(workbookContainer.CustomWorkbook?.Model, workbookContainer.OriginalWorkbook?.Model);	
		}

		/// <summary>
		///		CO = Custom/Original
		///		NO = New/Original
		///		MD = Merge Decision
		///		
		///		 CO		NO		Forecasted	PreserveDriver		 MD
		///	0____+data___-data__________________________________... "New if new is working range, no changes" 
		///	1____-data___-data_,________________________________... Default Situation
		///	2____-data____+data________________________________ ... New Unless Row becomes driver
		///	3_____data___">hrd<"_______________________________... (D.1-> Driver) Custom (Else) New
		///	4_____data___"<!hrd>"_,_____________________________... Custom over new
		///	5,1   data___ blk_,_________________________________... New over Custom
		///	6,1   data___ frm_,_________________________________... Custom over new
		///	7,2___>hrd<__ frm__________________________________ ... Custom over new (Had example:Row Sums)
		///	8,1   ROW IS OUTSIDE OF RANGE (FILLER PIECE)_,__ ... Merge New Outside of working range
		///	9_____frm____frm_,__6__________________________________................... Custom over new
		///	Driver = <hrd>/"D.1" if forecasted
		///	Value = Hardcode(constant) in Custom/Original
		///					D.1
		///		CO		TF			MD
		///		<hrd>	Original	D.1 (Driver)
		///		<hrd>	True		D.1 (Driver)
		///		!<hrd>	True		New
		///		!<hrd>	False		New
		///		<hrd>	False		New
		/// </summary> 
		public static MergeDecision DetermineMergeDecision(CellDiff customOriginalDiff, CellDiff newOriginalDiff, bool isForecasted, bool preserveDrivers, bool ignoreNewOriginalDiff = false)
		{
			DifferCell newDifferCell = newOriginalDiff.ModifiedCell;
			DifferCell originCell = customOriginalDiff.OriginCell;
			DifferCell customCell = customOriginalDiff.ModifiedCell;

			// Cells outside the custom working range always take the new content, before either
			// diff is examined.
			if (MergeUtilities.IsOutsideWorkingRange(customCell.Cell))
			{
				return MergeDecision.New;
			}
			else if (preserveDrivers && IsDriver(originCell, isForecasted) && IsHardcode(customCell) && IsHardcode(newDifferCell))
			{
				return MergeDecision.Custom;
			}
			else if (customOriginalDiff.IsDataChange || newOriginalDiff.IsDataChange)
			{
				// New turned the cell into a formula or blank: an untouched custom side, or a
				// custom hardcode over a forecasted driver, yields New; otherwise Conflict, unless
				// ignoreNewOriginalDiff lets evaluation continue below.
				if (newOriginalDiff.IsDataChange && IsFormulaOrBlank(newDifferCell))
				{
					if (!customOriginalDiff.IsDataChange)
					{
						return MergeDecision.New;
					}
					else if (IsHardcode(customCell) && IsLanvoraFormattedDriver(originCell, isForecasted))
					{
						return MergeDecision.New;
					}
					else if (!ignoreNewOriginalDiff)
					{
						return MergeDecision.Conflict;
					}
				}

				if (customOriginalDiff.IsDataChange)
				{
					// Only custom changed. Example: original constant 5, custom 7, new still 5,
					// forecasted, preserveDrivers false: the original counts as a
					// Lanvora-formatted driver, so New; if not forecasted, the custom 7 is kept.
					if (!newOriginalDiff.IsDataChange)
					{
						if (IsLanvoraFormattedDriver(originCell, isForecasted) && !preserveDrivers)
						{
							return MergeDecision.New;
						}
						return MergeDecision.Custom;
					}
					else if (IsFormulaOrBlank(customCell))
					{
						if (!newOriginalDiff.IsDataChange || ignoreNewOriginalDiff)
						{
							return MergeDecision.Custom;
						}
						else if (IsHardcode(newDifferCell) && IsDriver(originCell, isForecasted))
						{
							return MergeDecision.Custom;
						}
						else
						{
							return MergeDecision.Conflict;
						}
					}
				}

				// Remaining cases, such as only new changing to a hardcode or both sides holding
				// changed hardcodes, turn on whether the original cell is a forecast driver.
				if (IsDriver(originCell, isForecasted))
				{
					if (preserveDrivers)
					{
						return MergeDecision.Custom;
					}
					return MergeDecision.New;
				}

				if (customOriginalDiff.IsDataChange && !ignoreNewOriginalDiff)
				{
					return MergeDecision.Conflict;
				}

				return MergeDecision.New;
			}
			else
			{
				return MergeDecision.New;
			}
		}

		/// <summary>
		/// Non-annual targets are decided on the given diff and new cell as they stand. Annual
		/// targets are compared through comparable fiscal-year columns, because custom, original
		/// and new may split that year into sub-periods differently. The decision always comes from
		/// the comparable cells, but the resolution still receives the incoming cellDiff.
		/// </summary>
		public IMergeItem CreateMergeItem(CellDiff cellDiff, DifferCell newCell, ResultIndexedCell targetCell, StandardWorksheet newStandardWorksheet, bool isForecasted, bool preserveCustomColumns = false)
		{
			DifferCell newComparableDifferCell;
			DifferCell originComparableDifferCell;
			CellDiff comparableCellDiff;
			bool ignoreNewOriginalDiffForMergeDecision = false;
			Period targetPeriod = targetCell.Column as Period;

			// The custom and original workbooks must hold a worksheet with the new worksheet's
			// name and a period with the target's identifier; both are dereferenced directly
			// below.
			if (targetPeriod != null && targetPeriod.IsAnnual)
			{
				StandardWorksheet customStandardWorksheet = customWorkbook.GetStandardWorksheet(newStandardWorksheet.Name);
				StandardWorksheet originStandardWorksheet = originalWorkbook.GetStandardWorksheet(newStandardWorksheet.Name);

				Period customPeriod = customStandardWorksheet.ColumnManager.GetPeriodByIdentifierString(targetPeriod.Identifier);
				Period originPeriod = originStandardWorksheet.ColumnManager.GetPeriodByIdentifierString(targetPeriod.Identifier);

				if (targetPeriod.HasSubPeriods && !customPeriod.HasSubPeriods)
				{
					// Custom month to non-month FY merge
					newComparableDifferCell = CreateComparableDifferCell(targetPeriod, newCell.Cell.Row, newCell.RowName);
					Period latestPeriod = originPeriod.HasSubPeriods ? targetPeriod : customPeriod;  // prefer targetPeriod as it is customized, else if origin is not custom then use custom FY
					ignoreNewOriginalDiffForMergeDecision = !originPeriod.HasSubPeriods;  // if origin (anna or cust) is non-custom then new tags matter for decisioning
					// Origin and custom cells are both read from the same chosen period's
					// comparable FY, so the rebuilt diff compares like columns.
					originComparableDifferCell = CreateComparableDifferCell(latestPeriod.GetComparableFy(originStandardWorksheet.ColumnManager), cellDiff.OriginCell.Cell.Row, cellDiff.RowName);
					DifferCell customComparableDifferCell = CreateComparableDifferCell(latestPeriod.GetComparableFy(customStandardWorksheet.ColumnManager), cellDiff.ModifiedCell.Cell.Row, cellDiff.RowName);
					comparableCellDiff = CellDiffer.BuildCellDiff(rowName: targetCell.Column, customComparableDifferCell, originComparableDifferCell);
				}
				else if (preserveCustomColumns && !customPeriod.IsForecastPeriod && customPeriod.HasSubPeriods && !originPeriod.HasSubPeriods)
				{
					// Custom projected monthly to non-month FY merge
					// The new standard layout and driver extrapolation would have populated that cell with a value
					// When populating the merge layout we want to preserve the custom project month columns
					// We need to clear the conflicting extrapolated value, so the cell diff needs to have a BlankCell for the comparable cell
					newComparableDifferCell = newCell;
					originComparableDifferCell = cellDiff.OriginCell;
					DifferCell customComparableDifferCell = CreateComparableDifferCell(customPeriod.GetComparableFy(customStandardWorksheet.ColumnManager), cellDiff.ModifiedCell.Cell.Row, cellDiff.RowName);
					comparableCellDiff = CellDiffer.BuildCellDiff(rowName: targetCell.Column, customComparableDifferCell, originComparableDifferCell);
				}
				else
				{
					// Standard case
					newComparableDifferCell = CreateComparableDifferCell(customPeriod.GetComparableFy(newWorkbook.GetColumnMangerByRowName(newCell.RowName)), newCell.Cell.Row, newCell.RowName);
					originComparableDifferCell = CreateComparableDifferCell(customPeriod.GetComparableFy(originStandardWorksheet.ColumnManager), cellDiff.OriginCell.Cell.Row, cellDiff.RowName);
					comparableCellDiff = CellDiffer.BuildCellDiff(rowName: targetCell.Column, cellDiff.ModifiedCell, originComparableDifferCell);
				}
			}
			else
			{
				newComparableDifferCell = newCell;
				originComparableDifferCell = cellDiff.OriginCell;
				comparableCellDiff = cellDiff;
			}

			// The new-versus-original diff is built from the comparable cells, so both diffs given
			// to the decision use the same column mapping.
			MergeDecision decision = DetermineMergeDecision(comparableCellDiff, CellDiffer.BuildCellDiff(rowName: targetCell.Column, newComparableDifferCell, originComparableDifferCell), isForecasted, PreserveDrivers, ignoreNewOriginalDiffForMergeDecision);
			return CreateCellResolutionFromMergeDecision(decision, cellDiff, targetCell, newComparableDifferCell);
		}

		/// <summary>
		/// A formula takes precedence, so a formula cell with a null value still becomes a
		/// FormulaCell. Otherwise a null value gives a BlankCell and any other value a
		/// ConstantCell, the types that IsHardcode and IsFormulaOrBlank test.
		/// </summary>
		private static DifferCell CreateComparableDifferCell(Period comparablePeriod, int row, string rowName)
		{
			var comparableIndexedCell = new IndexedCell(comparablePeriod.GetRowCell(row), rowName, comparablePeriod);

			DifferCell comparableDifferCell;
			if (comparableIndexedCell.Cell.HasFormula)
			{
				comparableDifferCell = new FormulaCell(comparableIndexedCell, comparablePeriod.ColumnManager.StandardWorksheet);
			}
			else if (comparableIndexedCell.Cell.Value == null)
			{
				comparableDifferCell = new BlankCell(comparableIndexedCell);
			}
			else
			{
				comparableDifferCell = new ConstantCell(comparableIndexedCell);
			}

			return comparableDifferCell;
		}

		private static bool IsFormulaOrBlank(DifferCell cell)
		{
			return cell is FormulaCell || cell is BlankCell;
		}

		private static bool IsHardcode(DifferCell cell)
		{
			return cell is ConstantCell;
		}

		/// <summary>
		/// A driver is any constant cell in a forecasted context; outside forecasting, no cell is a
		/// driver.
		/// </summary>
		private static bool IsDriver(DifferCell cell, bool isForecasted)
		{
			return IsHardcode(cell) && isForecasted;
		}

		/// <summary>
		/// Broader than IsDriver: in a forecasted context any cell also qualifies when its font
		/// colour matches the Lanvora assumption-value colour by ARGB, so a formula cell can
		/// qualify. Nothing qualifies when isForecasted is false.
		/// </summary>
		private static bool IsLanvoraFormattedDriver(DifferCell cell, bool isForecasted)
		{
			return IsDriver(cell, isForecasted) || isForecasted && cell.Cell.FontColor.ToArgb().Equals(GardaNia.ColorLibrary.LanvoraDefaultFont.AssumptionValue.ToArgb());
		}

		/// <summary>
		/// New draws from the result workbook at the new comparable cell's row name and column, so
		/// an annual target can take a different column's content. Custom uses the custom cell both
		/// as source and as custom reference. Any other decision becomes a conflict between the
		/// custom cell and the new comparable cell.
		/// </summary>
		private IMergeItem CreateCellResolutionFromMergeDecision(MergeDecision decision, CellDiff cellDiff, ResultIndexedCell targetCell, DifferCell newComparableDifferCell)
		{
			OriginalIndexedCell originalTargetIndexedCell = originalWorkbook.GetIndexedCell(cellDiff.OriginCell.IndexedCell);

			if (decision == MergeDecision.New)
			{
				var newWorkbooksComparableIndexedCell = new ResultIndexedCell(new CellIndex(newComparableDifferCell.RowName, newComparableDifferCell.Column), resultWorkbook);

				return resolutionFactory.Create(targetCell, newWorkbooksComparableIndexedCell, originalTargetIndexedCell, customWorkbook.GetIndexedCell(cellDiff.ModifiedCell.IndexedCell),
					null, null, cellDiff);
			}
			else if (decision == MergeDecision.Custom)
			{
				return resolutionFactory.Create(targetCell,
					customWorkbook.GetIndexedCell(cellDiff.ModifiedCell.IndexedCell), originalTargetIndexedCell, customWorkbook.GetIndexedCell(cellDiff.ModifiedCell.IndexedCell));
			}
			else
			{
				return conflictFactory.Create(cellDiff.ModifiedCell, newComparableDifferCell,
					originalTargetIndexedCell, targetCell);
			}
		}
	}
}
