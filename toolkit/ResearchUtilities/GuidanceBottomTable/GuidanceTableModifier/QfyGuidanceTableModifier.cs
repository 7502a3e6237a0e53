/*
 * Handles the quarterly layout: the quarter table is the first table, and its report dates are
 * linked into the annual table. Each quarter column's guidance applies to the next period in the
 * model's sequence, and the half-year mapping throws.
 */
using System;
using System.Collections.Generic;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using ResearchUtilities.GuidanceBottomTable.Constructs;

namespace ResearchUtilities.GuidanceBottomTable.GuidanceTableModifier
{
    public class QfyGuidanceTableModifier : BaseGuidanceTableModifier
    {
        public QfyGuidanceTableModifier(LanvoraWorkbook lanvoraWorkbook) : base(lanvoraWorkbook)
        {
        }

        protected override Period FindApplicablePeriodForQuarterTable(Period currentPeriod)
        {
            return currentPeriod.GetNextPeriod(1);
        }

        protected override Period FindApplicablePeriodForHalfYearTable(Period currentPeriod)
        {
            // This is reached only if a half-year table range exists, because
            // FillInApplicablePeriods returns early for missing tables.
            throw new NotSupportedException("QFY model does not have HY table");
        }

        protected override IGuidanceTable GetFirstTable()
        {
            return _guidanceTables.QuarterlyGuidanceTable;
        }

        protected override List<IGuidanceTable> GetRemainingTables()
        {
            return new List<IGuidanceTable>()
            {
                _guidanceTables.AnnualGuidanceTable
            };
        }
    }
}
