/*
 * The kinds of row a standard worksheet can hold.
 */
namespace ResearchUtilities.StandardWorksheetRows.Constructs
{
    public enum StandardWorksheetRowType
    {
        Blank,
        Check,
        Data,
        SectionHeader,
        SubsectionHeader,
        Unstructured
    }
}
