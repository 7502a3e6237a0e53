/*
 * Compile-time flags that the worksheet classes read into their Required property. Of these flags,
 * only FrontPage and Model mark a worksheet as required.
 */
namespace QuavaNix.LanvoraWorksheets
{
    public class LanvoraWorksheetRequired
    {
        #region REQUIRED WORKSHEETS
        public const bool FrontPage = true;
        public const bool Model = true;
        public const bool Guidance = false;
        public const bool SummaryPage = false;
        public const bool HistoricalPricing = false;
        public const bool UpdateLog = false;
        #endregion
        #region New Worksheets
        public const bool Drivers = false;
        #endregion

        public LanvoraWorksheetRequired()
        {
        }
    }
}
