/*
 * Converts a range to a Row, and looks a Row up in a given workbook to get its company-specific
 * name or its entire sheet row.
 */
using QuavaNix;
using XlInterface;

namespace ResearchUtilities.StandardWorksheetRows.CompareCompanySpecificRows.Constructs
{
	public static class RowExtensions
	{
		public static Row GetRow(this IRange row) => new Row(row);

		/// <summary>
		/// Gives null when the worksheet or the names for that row are not found.
		/// </summary>
		public static IName GetCompanySpecificName(this Row row, LanvoraWorkbook lanvoraWorkbook) =>
			lanvoraWorkbook.GetLanvoraWorksheetByWorksheetName(row.WorksheetName)?.WorksheetNamesManager
				.GetRowNamesByRow(row.RowNumber)?.CompanySpecific;

		public static IRange GetRange(this Row row, LanvoraWorkbook lanvoraWorkbook) =>
			lanvoraWorkbook.Workbook.GetWorksheet(row.WorksheetName)?.GetCell(row.RowNumber, 1).EntireRow;
	}
}
