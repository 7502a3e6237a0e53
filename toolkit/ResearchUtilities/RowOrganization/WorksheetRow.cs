namespace ResearchUtilities.RowOrganization
{
	/// <summary>A row of a worksheet, equal to another with the same row number and worksheet name.</summary>
	public record WorksheetRow(int Row, string WorksheetName);
}
