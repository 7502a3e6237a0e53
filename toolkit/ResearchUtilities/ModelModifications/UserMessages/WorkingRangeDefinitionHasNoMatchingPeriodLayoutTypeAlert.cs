/*
 * Alert raised when no working range definition fits the worksheet's period layout. The message
 * gives the affected row's address and names the definition type the user could add.
 */
using ResearchUtilities.Operations.Constructs;
using System;
using QuavaNix.Construct;

namespace ResearchUtilities.ModelModifications.UserMessages
{
    public class WorkingRangeDefinitionHasNoMatchingPeriodLayoutTypeAlert: Alert
    {
        private const string AlertTitle = "Working Range Definition(s) Not Added";
        public WorkingRangeDefinitionHasNoMatchingPeriodLayoutTypeAlert(StandardWorksheet standardWorksheet, int rowNumber)
            : base(AlertTitle, GetMessage(standardWorksheet, rowNumber), false)
        {

        }

        private static string GetMessage(StandardWorksheet standardWorksheet, int rowNumber)
        {
            var defaultPeriodType = standardWorksheet.ColumnManager.PeriodLayout;

            // Only the three listed layouts map to a type name; any other layout throws
            // ArgumentOutOfRangeException while the message is being built, so the alert is never
            // created.
            var layoutType = defaultPeriodType switch
            {
                QuavaNix.ColumnManagement.Constants.PeriodLayout.QuarterlyCalendarYear => "DefaultQFY",
                QuavaNix.ColumnManagement.Constants.PeriodLayout.HalfyearlyCalendarYear => "DefaultHFY",
                QuavaNix.ColumnManagement.Constants.PeriodLayout.QuarterlyHalfYear => "DefaultQHFY",
                _ => throw new ArgumentOutOfRangeException(),
            };

            // The prefix is the address of the entire row containing the cell at rowNumber, column
            // 1, so the user can find the offending row.
            return $"{standardWorksheet.Worksheet.GetCell(rowNumber, 1).EntireRow.GetAddress(true, true, false, true)}: There is no working range definition matches this workbook's period layout. If needed, please add working range definitions for Default and/or {layoutType} type(s)";
        }
    }
}
