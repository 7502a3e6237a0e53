/*
 * Fills and checks forecast cells in a result workbook using the custom, original and new
 * workbooks held by one container. The constructor pulls all four workbooks and shared helpers
 * from that container, and derived classes supply how conflict cells are built. Static helpers
 * choose, per row, whether subyear values get a full spread, a partial spread or stay as a total,
 * by comparing the summed prior subyears with the prior fiscal-year value. Hybrid sums group
 * periods in threes and fall back to the half-year cell when no quarter holds a number.
 * GetSourceCell keeps MostRecentUnextrapolatedSubyear across calls, so on one instance its results
 * depend on call order.
 */
using QuavaNix;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using QuavaNix.RelationalTranslating.Constructs;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolkitUtilities;
using ToolkitUtilities.Extensions;
using Updater.CellResolutions;
using Updater.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using Updater.Utilities;
using WorkbookDiffer.Constructs;
using XlInterface;
using static ToolkitUtilities.LanvoraWorkbookExtensions;
using ColumnManager = QuavaNix.ColumnManagement.ColumnManager;
using HybridConstants = QuavaNix.ColumnManagement.Constants;

namespace Updater.WorkExtrapolator.ColumnExtrapolation
{
	/// <summary>
	/// Holds the state shared by column extrapolators: the four workbooks, the resolution map,
	/// conflict and period helpers, and the driver-preservation flag.
	/// </summary>
	public abstract class BaseColumnExtrapolator
	{
		protected Resolutions Resolutions { get; }
		protected ConflictCellsHelper ConflictCellsHelper { get; }
		protected PeriodCollectionsHelper PeriodCollectionsHelper { get; }
		/// <summary>
		/// Read from NewWorkbook on each access rather than stored, so it follows that workbook's
		/// current MrqPeriod.
		/// </summary>
		protected Period NewMrqPeriod
		{
			get
			{
				return NewWorkbook.MrqPeriod;
			}
		}
		protected UpdaterWorkbookContainer WorkbookContainer { get; }
		protected CustomUpdaterWorkbook CustomWorkbook { get; }
		protected OriginalUpdaterWorkbook OriginalWorkbook { get; }
		protected NewUpdaterWorkbook NewWorkbook { get; }
		protected ResultUpdaterWorkbook ResultWorkbook { get; }
		/// <summary>
		/// Stays null until GetSourceCell first finds a comparable period outside the period set
		/// being extrapolated, and only GetSourceCell writes it.
		/// </summary>
		protected Period MostRecentUnextrapolatedSubyear { get; private set; }
		protected CustomWorkbookDetectedChanges CustomChanges { get; }
		protected int SubyearsInGroup { get; }
		protected bool PreserveDrivers { get; }

		/// <summary>
		/// The container must be non-null, because the workbooks are read from it here;
		/// SubyearsInGroup comes from the result workbook.
		/// </summary>
		public BaseColumnExtrapolator(UpdaterWorkbookContainer workbookContainer, ConflictCellsHelper conflictCellsHelper, Resolutions resolutions,
			PeriodCollectionsHelper periodCollectionsHelper, CustomWorkbookDetectedChanges customChanges, bool preserveDrivers)
		{
			WorkbookContainer = workbookContainer;
			CustomWorkbook = workbookContainer.CustomWorkbook;
			OriginalWorkbook = workbookContainer.OriginalWorkbook;
			NewWorkbook = workbookContainer.NewWorkbook;
			ResultWorkbook = workbookContainer.ResultWorkbook;
			PeriodCollectionsHelper = periodCollectionsHelper;
			Resolutions = resolutions;
			ConflictCellsHelper = conflictCellsHelper;
			SubyearsInGroup = ResultWorkbook.SubyearsInGroup;
			CustomChanges = customChanges;
			PreserveDrivers = preserveDrivers;
		}

		/// <summary>
		/// May return null, and HandleConflictFormulaCellResolution then builds a resolution that
		/// keeps the target cell as its own source.
		/// </summary>
		public abstract ConflictCell CreateConflictCell(CustomIndexedCell customCell, NewIndexedCell newCell, OriginalIndexedCell originalCell,
			ResultIndexedCell targetCell);

		public static double? CalculateSubyearSetSum(string rowName, List<Period> subyearSet, UpdaterWorkbook updaterWorkbook)
		{
			if (updaterWorkbook.PeriodLayout == HybridConstants.PeriodLayout.Hybrid)
			{
				return GetHybridSubyearSum(subyearSet, rowName, updaterWorkbook);
			}
			return GetNonHybridSubyearSum(subyearSet, rowName, updaterWorkbook);
		}

		/// <summary>
		/// Overload that reads cells through each period's header range on a fixed row, shifted to
		/// the given row, rather than by row name.
		/// </summary>
		public static double? CalculateSubyearSetSum(LanvoraWorkbook lanvoraWorkbook, int row, List<Period> subyearSet)
		{
			if (lanvoraWorkbook.Model.ColumnManager.PeriodLayout == HybridConstants.PeriodLayout.Hybrid)
			{
				return GetHybridSubyearSum(subyearSet, row);
			}
			return GetNonHybridSubyearSum(subyearSet, row);
		}

		public static SubyearExtrapolation GetRowSubyearMethod(LanvoraWorkbook lanvoraWorkbook, int row, Period priorFyPeriod, List<Period> priorSubyearSet)
		{
			// The fiscal-year value is read before the sum is checked, so it is fetched even when
			// the method returns early.
			double priorFyValue = GetCellDoubleValue(priorFyPeriod.GetRowCell(5).ChangeRows(row));
			double? priorSubyearSetSum = CalculateSubyearSetSum(lanvoraWorkbook, row, priorSubyearSet);
			// A null sum means the set was empty or no subyear cell held a number.
			if (!priorSubyearSetSum.HasValue)
			{
				return SubyearExtrapolation.TotalUntilAppropriate;
			}
			// A zero sum goes straight to PartialSpread. Otherwise the rule is FullSpread when
			// five eighths of the subyear sum is smaller in magnitude than the fiscal-year value:
			// for a sum of 100, 62.5 is compared, so a fiscal-year value of 70 gives FullSpread
			// and 50 gives PartialSpread.
			if (priorSubyearSetSum == 0)
			{
				return SubyearExtrapolation.PartialSpread;
			}

			//Note!!! This calculates subyear totals proportionally.  It does not work on cumulative periods.  Cumulative periods such as six month results (Q4) are disregarded in this calculation
			return Math.Abs((priorSubyearSetSum.Value * 5) / 8) < Math.Abs(priorFyValue) ? SubyearExtrapolation.FullSpread : SubyearExtrapolation.PartialSpread;
		}

		/// <summary>
		/// Only called if untilAppropriate spread is applied.
		/// </summary>
		/// <param name="rowName"></param>
		/// <param name="priorFyPeriod"></param>
		/// <param name="priorSubyearSet"></param>
		/// <param name="updaterWorkbook"></param>
		/// <returns></returns>
		public static SubyearExtrapolation GetRowSubyearMethod(string rowName, Period priorFyPeriod, List<Period> priorSubyearSet, UpdaterWorkbook updaterWorkbook)
		{
			// The fiscal-year cell is read by row name before the named range is checked for
			// existence.
			double priorFyValue = updaterWorkbook.GetCell(rowName, priorFyPeriod).GetCellDoubleValue();
			// With no range of this name, the row cannot be summed and is left as a total.
			if (updaterWorkbook.Workbook.GetRangeByName(rowName) == null)
				return SubyearExtrapolation.TotalUntilAppropriate;

			// Dispatches on the workbook's period layout, as in the row-number overload, but reads
			// cells by name.
			double? priorSubyearSetSum = CalculateSubyearSetSum(rowName, priorSubyearSet, updaterWorkbook);
			if (!priorSubyearSetSum.HasValue)
			{
				return SubyearExtrapolation.TotalUntilAppropriate;
			}
			// The same five-eighths rule applies as in the row-number overload: a zero sum is
			// PartialSpread, and a nonzero sum is FullSpread only if five eighths of it is smaller
			// in magnitude than the fiscal-year value.
			if (priorSubyearSetSum == 0)
			{
				return SubyearExtrapolation.PartialSpread;
			}
			//Note!!! This calculates subyear totals proportionally.  It does not work on cumulative periods.  Cumulative periods such as six month results (Q4) are disregarded in this calculation
			return Math.Abs((priorSubyearSetSum.Value * 5) / 8) < Math.Abs(priorFyValue) ? SubyearExtrapolation.FullSpread : SubyearExtrapolation.PartialSpread;
		}

		/// <summary>
		/// Gathers the intersection of subyears from newWorkbook, resultWorkbook, and originalWorkbook that have year values matching the first forecasted subyear in new/results (e.g Q4 2021)
		/// </summary>
		/// <param name="isCustomAddedSubyear"></param>
		/// <param name="oldMrqPeriod"></param>
		/// <param name="newMrqPeriod"></param>
		/// <param name="originalPeriods"></param>
		/// <param name="customPeriods"></param>
		/// <param name="newPeriods"></param>
		/// <param name="resultPeriods"></param>
		/// <returns></returns>
		public static List<Period> GetPriorSubyearSet(bool isCustomAddedSubyear, Period oldMrqPeriod, Period newMrqPeriod, List<Period> originalPeriods, List<Period> customPeriods, List<Period> newPeriods, List<Period> resultPeriods)
		{
			List<Period> sharedSubyearsForecasts = new List<Period>();
			// Original forecast subyears are the non-annual periods after the old MRQ.
			List<Period> originalForecast = originalPeriods.Where(p => !p.IsAnnual && p > oldMrqPeriod).ToList();

			// For a subyear added in custom, the comparison set is the new workbook's subyears
			// after the new MRQ, instead of custom subyears after the old MRQ.
			if(isCustomAddedSubyear)
			{
				List<Period> customForecast = newPeriods.Where(p => !p.IsAnnual && p > newMrqPeriod).ToList();
				sharedSubyearsForecasts = originalForecast.Intersect(customForecast).ToList();
			} else
			{
				List<Period> customForecast = customPeriods.Where(p => !p.IsAnnual && p > oldMrqPeriod).ToList();
				sharedSubyearsForecasts = originalForecast.Intersect(customForecast).ToList();
			}

			// Intersect keeps the order of originalPeriods, so Last is the last shared period in
			// that order. If it falls in year Y, every non-annual result period of year Y is
			// returned; if nothing is shared, the result is the empty list.
			return sharedSubyearsForecasts.Any() ? resultPeriods.Where(p => !p.IsAnnual && p.Year == sharedSubyearsForecasts.Last().Year).ToList() : sharedSubyearsForecasts;
		}

		/// <summary>
		/// Checks if either the formulas or hardcodes in two cells are different.
		/// NOTE: this method checks if cells are hardcode vs formula and if different returns false for ISHARDCODE checks.  This may need to evolve in the future.
		/// </summary>
		/// <param name="cellA"></param>
		/// <param name="cellB"></param>
		/// <returns></returns>
		public static bool CellsAreDifferent(UpdaterIndexedCell cellA, UpdaterIndexedCell cellB)
		{
			// both formulas.
			if (cellA.Cell.HasFormula && cellB.Cell.HasFormula)
			{
				// Each formula is parsed against the other cell's workbook, so the relational
				// strings compare what the references mean rather than raw addresses.
				RelationalFormula relationalFormulaA = cellA.UpdaterWorkbook.ParseFormula(cellA.Cell, cellB.UpdaterWorkbook);
				RelationalFormula relationalFormulaB = cellB.UpdaterWorkbook.ParseFormula(cellB.Cell, cellA.UpdaterWorkbook);
				return !relationalFormulaA.RelationalFormulaString.Equals(relationalFormulaB.RelationalFormulaString);
			} // If one is a formula and the other is not - this has no impact on any driver check 
			else if (cellA.Cell.HasFormula || cellB.Cell.HasFormula)
			{
				// A formula against a hardcode always counts as different.
				return true;
			} // Both Hardcodes. (neither have formulas)
			else
			{
				// Both have values
				if (cellA.Cell.Value != null && cellB.Cell.Value != null)
				{
					// Two hardcodes are compared only by whether each has a value, so differing
					// numbers still count as the same.
					return false;
				}// Neither have values.
				else if (cellA.Cell.Value == null && cellB.Cell.Value == null)
				{
					return false;
				} // One has value, other does not.
				else
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether or not a cell is a hardcode without considering whether or not the cell is forecasted
		/// </summary>
		/// <param name="cell"></param>
		/// <returns></returns>
		public static bool IsHardcode(UpdaterIndexedCell cell)
		{
			// An empty cell with no formula is not a hardcode.
			return !cell.Cell.HasFormula && cell.Cell.Value != null;
		}

		/// <summary>
		/// Gets a value indicating whether or not a cell is a hardcode that's forecasted
		/// </summary>
		/// <param name="cell"></param>
		/// <param name="isForecasted"></param>
		/// <returns></returns>
		public static bool IsDriver(UpdaterIndexedCell cell)
		{
			// Whether the cell is forecast comes from its column, as in the two-argument overload.
			return IsDriver(cell, IsForecastCell(cell));
		}

		public static bool IsLanvoraFormattedDriver(UpdaterIndexedCell cell)
		{
			return IsLanvoraFormattedDriver(cell, IsForecastCell(cell));
		}

		private static bool IsForecastCell(UpdaterIndexedCell cell)
		{
			// A column that is not a Period is never treated as forecast.
			return cell.Column is Period period && period.IsForecastPeriod;
		}

		public static bool IsDriver(UpdaterIndexedCell cell, bool isForecasted)
		{
			return IsHardcode(cell) && isForecasted;
		}

		/// <summary>
		/// Gets a value indicating whether or not a cell is a Lanvora formatted driver.
		/// </summary>
		/// <param name="cell"></param>
		/// <param name="isForecasted"></param>
		/// <returns></returns>
		public static bool IsLanvoraFormattedDriver(UpdaterIndexedCell cell, bool isForecasted)
		{
			// A plain forecast hardcode already qualifies; otherwise only font colour and value
			// presence are checked.
			if (IsDriver(cell, isForecasted))
			{
				return true;
			}
			else
			{
				if (isForecasted)
				{
					var cellColor = cell.Cell.FontColor;
					int colorArgb = cellColor.ToArgb();
					// Colours are compared by ARGB value, so only an exact match with the default
					// assumption font colour qualifies.
					if (colorArgb.Equals(GardaNia.ColorLibrary.LanvoraDefaultFont.AssumptionValue.ToArgb()))
					{
						//Is there a value?
						return cell.Cell.Value != null;
					}
				}
			}
			return false;
		}

		public IndexedCell GetCellFromWorksheetByPeriod(UpdaterWorkbook workbook, string worksheetName, Period period, IRange row)
		{
			// The column comes from that worksheet's header for the period; a null row passes a
			// null range into the IndexedCell.
			return new IndexedCell(row?.ChangeColumns(workbook.GetColumnManagerByWorksheet(worksheetName).GetHeaderCellByPeriod(period).Column),
				workbook);
		}

		public Period GetNextAnnual(List<Period> periodSet)
		{
			// Uses only the first element, so the list must be non-empty.
			return periodSet[0].GetNextAnnualPeriod();
		}

		public int GetAnnualColumn(StandardWorksheet worksheet, Period annualPeriod)
		{
			return worksheet.ColumnManager.GetHeaderCellByPeriod(annualPeriod).Column;
		}

		public CellResolution ApplyExtrapolatedValue(CellResolution sourceResolution, ResultIndexedCell targetCell, double value)
		{
			// The number is written first, then formatting and comments are copied from the source
			// cell onto the target.
			targetCell.Cell.Value = value;
			CellCommentHandler.DuplicateFormattingAndComments(targetCell.Cell, sourceResolution.SourceIndexedCell.Cell);
			// Only rows whose name starts with "a_" get the comment saying the value is based on
			// the original annual value.
			CellComment comment = sourceResolution.CellIndex.RowName.StartsWith("a_") ? CellComments.ValueBasedOnOriginalAnnualValue : null;
			return Resolutions.ResolutionFactory.Create(targetCell, sourceResolution.SourceIndexedCell, null, null, null, null, null, comment, false, false, value);
		}

		public CellResolution GetSourceCell(string rowName, Period period, List<Period> periodSet)
		{
			ColumnManager sourceColumnManager = ResultWorkbook.GetColumnMangerByRowName(rowName);

			// Starts from the period the column manager relates to the target through Mro.
			Period comparablePeriod = sourceColumnManager.GetRelativePeriod(PeriodRelation.Mro, period);

			// Runs when that period is not after the result MRQ (a compare result below 1), and
			// then falls back to the period one step before the target.
			if (comparablePeriod.ToolkitPeriodCompareTo(ResultWorkbook.MrqPeriod) < 1)
			{
				comparablePeriod = sourceColumnManager.GetRelativePeriod(period, -1);

				// On the first call, the fallback is remembered only if it is not itself being
				// extrapolated.
				if (MostRecentUnextrapolatedSubyear == null && !periodSet.Contains(comparablePeriod))
				{
					MostRecentUnextrapolatedSubyear = comparablePeriod;
				}
				// A later fallback outside the set replaces the remembered period. A fallback
				// inside the set is swapped for the remembered period, so values come from the
				// latest real subyear instead of one still being filled.
				if (MostRecentUnextrapolatedSubyear != null && MostRecentUnextrapolatedSubyear.CompareTo(comparablePeriod) < 0 && !periodSet.Contains(comparablePeriod))
				{
					MostRecentUnextrapolatedSubyear = comparablePeriod;
				}
				else if (MostRecentUnextrapolatedSubyear != null && periodSet.Contains(comparablePeriod))
				{
					comparablePeriod = MostRecentUnextrapolatedSubyear;
				}
			}
			// Looks up the resolution already stored for that row and chosen period.
			return Resolutions[new CellIndex(rowName, comparablePeriod)];
		}

		public Period GetCommonForecastedFy(UpdaterWorkbook workbookA, UpdaterWorkbook workbookB, string worksheetName)
		{
			// Gives the latest forecast annual found in both workbooks, or null when none is
			// shared.
			return GetForecastedAnnuals(workbookA, worksheetName)
				.Intersect(GetForecastedAnnuals(workbookB, worksheetName))
				.OrderBy(period => period).LastOrDefault();
		}

		public List<Period> GetForecastedAnnuals(UpdaterWorkbook updaterWorkbook, string worksheetName)
		{
			// Transition years and annuals up to the MRQ are excluded, and the result is sorted
			// ascending.
			return updaterWorkbook.GetColumnManagerByWorksheet(worksheetName).PeriodHeaders.Keys.Where(x => x.IsAnnual && !x.IsTransition && x > updaterWorkbook.MrqPeriod).OrderBy(period => period).ToList();
		}

		public Period GetComparablePeriod(Period targetPeriod, List<Period> targetPeriodSet, List<Period> priorSubyearSet, Period mrqPeriod)
		{
			int periodIndex = targetPeriodSet.IndexOf(targetPeriod);

			// A target past the end of the prior set maps to the last prior subyear; for example,
			// index 3 with three prior subyears returns the third.
			if (periodIndex >= priorSubyearSet.Count())
			{
				return priorSubyearSet.Last();
			}
			// Otherwise it takes the first prior subyear, from the same position onward, that lies
			// after the MRQ, and throws if there is none.
			foreach (var priorSubyear in priorSubyearSet.Where(p => p >= priorSubyearSet[periodIndex]).ToList())
			{
				if (priorSubyear > mrqPeriod)
				{
					return priorSubyear;
				}
			}
			throw new ArgumentException("Cannot find comparable period for " + targetPeriod);
		}

		/// <summary>
		/// This method returns the correct cell resolution when a Conflict Formula cell is found. This can be for formula cells for non forecasted periods of for Formula cells for formualted
		/// periods where user/Custom formula differs from a Lanvora Formula written by Solver.
		/// </summary>
		/// <param name="newIndexedCell"></param>
		/// <param name="customIndexedCell"></param>
		/// <param name="targetIndexedCell"></param>
		/// <param name="originalIndexedCell"></param>
		/// <returns></returns>
		internal CellResolution HandleConflictFormulaCellResolution(NewIndexedCell newIndexedCell, CustomIndexedCell customIndexedCell, ResultIndexedCell targetIndexedCell,
			OriginalIndexedCell originalIndexedCell)
		{
			// A non-null conflict cell goes to the merge-conflict client together with its
			// original cell.
			ConflictCell conflictCell = CreateConflictCell(customIndexedCell, newIndexedCell, originalIndexedCell, targetIndexedCell);
			if (conflictCell != null)
			{
				return ConflictCellsHelper.MergeConflictClient.ResolveConflict(conflictCell, conflictCell.OriginalIndexedCell);
			}
			else
			{
				// Here conflictCell is null, so the null-conditionals pass nulls and the target is
				// recorded as its own source.
				return Resolutions.ResolutionFactory.Create(targetIndexedCell, targetIndexedCell, conflictCell?.OriginalIndexedCell, conflictCell?.CustomIndexedCell,
					conflictCell?.NewIndexedCell, null, null, null, true, false, null);
			}
		}

		protected static List<List<Period>> SplitList(List<Period> locations, int nSize)
		{
			// Sorts the caller's list in place before chunking, so the caller sees the reordered
			// list.
			locations.Sort();
			List<List<Period>> list = new List<List<Period>>();
			for (int i = 0; i < locations.Count; i += nSize)
			{
				// The last chunk takes what is left; seven periods with size 3 give chunks of 3, 3
				// and 1.
				list.Add(locations.GetRange(i, Math.Min(nSize, locations.Count - i)));
			}
			return list;
		}

		private static double? GetNonHybridSubyearSum(List<Period> subyearSet, string rowName, UpdaterWorkbook updaterWorkbook)
		{
			// NaN cells are skipped, and the sum stays null unless at least one cell holds a
			// number.
			double? subyearSum = null;
			foreach (Period subyearPeriod in subyearSet)
			{
				double subyearValue = updaterWorkbook.GetCell(rowName, subyearPeriod).GetCellDoubleValue();
				if (!double.IsNaN(subyearValue))
				{
					if (!subyearSum.HasValue)
					{
						subyearSum = subyearValue;
					}
					else
					{
						subyearSum += subyearValue;
					}
				}
			}
			return subyearSum;
		}

		private static double? GetHybridSubyearSum(List<Period> subyearSet, int row)
		{
			double? subyearSum = null;
			// Each sorted chunk of three is summed on its own, and its quarters are preferred when
			// any has a number.
			foreach (List<Period> subyearSetEntry in SplitList(subyearSet, 3))
			{
				double? setSum = null;
				foreach (var quarter in subyearSetEntry.Where(p => p.PeriodType == "Q"))
				{
					var sy = quarter.GetRowCell(5).ChangeRows(row);
					double quarterValue = sy.GetCellDoubleValue();
					if (!double.IsNaN(quarterValue))
					{
						if (!setSum.HasValue)
						{
							setSum = quarterValue;
						}
						else
						{
							setSum += quarterValue;
						}
					}
				}

				// When no quarter in the chunk has a number, the chunk's first "H" period is used;
				// First throws if the chunk has none.
				if (!setSum.HasValue)
				{
					double fhValue = subyearSetEntry.First(p => p.PeriodType == "H").GetRowCell(5).ChangeRows(row).GetCellDoubleValue();
					if (!double.IsNaN(fhValue))
					{
						setSum = fhValue;
					}
				}
				// A chunk with no usable value adds nothing, and the total stays null only if
				// every chunk was empty.
				if (!subyearSum.HasValue)
				{
					subyearSum = setSum;
				}
				else if (setSum.HasValue)
				{
					subyearSum = subyearSum + setSum;
				}
			}
			return subyearSum;
		}

		/// <summary>
		/// Row-number counterpart of the non-hybrid sum by name: NaN cells are skipped, and the
		/// result is null when no cell has a number.
		/// </summary>
		private static double? GetNonHybridSubyearSum(List<Period> subyearSet, int row)
		{
			double? subyearSum = null;
			foreach (Period subyearPeriod in subyearSet)
			{
				double subyearValue = subyearPeriod.GetRowCell(5).ChangeRows(row).GetCellDoubleValue();
				if (!double.IsNaN(subyearValue))
				{
					if (!subyearSum.HasValue)
					{
						subyearSum = subyearValue;
					}
					else
					{
						subyearSum += subyearValue;
					}
				}
			}
			return subyearSum;
		}

		/// <summary>
		/// Name-based counterpart of the row-number hybrid sum, with the same chunking, quarter
		/// preference and half-year fallback.
		/// </summary>
		private static double? GetHybridSubyearSum(List<Period> subyearSet, string rowName, UpdaterWorkbook updaterWorkbook)
		{
			double? subyearSum = null;
			foreach (List<Period> subyearSetEntry in SplitList(subyearSet, 3))
			{
				double? setSum = null;
				foreach (var quarter in subyearSetEntry.Where(p => p.PeriodType == "Q"))
				{
					double quarterValue = updaterWorkbook.GetCell(rowName, quarter).GetCellDoubleValue();
					if (!double.IsNaN(quarterValue))
					{
						if (!setSum.HasValue)
						{
							setSum = quarterValue;
						}
						else
						{
							setSum += quarterValue;
						}
					}
				}

				// Falls back to the chunk's first "H" period only when none of its quarters
				// produced a number.
				if (!setSum.HasValue)
				{
					double fhValue = updaterWorkbook.GetCell(rowName, subyearSetEntry.First(p => p.PeriodType == "H")).GetCellDoubleValue();
					if (!double.IsNaN(fhValue))
					{
						setSum = fhValue;
					}
				}
				if (!subyearSum.HasValue)
				{
					subyearSum = setSum;
				}
				else if (setSum.HasValue)
				{
					subyearSum = subyearSum + setSum;
				}
			}
			return subyearSum;
		}
	}
}
