/*
 * Identifies a worksheet row by sheet name and row number, for use as a dictionary key.
 */
using XlInterface;

namespace ResearchUtilities.StandardWorksheetRows.CompareCompanySpecificRows.Constructs
{
	public struct Row
	{
		public int RowNumber { get; }
		public string WorksheetName { get; }

		public Row(IRange row)
		{
			this.RowNumber = row.Row;
			this.WorksheetName = row.Worksheet.Name;
		}

		public Row(string worksheetName, int rowNumber)
		{
			this.WorksheetName = worksheetName;
			this.RowNumber = rowNumber;
		}

		public override string ToString() => $"{this.WorksheetName} row {this.RowNumber}";

		/// <summary>
		/// Hashes the text form, so rows with equal name and number hash alike; Equals stays the
		/// default field comparison of a struct.
		/// </summary>
		public override int GetHashCode() => this.ToString().GetHashCode();
	}
}
