/*
 * Carries the outcome of comparing two workbooks' rows: each workbook's map from row to type and
 * range, name-matched pairs split into accepted and ruled-out ones, rows left unmatched on either
 * side, and pairs proposed from content among those leftovers.
 */
using ResearchUtilities.StandardWorksheetRows.Constructs;
using System.Collections.Generic;
using XlInterface;

namespace ResearchUtilities.StandardWorksheetRows.CompareCompanySpecificRows.Constructs
{
	public class WorkbookRowComparerResult
	{
		/// <summary>
		/// Three arguments are lists of RowPair and two are lists of Row, so swapping two of the
		/// same type still compiles.
		/// </summary>
		public WorkbookRowComparerResult(Dictionary<Row, (StandardWorksheetRowType, IRange)> newRows, Dictionary<Row, (StandardWorksheetRowType, IRange)> originalRows, List<RowPair> rowEquivalentPairs, List<RowPair> rowNonEquivalentPairs, List<Row> originalRowsNotFoundInNew, List<Row> newRowsNotFoundInOriginal, List<RowPair> possibleRowEquivalentPairs)
		{
			this.NewRowTypes = newRows;
			this.OriginalRowTypes = originalRows;
			this.RowEquivalentPairs = rowEquivalentPairs;
			this.RowNonEquivalentPairs = rowNonEquivalentPairs;
			this.OriginalRowsNotFoundInNew = originalRowsNotFoundInNew;
			this.NewRowsNotFoundInOriginal = newRowsNotFoundInOriginal;
			this.PossibleRowEquivalentPairs = possibleRowEquivalentPairs;
		}

		public Dictionary<Row, (StandardWorksheetRowType, IRange)> NewRowTypes { get; }
		public Dictionary<Row, (StandardWorksheetRowType, IRange)> OriginalRowTypes { get; }
		public List<RowPair> RowEquivalentPairs { get; }
		public List<RowPair> RowNonEquivalentPairs { get; }
		/// <summary>
		/// A row may appear in several of these pairs.
		/// </summary>
		public List<RowPair> PossibleRowEquivalentPairs { get; }
		public List<Row> OriginalRowsNotFoundInNew { get; }
		public List<Row> NewRowsNotFoundInOriginal { get; }
	}
}
