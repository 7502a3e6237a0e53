/*
 * Builds lookups over a workbook's model sheet, its standard supplemental sheets and the indexed
 * cells chosen for mapping, and adds static helpers that classify cells and pick periods. The
 * constructor groups the indexed cells by row name and by period. It reads the section header of
 * every row on each sheet, works out which indexed-cell rows share each section header, and then
 * loads a row block cache for every sheet into one RowOrganizer. The lookup methods only read
 * these tables and give an empty list or null when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using ResearchUtilities.RowOrganization;
using ResearchUtilities.MiscUtilities;
using GardaNia;
using static GardaNia.LanvoraNames;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using XlInterface;
using Serilog;

namespace SourceFileManagement.ModelContextConstructs
{
	public class ModelContext : IModelContext
	{

		/// <summary>
		/// Phrases are searched for in the lower-cased comment text, so matching ignores case.
		/// </summary>
		public static readonly string[] AssumptionCommentKeywords = new string[] { "estimated", "not reported", "backed out" };
		public static readonly string[] ToBeUpdateCommentKeywords = new string[] { "to be updated", "will be updated" };

		public static List<StandardWorksheet> GetModelAndStandardSupplementalWorksheets(LanvoraWorkbook lanvoraWorkbook)
		{
			var sheets = new List<StandardWorksheet>() { lanvoraWorkbook.Model };
			sheets.AddRange(lanvoraWorkbook.StandardSupplementalWorksheets.Values);
			return sheets;
		}

		/// <summary>
		/// A cell in the assumption font color always returns true, whatever its comment says. Any
		/// other cell counts as an assumption only when it has a comment containing an
		/// AssumptionCommentKeywords phrase; for example, a comment "Value Not Reported"
		/// lower-cases to contain "not reported", so the result is true.
		/// </summary>
		public static bool IsAssumptionCell(IRange cell)
		{
			//Treat as an assumption if it has the assumption font color, otherwise only if its comment marks it as an assumption
			if (cell.FontColor == ColorLibrary.LanvoraDefaultFont.AssumptionValue &&
				cell.HasComment() &&
				ToBeUpdateCommentKeywords.Any(cell.Comment.Text.ToLowerInvariant().Contains))
			{
				// Treat as an ASSUMPTION
			}
			else if (cell.FontColor != ColorLibrary.LanvoraDefaultFont.AssumptionValue)
			{
				return cell.HasComment() && AssumptionCommentKeywords.Any(cell.Comment.Text.ToLowerInvariant().Contains);
			}

			return true;
		}

		/// <summary>
		/// Only the number format text is checked for a percent sign, so the result does not depend
		/// on what the formula computes.
		/// </summary>
		public static bool IsPercentageFormulaCell(IRange cell)
		{
			return (cell.HasFormula && cell.NumberFormat.ToString().Contains("%"));
		}

		/// <summary>
		/// Returns an empty list when the identifier string matches no column period of the model
		/// sheet.
		/// </summary>
		public static List<Period> GetPeriodsToRunOnFromFilingPeriod(LanvoraWorkbook lanvoraWorkbook,
															  string filingPeriod)
		{
			var periodsToMap = new List<Period>();
			Period periodToMap = lanvoraWorkbook.Model.ColumnManager.GetPeriodByIdentifierString(filingPeriod);

			// Return empty list of periods if no period was found
			if (periodToMap is null)
			{
				return periodsToMap;
			}

			while (periodToMap != null)
			{
				// Add the period to the list of periods to map and move to the next period
				periodsToMap.Add(periodToMap);
				// The loop always descends into the last sub-period. The list therefore runs from
				// the filing period down to its deepest trailing sub-period and stops at the first
				// period that has no sub-periods.
				periodToMap = periodToMap.HasSubPeriods ? periodToMap.SubPeriods.Last() : null;
			}
			return periodsToMap;
		}

		public ModelContext(LanvoraWorkbook lanvoraWorkbook, List<IndexedCell> indexCellsToMap)
		{
			LanvoraWorkbook = lanvoraWorkbook;

			// Indexed dictionaries
			IndexCellsToMap = indexCellsToMap;
			// ToDictionary rejects a null key, so every indexed cell needs a non-null RowName and
			// Period. Each list keeps the input order of the cells.
			IndexedCellsToMapByRowName = IndexCellsToMap.GroupBy(c => c.RowName)
														 .ToDictionary(g => g.Key, g => g.ToList());
			IndexedCellsToMapByPeriod = IndexCellsToMap.GroupBy(c => c.Period)
													   .ToDictionary(g => g.Key, g => g.ToList());

			// Section header activities
			var sectionHeaderUpdater = new SectionHeaderUpdater();
			var worksheets = GetModelAndStandardSupplementalWorksheets(lanvoraWorkbook);
			// The dictionary is keyed by sheet name, so two sheets with the same name would throw
			// here.
			RowToSectionHeaderMap = worksheets.ToDictionary(w => w.Name, w => sectionHeaderUpdater.GetSectionHeadersForRows(w, true));
			// This must run after RowToSectionHeaderMap is filled, because it looks up each cell's
			// header through GetSectionHeader.
			MapSectionHeaderToIndexedCellRows();

			// Initialize a row organizer to be able to analyze the spreadsheet
			RowOrganizer = new RowOrganizer(LanvoraWorkbook);
			worksheets.ForEach(w => RowOrganizer.LoadRowBlockCache(w));
		}

		public LanvoraWorkbook LanvoraWorkbook { get; }
		internal List<IndexedCell> IndexCellsToMap { get; }
		internal Dictionary<string, List<IndexedCell>> IndexedCellsToMapByRowName { get; }
		public Dictionary<Period, List<IndexedCell>> IndexedCellsToMapByPeriod { get; }
		internal Dictionary<string, Dictionary<int, SectionHeader>> RowToSectionHeaderMap { get; } // section headers by worksheet by row
		internal Dictionary<string, HashSet<int>> SectionHeaderToIndexedCellRows { get; private set; } // rows by section header, determined by the number of indexed cells within a given section
		public RowOrganizer RowOrganizer { get; }

		internal List<IndexedCell> GetIndexCellsByRowName(string rowName)
		{
			// A hit returns the stored list itself, so changes made by a caller alter this
			// context. A null or unknown row name gives a new empty list.
			if (rowName != null && IndexedCellsToMapByRowName.TryGetValue(rowName, out var cells))
			{
				return cells;
			}
			else
			{
				return new List<IndexedCell>();
			}
		}

		public List<IndexedCell> GetIndexCellsToMapByPeriod(Period period)
		{
			if (IndexedCellsToMapByPeriod.TryGetValue(period, out var indexedCellsToMap))
			{
				return indexedCellsToMap;
			}
			return new List<IndexedCell>();
		}

		public IndexedCell GetIndexCellToMap(Period period, string rowName)
		{
			if (period is null)
			{
				return null;
			}

			return GetIndexCellToMap(period.Identifier, rowName);
		}

		/// <summary>
		/// Finds the first cell in the row whose period identifier equals the string exactly, or
		/// returns null.
		/// </summary>
		public IndexedCell GetIndexCellToMap(string period, string rowName)
		{
			// Match the base on which we are mapping
			return GetIndexCellsByRowName(rowName).Where(c => c.Period.Identifier == period).FirstOrDefault();
		}

		public SectionHeader GetSectionHeader(string worksheetName, int rowNumber)
		{
			if (RowToSectionHeaderMap.TryGetValue(worksheetName, out var sectionHeaderByRow) &&
				sectionHeaderByRow.TryGetValue(rowNumber, out var sectionHeader))
			{
				return sectionHeader;
			}
			return null;
		}

		public SectionHeader GetSectionHeader(IndexedCell indexedCell)
		{
			var worksheetName = indexedCell.Cell.Worksheet.Name;
			var rowNumber = indexedCell.Cell.Row;
			return GetSectionHeader(worksheetName, rowNumber);
		}

		private void MapSectionHeaderToIndexedCellRows()
		{
			SectionHeaderToIndexedCellRows = new Dictionary<string, HashSet<int>>();
			// Cells without a section header, or whose header has a null name, are skipped.
			// Headers with the same name on different sheets share one row set.
			foreach (var indexedCell in IndexCellsToMap)
			{
				var sectionHeader = GetSectionHeader(indexedCell);
				if (sectionHeader?.Name != null)
				{
					if (SectionHeaderToIndexedCellRows.TryGetValue(sectionHeader.Name, out var rowNumbersInSection))
					{
						// The HashSet holds each row once, even when cells for several periods sit
						// in that row.
						rowNumbersInSection.Add(indexedCell.Cell.Row);
					}
					else
					{
						SectionHeaderToIndexedCellRows[sectionHeader.Name] = new HashSet<int>() { indexedCell.Cell.Row };
					}
				}
			}
		}

		public List<int> GetIndexedCellsRowNumbersInSameSection(string sectionHeader)
		{
			// Throws KeyNotFoundException for a header that has no indexed cells. Each call
			// returns a new copy of the row numbers.
			return SectionHeaderToIndexedCellRows[sectionHeader].ToList();
		}
	}
}
