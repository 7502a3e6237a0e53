using GardaNia;
using QuavaNix.Construct;
using QuavaNix.Constructs;
using XlInterface;

namespace QuavaNix.LanvoraWorksheets
{
    /// <summary>
    /// A worksheet added beside the standard ones that has a standard working range: its worksheet-scoped WS.WorksheetType
    /// is "Supplemental" and WS.WorkingRange.HasWorkingRange is TRUE. Its structure is read from its WS.* names.
    /// </summary>
    public class StandardSupplementalWorksheet : StandardWorksheet
    {
        public StandardSupplementalWorksheet(LanvoraWorkbook lanvoraWorkbook, IWorksheet worksheet) : base(lanvoraWorkbook, worksheet)
        {
        }

        /// <summary>
        /// Always optional, unlike the fixed worksheets, which read LanvoraWorksheetRequired.
        /// </summary>
        public override bool Required => false;

        public override string RowNameStartConvention => "SS_";

        public static bool IsStandardSupplementalWorksheet(IWorksheet worksheet)
        {
            var metadata = new LanvoraWorksheetMetadata(worksheet);
            // Both tests must pass. A Supplemental type alone is not enough. The == true
            // comparison also treats a null HasWorkingRange as false.
            return metadata.WorksheetTypes.Contains(LanvoraNames.WorksheetStructure.WorksheetTypes.Supplemental) && metadata.HasWorkingRange == true;
        }
    }
}
