using FunctionsMapperCore;
using QuavaNix.Construct;
using SourceFileManagement.SourceFiles;
using XlInterface;

namespace FunctionsMapper.Constructs {
    /// <summary>
    /// A model cell whose value was found in a custom worksheet's column for a tested period.
    /// </summary>
    public class MappedFunctionResult {
        public SourceFileValueMatch SourceFileValueMatch { get; set; }
        public string TestedPeriod { get; set; }
        /// <summary>
        /// The distinct columns of the initial results become a row's successfully back-tested
        /// columns.
        /// </summary>
        public int TestedPeriodColumn { get; set; }
        public string LanvoraModelValue { get; set; }
        public IRange LanvoraModelCell { get; set; }
        public string RowName { get; set; }
        public StandardWorksheet StandardWorksheet { get; set; }
        /// <summary>
        /// Passed with the model cell and worksheet to work out the scale of the function.
        /// </summary>
        public NumberRepresentationFactor Nrf { get; set; }
    }
}
