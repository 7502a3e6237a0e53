/*
 * Records one row ID problem with the name's identifier, the row it refers to and a message.
 */
using System.Collections.Generic;
using XlInterface;

namespace ResearchUtilities.StandardWorksheetRows.CheckRowIdSyntax
{
	public class RowIdSyntaxError : IRowIdError
	{
		public string ErrorDescription { get; }
		public int NewWorkbookRow { get; }
		public string RowIdName { get; }
		public string WorksheetName { get; }
		
		/// <summary>
		/// Keeps the exception message as is and leaves WorksheetName null.
		/// </summary>
		public RowIdSyntaxError(IName rowIdName, string exceptionMessage)
		{
			NewWorkbookRow = rowIdName.RefersToRange.Row;
			RowIdName = rowIdName.Identifier;
			this.ErrorDescription = exceptionMessage;
		}

		public RowIdSyntaxError(IName rowIdName, IEnumerable<string> errors)
		{
			NewWorkbookRow = rowIdName.RefersToRange.Row;
			WorksheetName = rowIdName.RefersToRange.Worksheet.Name;
			RowIdName = rowIdName.Identifier;
			// Two messages give "Invalid Row ID structure. Error(s): " followed by them on
			// separate lines.
			ErrorDescription = "Invalid Row ID structure. Error(s): " + string.Join("\n", errors);
		}
	}
}
