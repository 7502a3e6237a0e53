namespace FunctionsMapper.Constructs.XmlStore {
    /// <summary>
    /// A custom worksheet row mapped to a model row: where the output went, its value and the scale it was divided by.
    /// </summary>
    public class MappedFunctionData {
        public string RowName { get; set; }
        public MappedColumn OutputColumn { get; set; }
        /// <summary>
        /// Compared exactly with the cell's constant value to decide whether the saved mapping
        /// still holds.
        /// </summary>
        public decimal OutputValue { get; set; }
        /// <summary>
        /// Reused as the scale of the restored function.
        /// </summary>
        public decimal Scale { get; set; }
    }
}
