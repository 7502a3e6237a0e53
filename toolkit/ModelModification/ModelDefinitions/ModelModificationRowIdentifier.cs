namespace ModelModification.ModelDefinitions
{
    /// <summary>
    /// The name of a row a model modification adds or changes.
    /// </summary>
    public class ModelModificationRowIdentifier
    {
        public ModelModificationRowIdentifier(string rowName, bool rowNameIsTemporary)
        {
            RowName = rowName;
            RowNameIsTemporary = rowNameIsTemporary;
        }

        /// <summary>
        /// Leaves RowName null until it is assigned.
        /// </summary>
        public ModelModificationRowIdentifier() {}

        public string RowName { get; set; }

        /// <summary>
        /// A temporary name (temp_...) is replaced by the row's real name once the row is added.
        /// </summary>
        public bool RowNameIsTemporary { get; set; }
    }
}
