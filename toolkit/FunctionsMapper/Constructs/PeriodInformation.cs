namespace FunctionsMapper.Constructs {
    /// <summary>
    /// A period to map and the worksheet column (letter) its functions go in.
    /// </summary>
    public class PeriodInformation {
        public string Period { get; set; }
        /// <summary>
        /// Null when no column on the worksheet was found for the period.
        /// </summary>
        public string ColumnToGenerateFunctionsIn { get; set; }
    }
}
