/*
 * Header caption strings for the units output columns, kept as constants. The first output column
 * and the two dividers are null, so code reading these captions has to allow for null.
 */
namespace MdsRequests.MdsUnits.Constants
{
    public class ColumnHeaderTitles
    {
        public const string OutputColumnA = null;
        public const string CompanySpecificRowNames = "Company Specific Row Names";
        public const string ImpliedRowNames = "Implied Row Names";
        public const string LanvoraStandardFinancialsRowNames = "Lanvora Standard Financials Row Name";
        /// <summary>
        /// This column reuses the same caption string as the previous one, so the two columns
        /// cannot be told apart by header text.
        /// </summary>
        public const string OperatingStatsRowNames = LanvoraStandardFinancialsRowNames;
        public const string Divider1 = null;
        public const string SegmentRowNames = "Segment Row Name";
        public const string SegmentNumber = "Segment #";
        public const string SegmentType = "Segment Type";
        public const string GeographyCode = "Geography Code";
        public const string Divider2 = null;
        public const string UnitString = "Unit String";
        public const string UnitType = "Unit Type";
        public const string UnitNumerator = "Unit Numerator";
        public const string UnitDenominator = "Unit Denominator";
        public const string Scale = "Scale";
        public const string DisplayUnit = "Disaply Unit";
        /// <summary>
        /// The caption reads "Suggested Unit String", not "Unit Key", so any lookup by header text
        /// must use that wording.
        /// </summary>
        public const string UnitKey = "Suggested Unit String";
        public const string UnitGroup = "Unit Group";
        public const string InexactUnit = "Inexact";
        public const string UnitDescription = "Unit Description";
        public const string UnitSymbol = "Unit Symbol";
        public const string NumeratorUnitString = "Numerator Unit String";
        public const string DenominatorUnitString = "Denominator Unit String";
    }
}
