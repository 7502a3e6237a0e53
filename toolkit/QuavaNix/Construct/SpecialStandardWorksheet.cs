/*
 * Adjusts StandardWorksheet layout lookups for workbooks whose template version is below 7.6.0.0.
 * For those, the first working column is fixed at 3, and the first working row and the last column
 * are found from the row of the named column-header range. Newer templates defer to the base
 * behaviour.
 */
using QuavaNix.MiscUtilities;
using XlInterface;

namespace QuavaNix.Construct
{
    public abstract class SpecialStandardWorksheet : StandardWorksheet
    {
        private const string TemplateVersionWhenWsNamesIntroduced = "7.6.0.0";
        private int? firstWorkingRangeRowNumber = null;
        private int? lastColumnNumber = null;

        protected readonly bool ExpectWsNames;

        public SpecialStandardWorksheet (LanvoraWorkbook lanvoraWorkbook, string worksheetName) : base(lanvoraWorkbook, worksheetName)
        {
            // Assigned only after the base constructor returns, so any override here that is
            // reached during base construction sees false.
            ExpectWsNames = VersionTools.IsWorkbookTemplateVersionGreaterThanEqualTo(lanvoraWorkbook, TemplateVersionWhenWsNamesIntroduced);
        }
        public SpecialStandardWorksheet (LanvoraWorkbook lanvoraWorkbook, IWorksheet worksheet) : base(lanvoraWorkbook, worksheet)
        {
            ExpectWsNames = VersionTools.IsWorkbookTemplateVersionGreaterThanEqualTo(lanvoraWorkbook, TemplateVersionWhenWsNamesIntroduced);
        }

        public override int FirstWorkingColumnNumber
        {
            get
            {
                if (!ExpectWsNames)
                {
                    return 3;
                }
                return base.FirstWorkingColumnNumber;
            }
        }

        public override int FirstWorkingRangeRowNumber
        {
            get
            {
                if (ExpectWsNames)
                {
                    return base.FirstWorkingRangeRowNumber;
                }
                if (!firstWorkingRangeRowNumber.HasValue)
                {
                    // Cached on first read and never refreshed; a header range on row 4 gives 5.
                    firstWorkingRangeRowNumber = Worksheet.Workbook.GetRangeByName(ColumnHeaderName).Row + 1;
                }
                return firstWorkingRangeRowNumber.Value;
            }
        }

        public override int GetLastColumnNumber (bool recalculate = false)
        {
            if (ExpectWsNames)
            {
                return base.GetLastColumnNumber(recalculate);
            }
            // Unlike the first-row cache, this one is rebuilt whenever recalculate is true.
            if (!lastColumnNumber.HasValue || recalculate)
            {
                lastColumnNumber = Worksheet.GetLastColumnNumber(Worksheet.Workbook.GetRangeByName(ColumnHeaderName).Row);
            }
            return lastColumnNumber.Value;
        }

        public override IRange GetLastWorkingRow()
        {
            // Applies to both template ages: with no last-row name, the sheet's last used row is
            // returned.
            if (LastWorkingRowName == null)
            {
                return Worksheet.GetLastRow();
            }
            return Worksheet.Workbook.GetRangeByName(LastWorkingRowName);
        }
    }
}
