namespace ResearchUtilities.ModelModifications.RowInsertionAndModification
{
    /// <summary>Whether a row is placed above or below its anchor row.</summary>
    public enum AnchorType
    {
        Above,
        Below
    }
}
