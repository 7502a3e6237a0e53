/*
 * Sorts each candidate source-file value for a cell into matching, non-matching or indeterminate,
 * according to whether the reference values in the same line's table portion carry a percent sign.
 * It first resolves the relative-period cell and the previous-period cell for the tested cell,
 * then groups the candidates by source line. For each line that is part of a table, it finds the
 * values that match those period cells and sit in a table column. Candidates that have a column
 * index and share the references' percent sign match; the rest of the line does not.
 */
using System.Collections.Generic;
using System.Linq;
using SourceFileManagement.ModelContextConstructs;
using SourceFileManagement.SourceFiles;
using XlInterface;

namespace FunctionsMapperCore.CheckingFilters
{
	/// <summary>
	/// Filter that checks whether the line in the appropriate table column has a percent sign.
	/// </summary>
    public class PercentFormatInTableFilter : IValuesFilter
    {
		/// <summary>
		/// Used only to resolve the relative-period and previous-period cells for the tested cell.
		/// </summary>
		private IModelContext modelContext;
		
        public PercentFormatInTableFilter(IModelContext modelContext)
        {
            this.modelContext = modelContext;
        }

        public string Name => "Percent Format in Table Filter";

		public CheckingFilterResult Filter(List<SourceFileTableValue> valuesToFilter, QuavaNix.Construct.IndexedCell cellToTest)
		{
			CheckingFilterResult result = new CheckingFilterResult(this.Name, valuesToFilter, cellToTest);

			IRange sameLineRelPrdClm = Utilities.GetSameLineInFilingRelativePeriodCell(modelContext, cellToTest.Cell);
			IRange previousPeriodColumn = Utilities.GetPreviousPeriodCell(modelContext, cellToTest.Cell);
			// The filter stops only when both cells are missing; if just one resolves, both are
			// still passed on to the line lookup, one of them null.
			if (sameLineRelPrdClm == null && previousPeriodColumn == null)
			{
				valuesToFilter.ForEach(v => result.AddOrOverwriteIndeterminateValue(v, "Cannot determine the relative period cell or the previous period cell for period to test: " + cellToTest.Period.Identifier));
				return result;
			}

			// Each line is judged on its own reference values, so the verdict for one line never
			// depends on another line.
			foreach(var groupByLine in valuesToFilter.GroupBy(v => v.SourceFileLine))
			{
				if (!groupByLine.Key.IsPartOfTable())
				{
					groupByLine.ToList().ForEach(v => result.AddOrOverwriteIndeterminateValue(v, "No value in this line was parsed as being part of a table."));
					continue;
				}

				// Get matching value at sameLinerelPeriod cell and at previous period cell
				var tableValuesInLine = Utilities.GetValuesInLineThatMatchValuesInPeriod(groupByLine.Key, sameLineRelPrdClm, previousPeriodColumn)
					.Where(v => v.GetValueColumnIndex() != null).ToList();

				if (tableValuesInLine.Count == 0)
				{
					groupByLine.ToList().ForEach(v => result.AddOrOverwriteIndeterminateValue(v, "Could not execute filter because neither the relative period value or the previous period value was found within the table portion of the line."));
				}
				else
				{
					// Example: if both references in a line show "%", a candidate "12%" in a
					// column matches, while "12" or a "12%" with no column index does not.
					if (tableValuesInLine.All(v => v.HasPercentageSign))
					{
						// Filter success - has percentage sign
						groupByLine.Where(v => v.HasPercentageSign && v.GetValueColumnIndex() != null).ToList().ForEach(v => result.AddOrOverwriteMatchingValue(v, $"The relative/previous period value had a percent sign and is in a table column."));
						groupByLine.Where(v => !v.HasPercentageSign || v.GetValueColumnIndex() == null).ToList().ForEach(v => result.AddOrOverwriteNonMatchingValue(v, $"The relative/previous period value had a percent sign and is in a table column."));
					}
					else if (tableValuesInLine.All(v => !v.HasPercentageSign))
					{
						// Filter success - does not have percentage sign
						groupByLine.Where(v => !v.HasPercentageSign && v.GetValueColumnIndex() != null).ToList().ForEach(v => result.AddOrOverwriteMatchingValue(v, $"The relative/previous period value did not have a percent sign and is in a table column."));
						groupByLine.Where(v => v.HasPercentageSign || v.GetValueColumnIndex() == null).ToList().ForEach(v => result.AddOrOverwriteNonMatchingValue(v, $"The relative/previous period value did not have a percent sign and is in a table column."));
					}
					else
					{
						// Here at least one reference has a sign and another lacks it, so the
						// whole line stays undecided.
						groupByLine.ToList().ForEach(v => result.AddOrOverwriteIndeterminateValue(v, "Could not execute filter because multiple relative/previous period values were found within the table portion of the line with inconsistent percentage signs."));
					}
				}
			}

			return result;
		}
	}
}
