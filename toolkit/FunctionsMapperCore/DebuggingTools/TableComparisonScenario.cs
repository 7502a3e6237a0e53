/*
 * Named cases from comparing a table's subheaders and row descriptions.
 */
namespace FunctionsMapperCore.DebuggingTools
{
    public enum TableComparisonScenario
    {
        NoMatchingSubheader,
        MultipleMatchingRowDescriptions,
        NoMatchingRowDescriptions
    }
}
