namespace ResearchUtilities.ModelModifications.RowInsertionAndModification
{
    /// <summary>The name of a row a model modification adds or modifies; temporary names ("temp_…") are replaced once the row is placed.</summary>
    public class ModelModificationRowIdentifier
    {
        public ModelModificationRowIdentifier(string rowName, bool isTemporaryName)
        {
            RowName = rowName;
            IsTemporaryName = isTemporaryName;
        }

        public ModelModificationRowIdentifier()
        {
        }

        public string RowName { get; set; }
        public bool IsTemporaryName { get; set; }
    }
}
