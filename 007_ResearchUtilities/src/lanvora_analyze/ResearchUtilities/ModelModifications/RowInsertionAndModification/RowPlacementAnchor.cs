namespace ResearchUtilities.ModelModifications.RowInsertionAndModification
{
    /// <summary>The named row a row is placed against, and on which side; equal to another with the same name and side.</summary>
    public record RowPlacementAnchor(string AnchorName, AnchorType AnchorType);
}
