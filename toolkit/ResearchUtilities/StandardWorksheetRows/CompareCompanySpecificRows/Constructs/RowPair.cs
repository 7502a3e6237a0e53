/*
 * Pairs a row from the original workbook with one from the new workbook; prints as "(Sales row 3,
 * Sales row 5)".
 */
namespace ResearchUtilities.StandardWorksheetRows.CompareCompanySpecificRows.Constructs
{
	public readonly struct RowPair
	{
		public Row OriginalRow { get; }
		public Row NewRow { get; }

		public RowPair(Row originalRow, Row newRow)
		{
			this.OriginalRow = originalRow;
			this.NewRow = newRow;
		}

		public override string ToString() => $"({this.OriginalRow}, {this.NewRow})";
	}
}
