using System.Collections.Generic;
using FunctionsMapperCore;
using FunctionsMapperCore.CheckingFilters;
using QuavaNix.Construct;
using SourceFileManagement;
using SourceFileManagement.ModelContextConstructs;

namespace FunctionsMapper.Constructs {
    /// <summary>
    /// The values generated for a model cell from a custom worksheet's table.
    /// </summary>
    public class MappedGeneratedValue : GeneratedValue {
        /// <summary>
        /// Adds no behaviour; every argument goes unchanged to GeneratedValue.
        /// </summary>
        public MappedGeneratedValue(IModelContext modelContext, SourceFileManager sourceFileManager, List<GeneratorRule> generationRules, IndexedCell cellToGenerateFor)
            : base(modelContext, sourceFileManager, generationRules, cellToGenerateFor) { }
    }
}
