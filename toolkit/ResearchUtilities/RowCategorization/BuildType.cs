/*
 * Scope of a build: the whole workbook, all but the given rows, or only the given rows.
 */
namespace ResearchUtilities.RowCategorization
{
    public enum BuildType
    {
        BuildForEntireWorkbook,
        BuildForEntireWorkbookExceptGivenRows,
        BuildForGivenRows
    }
}
