/*
 * Checks each defined name beginning with "y_" on the standard worksheets of a workbook.
 * CheckRowId first parses the identifier as a RowId and records the exception message if that
 * fails. A name that parses is compared with the row ID structure rebuilt from the row it refers
 * to, and all differences in CSIN or Type go into one error for that name. Errors gather in the
 * instance's list, and CheckWorkbook returns a result holding a copy of it.
 */
using QuavaNix;
using QuavaNix.Construct;
using ResearchUtilities.StandardWorksheetRows.Constructs;
using ResearchUtilities.StandardWorksheetRows.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using XlInterface;

namespace ResearchUtilities.StandardWorksheetRows.CheckRowIdSyntax
{
	public class RowIdSyntaxChecker
	{
		private readonly LanvoraWorkbook lanvoraWorkbook;
		private readonly List<IRowIdError> rowIdErrors;

		public RowIdSyntaxChecker(LanvoraWorkbook lanvoraWorkbook)
		{
			this.lanvoraWorkbook = lanvoraWorkbook;
			this.rowIdErrors = new List<IRowIdError>();
		}

		public RowIdCheckerResult CheckWorkbook()
		{
			foreach (var worksheet in this.lanvoraWorkbook.GetExistingLanvoraWorksheets())
			{
				if (worksheet is StandardWorksheet standardWorksheet)
				{
					standardWorksheet.WorksheetNamesManager.AllNames
						.Select(kvp => kvp.Value)
						.Where(n => n.Identifier.StartsWith("y_"))
						.ToList()
						.ForEach(n => CheckRowId(n, standardWorksheet));
				}
			}

			var rowIdCheckerResults = new RowIdCheckerResult(this.rowIdErrors);
			return rowIdCheckerResults; 
		}

		private void CheckRowId(IName rowIdName, StandardWorksheet worksheet)
		{
			// Stays null when parsing throws, which skips the comparison below.
			RowId? rowId = null;
			try
			{
				rowId = new RowId(rowIdName.Identifier);
			}
			catch (RowIdException e)
			{
				this.rowIdErrors.Add(new RowIdSyntaxError(rowIdName, e.Message));
			}
			
			if (rowId.HasValue)
			{
				var actualRowIdName = RowIdentifier.IdentifyAndCreateStandardWorksheetRow(rowIdName.RefersToRange, worksheet).CreateRowIdNameStructure();
				var errorsForThisRow = GetRowIdEquivalencyErrors(rowId.Value, actualRowIdName);
				if(errorsForThisRow.Any())
					this.rowIdErrors.Add(new RowIdSyntaxError(rowIdName, errorsForThisRow));
			}
		}

		/// <summary>
		/// The parsed name is passed as actualRowId and the rebuilt one as comparisonRowId, so a
		/// name with CSIN A on a row yielding B reports "Actual: 'A'. Expected: 'B'."
		/// </summary>
		private List<string> GetRowIdEquivalencyErrors(RowId actualRowId, RowId comparisonRowId)
		{
			var errors = new List<string>();
			if (actualRowId.Csin != comparisonRowId.Csin)
				errors.Add("Row ID CSIN is different than expected. Actual: '" + actualRowId.Csin + "'. Expected: '" + comparisonRowId.Csin + "'.");
			if (actualRowId.Type != comparisonRowId.Type)
				errors.Add("Row ID Type is different than expected. Actual: '" + actualRowId.Type + "'. Expected: '" + comparisonRowId.Type + "'.");
			return errors;
		}
	}
}
