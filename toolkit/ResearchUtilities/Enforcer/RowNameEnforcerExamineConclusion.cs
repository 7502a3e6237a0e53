/*
 * Possible results of examining a row name: an action to take, or an error to raise.
 */
namespace ResearchUtilities.Enforcer;

public enum RowNameEnforcerExamineConclusion
{
    NoActionNeeded,
    RowNameShouldBeAdded,
    RowNameShouldBeDeleted,
    RowNameIsMisplaced,
    RaiseErrorNamePresentWithMultipleCandidateRows,
    RaiseErrorNameAbsentWithMultipleCandidateRows
}
