/*
 * Finds rows whose first forecast cell is a hardcoded driver that later forecast cells carry
 * forward by a bare reference to the cell before. When a row has that shape in the original,
 * custom and result workbooks alike, it adds a resolution giving the result's first forecast cell
 * the custom value. The constructor must run first: for each diffed worksheet present in the
 * result workbook, it caches each workbook's first period after the MRQ period and the periods
 * whose formulas must be checked. ExtrapolateFlowForwardDriverCellRows then walks the original
 * working range and reads those caches through RowIsFlowForwardDriver.
 */
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using QuavaNix.NamesManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using Updater.Constructs;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using WorkbookDiffer.Constructs;
using XlInterface;

namespace Updater.WorkExtrapolator
{
	public class FlowForwardDriverCellsExtrapolator
	{
		private OriginalUpdaterWorkbook OriginalWorkbook { get; }
		private CustomUpdaterWorkbook CustomWorkbook { get; }
		private NewUpdaterWorkbook NewWorkbook { get; }
		private ResultUpdaterWorkbook ResultWorkbook { get; }

		private readonly Resolutions resolutions;
		private readonly CustomWorkbookDetectedChanges customChanges;

		/// <summary>
		/// Keyed by worksheet name and filled only in the constructor; a name listed twice in
		/// StandardWorksheetsDiffed would make Dictionary.Add throw.
		/// </summary>
		private Dictionary<string, Period> OriginalFirstForecastPeriods { get; } = new Dictionary<string, Period>();
		private Dictionary<string, Period> CustomFirstForecastPeriods { get; } = new Dictionary<string, Period>();
		private Dictionary<string, Period> ResultFirstForecastPeriods { get; } = new Dictionary<string, Period>();

		private Dictionary<string, List<Period>> OriginalPeriodsToCheck { get; } = new Dictionary<string, List<Period>>();
		private Dictionary<string, List<Period>> CustomPeriodsToCheck { get; } = new Dictionary<string, List<Period>>();
		private Dictionary<string, List<Period>> ResultPeriodsToCheck { get; } = new Dictionary<string, List<Period>>();

		public FlowForwardDriverCellsExtrapolator(UpdaterWorkbookContainer workbookContainer, CustomWorkbookDetectedChanges customChanges, Resolutions resolutions)
		{
			this.resolutions = resolutions;
			this.customChanges = customChanges;

			OriginalWorkbook = workbookContainer.OriginalWorkbook;
			CustomWorkbook = workbookContainer.CustomWorkbook;
			NewWorkbook = workbookContainer.NewWorkbook;
			ResultWorkbook = workbookContainer.ResultWorkbook;

			foreach (string worksheetName in customChanges.StandardWorksheetsDiffed)
			{
				if (ResultWorkbook.HasWorksheet(worksheetName))
				{
					ColumnManager originalColumnManager = OriginalWorkbook.GetColumnManagerByWorksheet(worksheetName);
					ColumnManager customColumnManager = CustomWorkbook.GetColumnManagerByWorksheet(worksheetName);
					ColumnManager resultColumnManager = ResultWorkbook.GetColumnManagerByWorksheet(worksheetName);

					Period originalFirstForecastPeriod = GetFirstForecastPeriod(originalColumnManager, OriginalWorkbook.MrqPeriod);
					Period customFirstForecastPeriod = GetFirstForecastPeriod(customColumnManager, CustomWorkbook.MrqPeriod);
					Period resultFirstForecastPeriod = GetFirstForecastPeriod(resultColumnManager, ResultWorkbook.MrqPeriod);

					InitializeFirstForecastPeriods(worksheetName, originalFirstForecastPeriod, customFirstForecastPeriod, resultFirstForecastPeriod);
					AssignPeriodsToCheck(worksheetName, originalFirstForecastPeriod, customFirstForecastPeriod, resultFirstForecastPeriod, originalColumnManager, customColumnManager, resultColumnManager);
				}
			}
		}

		/// <summary>
		/// The cell at cellIndex must be a non-null constant. After that, every checked period that
		/// has a previous period must hold a formula that is exactly a reference to the previous
		/// cell. Periods without a previous one are skipped, so an empty list lets any constant
		/// pass.
		/// </summary>
		public static bool CheckIfCellIsFlowForwardDriver(ColumnManager columnManager, CellIndex cellIndex, Updater.Constructs.UpdaterWorkbooks.UpdaterWorkbook updaterWorkbook, List<Period> periodsToCheck)
		{
			IRange cellToCheck = updaterWorkbook.GetCell(cellIndex.RowName, cellIndex.Column);

			if (cellToCheck == null || cellToCheck.Value == null || cellToCheck.HasFormula)
			{
				return false;
			}

			foreach (Period period in periodsToCheck)
			{
				Period previousPeriod = columnManager.GetRelativePeriod(period, offset: -1);

				if (previousPeriod != null)
				{
					IRange periodCell = updaterWorkbook.GetCell(cellIndex.RowName, period);
					IRange previousPeriodCell = updaterWorkbook.GetCell(cellIndex.RowName, previousPeriod);

					if (!DoesCellFormulaReferToPreviousCell(periodCell, previousPeriodCell))
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Keeps periods strictly after the first forecast period, which holds the driver constant
		/// itself. An annual period is dropped when any non-annual period of the same year exists,
		/// so a year split into quarters has only its quarters checked.
		/// </summary>
		public static List<Period> GetPeriodsToCheck(Period firstForecastPeriod, ColumnManager columnManager)
		{
			var forecastPeriods = new List<Period>();

			IEnumerable<Period> forecastedPeriods = columnManager
				.PeriodHeaders
				.Keys
				.Where(p => p > firstForecastPeriod);

			foreach (Period period in forecastedPeriods)
			{
				if (period.IsAnnual && columnManager.PeriodHeaders.Keys.Any(p => !p.IsAnnual && p.Year == period.Year))
				{
					continue;
				}

				forecastPeriods.Add(period);
			}

			return forecastPeriods;
		}

		public void ExtrapolateFlowForwardDriverCellRows()
		{
			foreach (string worksheetName in customChanges.StandardWorksheetsDiffed)
			{
				StandardWorksheet originalWorksheet = OriginalWorkbook.GetStandardWorksheet(worksheetName);
				StandardWorksheet resultWorksheet = ResultWorkbook.GetStandardWorksheet(worksheetName);

				// The dictionaries hold only worksheets the constructor found in the result
				// workbook, and this check keeps the lookups below to those worksheets.
				if (originalWorksheet != null && resultWorksheet != null)
				{
					IEnumerable<IRange> rows = originalWorksheet.GetEntireWorkingRange().EnumerableRows;

					foreach (IRange row in rows)
					{
						RowNames rowNames = originalWorksheet.WorksheetNamesManager.GetRowNamesByRow(row.Row);

						var customRowName = rowNames?.CompanySpecific?.NameIdentifier.ToString();

						// The company-specific name must resolve in both custom and result, since
						// cells are read by that name there; the flow-forward test then runs in
						// all three workbooks.
						if (!string.IsNullOrEmpty(customRowName) && CustomWorkbook.NamesManager.NamedRangeExists(customRowName) && ResultWorkbook.NamesManager.NamedRangeExists(customRowName) && RowIsFlowForwardDriver(customRowName, worksheetName))
						{
							// Only the first forecast cell is resolved; the later result cells
							// were checked to refer back to it, so the custom value carries
							// forward through them.
							ResultIndexedCell resultFirstForecastIndexedCell = ResultWorkbook.GetIndexedCell(customRowName, ResultFirstForecastPeriods[worksheetName]);
							CustomIndexedCell customFirstForecastIndexedCell = CustomWorkbook.GetIndexedCell(customRowName, CustomFirstForecastPeriods[worksheetName]);

							resolutions.Add(resolutions.ResolutionFactory.Create(
								resultFirstForecastIndexedCell,
								customFirstForecastIndexedCell,
								null,
								customFirstForecastIndexedCell,
								NewWorkbook.GetIndexedCell(resultFirstForecastIndexedCell.CellIndex)));
						}
					}
				}
			}
		}

		/// <summary>
		/// Strips every '=' and '$' from the formula and compares the rest with the previous cell's
		/// relative address. Example: with the previous cell at D10, "=$D$10" becomes "D10" and
		/// matches, while "=D10*1" fails because the whole formula must be that one reference.
		/// </summary>
		private static bool DoesCellFormulaReferToPreviousCell(IRange cellToCheck, IRange previousCell)
		{
			if (!cellToCheck.HasFormula)
			{
				return false;
			}

			string cellReference = cellToCheck.Formula.ToString().Replace("=", string.Empty).Replace("$", string.Empty);
			string expectedPreviousReference = previousCell.GetAddress(rowAbsolute: false, columnAbsolute: false);

			if (!cellReference.Equals(expectedPreviousReference))
			{
				return false;
			}

			return true;
		}

		private void InitializeFirstForecastPeriods(string worksheetName, Period originPeriod, Period customPeriod, Period resultPeriod)
		{
			OriginalFirstForecastPeriods.Add(worksheetName, originPeriod);
			CustomFirstForecastPeriods.Add(worksheetName, customPeriod);
			ResultFirstForecastPeriods.Add(worksheetName, resultPeriod);
		}

		/// <summary>
		/// First throws InvalidOperationException when no header lies after the MRQ period;
		/// otherwise it returns the first header, in PeriodHeaders order, that compares greater.
		/// </summary>
		private Period GetFirstForecastPeriod(ColumnManager columnManager, Period mrqPeriod)
		{
			return columnManager.PeriodHeaders
				.First(p => p.Key > mrqPeriod)
				.Key;
		}

		private void AssignPeriodsToCheck(string worksheetName, Period originFirstForecastPeriod, Period customFirstForecastPeriod, Period resultFirstForecastPeriod, ColumnManager originColumnManager, ColumnManager customColumnManager, ColumnManager resultColumnManager)
		{
			OriginalPeriodsToCheck.Add(worksheetName, GetPeriodsToCheck(originFirstForecastPeriod, originColumnManager));
			CustomPeriodsToCheck.Add(worksheetName, GetPeriodsToCheck(customFirstForecastPeriod, customColumnManager));
			ResultPeriodsToCheck.Add(worksheetName, GetPeriodsToCheck(resultFirstForecastPeriod, resultColumnManager));
		}

		/// <summary>
		/// A row counts only when all three workbooks agree, so a driver overwritten or broken into
		/// other formulas in any one of them is left alone.
		/// </summary>
		private bool RowIsFlowForwardDriver(string rowName, string worksheetName)
		{
			var originalRowIsFlowForwardDriver = FlowForwardDriverCellsExtrapolator.CheckIfCellIsFlowForwardDriver(OriginalWorkbook.GetColumnManagerByWorksheet(worksheetName), new CellIndex(rowName, OriginalFirstForecastPeriods[worksheetName]), OriginalWorkbook, OriginalPeriodsToCheck[worksheetName]);
			var customRowIsFlowForwardDriver = FlowForwardDriverCellsExtrapolator.CheckIfCellIsFlowForwardDriver(CustomWorkbook.GetColumnManagerByWorksheet(worksheetName), new CellIndex(rowName, CustomFirstForecastPeriods[worksheetName]), CustomWorkbook, CustomPeriodsToCheck[worksheetName]);
			var resultRowIsFlowForwardDriver = FlowForwardDriverCellsExtrapolator.CheckIfCellIsFlowForwardDriver(ResultWorkbook.GetColumnManagerByWorksheet(worksheetName), new CellIndex(rowName, ResultFirstForecastPeriods[worksheetName]), ResultWorkbook, ResultPeriodsToCheck[worksheetName]);

			return originalRowIsFlowForwardDriver && customRowIsFlowForwardDriver && resultRowIsFlowForwardDriver;
		}
	}
}
