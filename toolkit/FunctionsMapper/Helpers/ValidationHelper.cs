using System.Collections.Generic;
using System.Linq;
using FunctionsMapper.Constructs;
using FunctionsMapper.Services;
using XlInterface;

namespace FunctionsMapper.Helpers
{
    /// <summary>
    /// Checks that classify worksheet rows and pick the earlier periods used for backtesting a
    /// column.
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// Checks whether the current row has more than two date headers. If it does it is a period header row, otherwise it is a metric row
        /// (in model row terms -- a metric row is a row that is not blank or a period header).
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public static (bool hasAtLeastTwoDateHeaders, List<FullIdentifiedPeriod> validPeriods) CheckIfRowIsPeriodHeaderRow(IRange row)
        {
            List<FullIdentifiedPeriod> pendingUpdatedPeriodHeaders = new List<FullIdentifiedPeriod>();

            // Collect every cell value that parses as a period
            foreach (IRange cell in row.GetCells())
            {
                if(cell.Value != null && FullIdentifiedPeriod.TryParse(cell.Value.ToString(), out FullIdentifiedPeriod newIdentifiedPeriod))
                {
                    pendingUpdatedPeriodHeaders.Add(newIdentifiedPeriod);
                }
            }

            bool hasAtLeastTwoDateHeaders = false;

            // If we cumulatively have > 2 header cells -- we have a period header row
            if (pendingUpdatedPeriodHeaders.Count() > 2)
            {
                hasAtLeastTwoDateHeaders = true;
            }

            return (hasAtLeastTwoDateHeaders, pendingUpdatedPeriodHeaders);
        }

        /// <summary>
        /// Finds the three most recent periods before the column to update, preferring periods of the same period type
        /// and backfilling with periods of other types, and returns the default backtest column for each of them.
        /// Validation passes when three columns were found.
        /// </summary>
        /// <param name="columnToUpdate"></param>
        /// <param name="columnManager"></param>
        /// <returns></returns>
        public static (bool validationPassed, List<(int column, string value)> selectedColumns) IdentifyDefaultPeriodsToBackTest(int columnToUpdate, CustomModelColumnManager columnManager, IWorksheet worksheet)
        {
            FullIdentifiedPeriod periodToUpdate = columnManager.GetPeriodByColumn(columnToUpdate);

            if (periodToUpdate == null)
            {
                return (false, new List<(int column, string value)>());
            }

            // Only periods strictly earlier than the target are kept. Sorting newest first makes
            // Take pick the most recent ones.
            List<KeyValuePair<int, FullIdentifiedPeriod>> orderedListOfPriorColumnsDescendingOrder = columnManager.ColumnToPeriodMap.Where
                                                            (kvp => kvp.Value < periodToUpdate).OrderByDescending(kvp => kvp.Value).ToList();

            // Columns sharing the same formatted period form one group, so a period repeated
            // across columns counts once. GroupBy keeps the newest-first order of first
            // appearance.
            List<IGrouping<string, KeyValuePair<int, FullIdentifiedPeriod>>> defaultInputPeriodGroups = orderedListOfPriorColumnsDescendingOrder.Where
                                                                                         (p => p.Value.PeriodType == periodToUpdate.PeriodType).GroupBy
                                                                                         (kvp => kvp.Value.LanvoraFormatPeriod).Take(3)
                                                                                         .ToList();

            // If we found less than 3 periods of the same type -- backfill using the next most recent periods of other types
            if (defaultInputPeriodGroups.Count < 3)
            {
                // Other-type groups are appended after the same-type groups, so the list is not in
                // overall date order. For example, two same-type groups leave room for one
                // other-type group.
                defaultInputPeriodGroups.AddRange(orderedListOfPriorColumnsDescendingOrder.Where(p => p.Value.PeriodType != periodToUpdate.PeriodType)
                                .GroupBy(kvp => kvp.Value.LanvoraFormatPeriod).Take(3 - 
                                defaultInputPeriodGroups.Count()));
            }

            List<(int column, string value)> selectedColumns = defaultInputPeriodGroups.Select(c => FunctionsMapperHelper.GetDefaultBacktestColumnFromPeriodGroup(c, worksheet)).ToList();

            // At most three groups are selected, so this passes only when exactly three were
            // found.
            return (selectedColumns.Count() >= 3, selectedColumns);
        }

        /// <summary>
        /// Unlike IdentifyDefaultPeriodsToBackTest, this has no limit of three and no backfill from
        /// other period types. It returns every earlier same-type period, newest first, or an empty
        /// list when the column has no period.
        /// </summary>
        public static List<(int column, string value)> IdentifyAllPotentialBackTestPeriods(int columnToUpdate, CustomModelColumnManager columnManager, IWorksheet worksheet)
        {
            FullIdentifiedPeriod periodToUpdate = columnManager.GetPeriodByColumn(columnToUpdate);

            if (periodToUpdate == null)
            {
                return new List<(int column, string value)>();
            }

            List<IGrouping<string, KeyValuePair<int, FullIdentifiedPeriod>>> defaultInputPeriodGroups =
                                columnManager.ColumnToPeriodMap.Where(kvp => kvp.Value < periodToUpdate)
                                                               .OrderByDescending(kvp => kvp.Value).ToList()
                                                               .Where(p => p.Value.PeriodType == periodToUpdate.PeriodType)
                                                               .GroupBy(kvp => kvp.Value.LanvoraFormatPeriod).ToList();

            List<(int column, string value)> selectedColumns = defaultInputPeriodGroups.Select(c => FunctionsMapperHelper.GetDefaultBacktestColumnFromPeriodGroup(c, worksheet)).ToList();

            return selectedColumns;
        }
    }
}
