/*
 * Fills report dates, is-latest flags and applicable periods of guidance tables, for all tables or
 * one, and gives the first table's period ends.
 */
using System.Collections.Generic;
using ResearchUtilities.GuidanceBottomTable.Constructs;

namespace ResearchUtilities.GuidanceBottomTable.GuidanceTableModifier
{
    public interface IGuidanceTableModifier
    {
        void Initiate();

        void FillInReportDate();

        void FillInIsLatest();

        void FillInApplicablePeriods();

        void FillInApplicablePeriods(IGuidanceTable table);

        List<PeriodEnds> GetFirstTablePeriodEnds();
    }
}
