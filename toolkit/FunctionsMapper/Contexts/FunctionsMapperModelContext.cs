/*
 * Builds a model context whose indexed cells are the non-empty cells in the historical working
 * range of the model and standard supplemental worksheets. Each cell is wrapped as an IndexedCell
 * tied to the workbook.
 */
using System.Collections.Generic;
using System.Linq;
using XlInterface;
using QuavaNix;
using QuavaNix.Construct;
using SourceFileManagement.ModelContextConstructs;

namespace FunctionsMapper.Contexts {
    public class FunctionsMapperModelContext : ModelContext {
        private static List<IndexedCell> LoadIndexCellsToMap(LanvoraWorkbook lanvoraWorkbook) {
            return GetModelAndStandardSupplementalWorksheets(lanvoraWorkbook)
                                .SelectMany(w =>
                                                w.GetHistoricalWorkingRange()
                                                      .GetCells()
                                                      .Where(c => !c.IsEmpty())
                                                      .Select(c => new IndexedCell(c, lanvoraWorkbook)))
                                .ToList();
        }

        /// <summary>
        /// The helper is static because the cell list must exist before the base constructor runs.
        /// </summary>
        public FunctionsMapperModelContext(LanvoraWorkbook lanvoraWorkbook) : base(lanvoraWorkbook, LoadIndexCellsToMap(lanvoraWorkbook)) { }
    }
}
