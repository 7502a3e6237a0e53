/*
 * A row ID error, with its description, row, name and worksheet.
 */
namespace ResearchUtilities.StandardWorksheetRows.CheckRowIdSyntax
{
	public interface IRowIdError
	{
		string ErrorDescription { get; }
		int NewWorkbookRow { get; }
		string RowIdName { get; }
		string WorksheetName { get; }
	}
}
