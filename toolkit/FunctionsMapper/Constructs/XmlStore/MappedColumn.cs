namespace FunctionsMapper.Constructs.XmlStore {
    /// <summary>
    /// A period of a custom worksheet and the column it was in.
    /// </summary>
    public class MappedColumn {
        public string Period { get; set; }
        /// <summary>
        /// When null, the mapping's cell value is not checked on revalidation.
        /// </summary>
        public int? ColumnNumber { get; set; }
    }
}
