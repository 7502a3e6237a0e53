/*
 * Builds a name for a row outside the standard categories. It has no row type or row ID, and
 * asking for either throws NotSupportedException.
 */
using System;
using GardaNia;
using QuavaNix.Construct;
using ResearchUtilities.StandardWorksheetRows.Constructs;
using XlInterface;

namespace ResearchUtilities.StandardWorksheetRows
{
    public class CustomRow : StandardWorksheetRow
    {
        public override string Identifier { get; }
        public override StandardWorksheetRowType RowType => throw new NotSupportedException();

        public CustomRow(IRange rowRange, StandardWorksheet standardWorksheet) :
            base(rowRange, standardWorksheet)
        {
        }

        public override string CreateZRowNameStructure(LanvoraNames.SectionHeader sectionHeader = null)
        {
            // Uses the literal "a_" prefix and the bare row convention, not
            // CompanySpecificNamePrefix or Identifier. With convention "R_" the result is
            // "a_ABC_R__Title".
            return string.Format("{0}{2}{1}{3}{1}{4}",
            "a_",
            CompanySpecificNamesSeparator,
            Csin,
            WorksheetSpecificRowConvention,
            TrimRowTitle());
        }

        public override RowId CreateRowIdNameStructure()
        {
            throw new NotSupportedException();
        }
    }
}
