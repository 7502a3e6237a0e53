/*
 * Holds the row ID errors from a workbook check, copying any errors passed in; the result counts
 * as successful only when none were recorded.
 */
using System.Collections.Generic;

namespace ResearchUtilities.StandardWorksheetRows.CheckRowIdSyntax
{
	public class RowIdCheckerResult
	{
		public List<IRowIdError> RowIdErrors { get; }
		public bool ResultWasSuccessful => this.RowIdErrors.Count == 0;

		public RowIdCheckerResult() => this.RowIdErrors = new List<IRowIdError>();

		public RowIdCheckerResult(IEnumerable<IRowIdError> errors) => this.RowIdErrors = new List<IRowIdError>(errors);
	}
}
