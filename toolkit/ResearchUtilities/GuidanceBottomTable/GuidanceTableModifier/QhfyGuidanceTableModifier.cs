/*
 * Handles the mixed quarter and half-year layout: the quarter table drives report dates for both
 * the half-year and annual tables. Quarter columns map two periods ahead. Half-year columns map
 * through the current period's AnnualPeriod, picked by the identifier text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using ResearchUtilities.GuidanceBottomTable.Constructs;
using ResearchUtilities.MiscUtilities.ExtensionMethods;

namespace ResearchUtilities.GuidanceBottomTable.GuidanceTableModifier
{
    public class QhfyGuidanceTableModifier : BaseGuidanceTableModifier
    {
        public QhfyGuidanceTableModifier(LanvoraWorkbook lanvoraWorkbook)
            : base(lanvoraWorkbook)
        {
        }

        protected override Period FindApplicablePeriodForQuarterTable(Period currentPeriod)
        {
            // Moves two steps along the model's period sequence, unlike the single step used by
            // the quarterly layout.
            return currentPeriod.GetNextPeriod(2);
        }

        /// <summary>
        /// Identifiers containing Q1 map to the next period; Q2, H1 or Q3 map to the period just
        /// before the annual period; Q4, H2 or FY map to the period after it. The lists are tested
        /// in that order with Contains, so the first match wins, and an identifier matching none
        /// throws.
        /// </summary>
        protected override Period FindApplicablePeriodForHalfYearTable(Period currentPeriod)
        {
            var itemsToFindApplicablePeriodPlusOne =
                new[] {"Q1"};
            var itemsToFindApplicablePeriodPlusTwo =
                new[] {"Q2", "H1", "Q3"};
            var itemsToFindApplicablePeriodSameYearPlusOne =
                new[] {"Q4", "H2", "FY"};

            if (itemsToFindApplicablePeriodPlusOne.Any(prefix => currentPeriod.Identifier.Contains(prefix)))
            {
                return currentPeriod.GetNextPeriod(1);
            }

            if (itemsToFindApplicablePeriodPlusTwo.Any(prefix => currentPeriod.Identifier.Contains(prefix)))
            {
                return currentPeriod.AnnualPeriod.GetPreviousPeriod(1);
            }

            if (itemsToFindApplicablePeriodSameYearPlusOne.Any(prefix => currentPeriod.Identifier.Contains(prefix)))
            {
                return currentPeriod.AnnualPeriod.GetNextPeriod(1);
            }

            throw new NotSupportedException(
                "Please make sure that the model has the current period identifiers");
        }

        protected override IGuidanceTable GetFirstTable()
        {
            return _guidanceTables.QuarterlyGuidanceTable;
        }

        protected override List<IGuidanceTable> GetRemainingTables()
        {
            return new List<IGuidanceTable>()
            {
                _guidanceTables.HalfYearGuidanceTable, _guidanceTables.AnnualGuidanceTable
            };
        }
    }
}
