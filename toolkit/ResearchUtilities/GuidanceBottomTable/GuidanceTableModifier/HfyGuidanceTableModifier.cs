/*
 * Handles the half-year layout: the half-year table is the first table, whose report dates are
 * collected and then linked into the annual table. Each half-year column's guidance applies to the
 * next period in the model's sequence. The quarter mapping throws, since no quarter table is used
 * as first or remaining here.
 */
using System;
using System.Collections.Generic;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using ResearchUtilities.GuidanceBottomTable.Constructs;
using ResearchUtilities.MiscUtilities.ExtensionMethods;

namespace ResearchUtilities.GuidanceBottomTable.GuidanceTableModifier
{
    public class HfyGuidanceTableModifier : BaseGuidanceTableModifier
    {
        public HfyGuidanceTableModifier(LanvoraWorkbook lanvoraWorkbook) : base(lanvoraWorkbook)
        {
        }

        protected override Period FindApplicablePeriodForQuarterTable(Period currentPeriod)
        {
            throw new NotSupportedException("There are no quarters in HFY models.");
        }

        protected override Period FindApplicablePeriodForHalfYearTable(Period currentPeriod)
        {
            // Steps one period along the model's column sequence.
            return currentPeriod.GetNextPeriod(1);
        }

        protected override IGuidanceTable GetFirstTable()
        {
            return _guidanceTables.HalfYearGuidanceTable;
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
