using System.Collections.Generic;

namespace FunctionsMapper.Constructs {
    /// <summary>
    /// The model row chosen for a custom worksheet row, with all the results found for the row and those of the chosen model row.
    /// </summary>
    public class IntermediateMappingForRow {
        /// <summary>
        /// A null RowName marks a row with no chosen model row. When RowName is set, the scale is
        /// read from the first entry of BestValidMappedResults.
        /// </summary>
        public IntermediateMappingForRow(string rowName, string libraryWideName, List<MappedFunctionResult> initialMappedResults, List<MappedFunctionResult> bestValidMappedResults) {
            RowName = rowName;
            LibraryWideName = libraryWideName;
            InitialMappedResults = initialMappedResults;
            BestValidMappedResults = bestValidMappedResults;
        }

        public string RowName { get; }
        public string LibraryWideName { get; }
        public List<MappedFunctionResult> InitialMappedResults { get; }
        public List<MappedFunctionResult> BestValidMappedResults { get; }
    }
}
