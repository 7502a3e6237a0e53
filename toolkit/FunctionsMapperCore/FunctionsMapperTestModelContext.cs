/*
 * Builds the set of cells that this model context maps and passes it to the base ModelContext
 * constructor. It takes the constant cells in the historical working range of the model and
 * standard supplemental worksheets, skipping section header rows. It then adds the non-empty
 * historical cells of a fixed list of named ranges, drops duplicates and removes assumption cells.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.Construct;
using ResearchUtilities;
using ResearchUtilities.StandardWorksheetRows;
using SourceFileManagement.ModelContextConstructs;
using XlInterface;

namespace FunctionsMapperCore
{
    public class FunctionsMapperTestModelContext : ModelContext
    {
        private static List<IndexedCell> LoadIndexCellsToMap(LanvoraWorkbook lanvoraWorkbook)
        {
            var cells = ModelContext.GetModelAndStandardSupplementalWorksheets(lanvoraWorkbook)
                .SelectMany(w => w.GetHistoricalWorkingRange().GetEnumerableConstantCells()
                    .Where(c => !SectionHeaderRow.IsSectionHeaderRow(c, w, true, true))
                    .Select(c => new IndexedCell(c, lanvoraWorkbook)))
                .ToList();

            // In addition to the standard modeling workbook cells, also check the following rows
            cells.AddRange(GetDefaultFormulaRowsToCheck.Select(n => lanvoraWorkbook.Workbook.GetRangeByName(n)).Where(r => r != null).SelectMany(r => lanvoraWorkbook.Model.GetHistoricalCells(r)).Where(c => !c.IsEmpty()).Select(c => new IndexedCell(c, lanvoraWorkbook)).ToList());

            // Duplicates are judged by IndexedCell's own equality, so a cell picked up both as a
            // worksheet constant and through a named range is kept once.
            var distinctCells = cells.Distinct().ToList();
            // Assumption cells are removed only after merging, so they are excluded no matter
            // which of the two sources supplied them.
            distinctCells.RemoveAll(c => ModelContext.IsAssumptionCell(c.Cell));
            return distinctCells;
        }

        /// <summary>
        /// Returns a new list on every read, so callers can't change the names seen by later reads.
        /// </summary>
        private static List<string> GetDefaultFormulaRowsToCheck
        {
            get
            {
                return new List<string>
                {
                    //Revenue
                    "MO_RIS_REV",

                    //Net Income
                    "MO_RIS_NI_ContinOp",
                    "MO_RIS_NI_GAAP_Basic",
                    "MO_RIS_NI_GAAP_Diluted",
                    "MO_RIS_NI_NONGAAP_Diluted",

                    //EPS
                    "MO_RIS_EPS_WAB",
                    "MO_RIS_EPS_WAD",
                    "MO_RIS_EPS_WAD_Adj",

                    //Shares
                    "MO_RIS_ShareCount_WAB",
                    "MO_RIS_ShareCount_WAD",
                    "MO_RIS_ShareCount_WAD_Adj",

                    //Banks
                    "MO_NII_NIM",

                    //BVPS
                    "MO_BSS_BVPS",
                    "MO_BSS_TBVPS",
                    "MO_BSS_NAVPS",
                    "MO_BSS_ABVPS",

                    //Insurance
                    "MO_UI_UI",
                    "MO_UR_CombinedRatio"
                };
            }
        }

        public FunctionsMapperTestModelContext(LanvoraWorkbook lanvoraWorkbook) : base(lanvoraWorkbook, LoadIndexCellsToMap(lanvoraWorkbook))
        {
            
        }
    }
}
