/*
 * Splits a worksheet's working range into blocks of rows, section by section, and caches the block
 * for each row. LoadRowBlockCache reads each row's label indent, number format, section name and
 * boundary status, then walks each section's rows in order. Boundary rows close the current
 * AdjacentRowBlock, and runs of matching rows become its SameFormatAdjacentRowBlock children.
 * TryGetRowBlock and RowBlocksBySectionHeaderName only read these results, so LoadRowBlockCache
 * must run first.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.Construct;
using static GardaNia.LanvoraNames;
using ResearchUtilities.MiscUtilities;
using ResearchUtilities.StandardWorksheetRows;
using XlInterface;

namespace ResearchUtilities.RowOrganization
{
    public class RowOrganizer
    {
        private LanvoraWorkbook lanvoraWorkbook;
        /// <summary>
        /// Maps each non-boundary row inside a section to its same-format block; boundary rows and
        /// rows outside any section are never keys.
        /// </summary>
        private readonly Dictionary<WorksheetRow, SameFormatAdjacentRowBlock> rowBlockCache;

        public RowOrganizer(LanvoraWorkbook lanvoraWorkbook)
        {
            this.lanvoraWorkbook = lanvoraWorkbook;
            rowBlockCache = new Dictionary<WorksheetRow, SameFormatAdjacentRowBlock>();
            RowBlocksBySectionHeaderName = new Dictionary<string, List<AdjacentRowBlock>>();
        }

        /// <summary>
        /// Keeps each section's blocks in the order they were closed; calling LoadRowBlockCache
        /// again appends to these lists rather than replacing them.
        /// </summary>
        public Dictionary<string, List<AdjacentRowBlock>> RowBlocksBySectionHeaderName { get; }

        public SameFormatAdjacentRowBlock TryGetRowBlock(int row, string worksheetName)
        {
            // Yields null for boundary rows, rows with no section, and any row before
            // LoadRowBlockCache has run.
            if(!rowBlockCache.TryGetValue(new WorksheetRow(row, worksheetName), out SameFormatAdjacentRowBlock adjacentRowBlock))
            {
                return null;
            }

            return adjacentRowBlock;
        }

        public void LoadRowBlockCache(StandardWorksheet standardWorksheet)
        {
            var sectionHeaderCache = new SectionHeaderUpdater().GetSectionHeadersForRows(standardWorksheet, true);
            // GroupBy keeps sections in order of first appearance and rows in sheet order within
            // each, and the block walk below depends on that order.
            var groupedRows = standardWorksheet.GetEntireWorkingRange(false).EnumerableRows.Select(r => 
                    GetRowProperties(r, standardWorksheet, sectionHeaderCache))
                    .ToList()
                    .GroupBy(r => r.SectionHeaderName);

            foreach(var sectionRowProperties in groupedRows)
            {
                // Only look at rows within sections.
                if(string.IsNullOrEmpty(sectionRowProperties.Key))
                {
                    continue;
                }

                var adjacentRowBlock = new AdjacentRowBlock(sectionRowProperties.Key);
                SameFormatAdjacentRowBlock sameFormatAdjacentRowBlock = null;
                foreach(var rowProperties in sectionRowProperties)
                {
                    // A boundary closes the block even when it holds no rows, so two consecutive
                    // boundaries register an empty AdjacentRowBlock.
                    if(rowProperties.IsBoundaryRow)
                    {
                        // Put the row block in the dictionary now that all rows in the block have been added.
                        if(!RowBlocksBySectionHeaderName.ContainsKey(adjacentRowBlock.SectionHeaderName))
                        {
                            RowBlocksBySectionHeaderName[adjacentRowBlock.SectionHeaderName] = new List<AdjacentRowBlock> { adjacentRowBlock };
                        }
                        else
                        {
                            RowBlocksBySectionHeaderName[adjacentRowBlock.SectionHeaderName].Add(adjacentRowBlock);
                        }

                        // Resetting here stops a format run from carrying across a boundary, even
                        // when the formats on both sides match.
                        sameFormatAdjacentRowBlock = null;
                        adjacentRowBlock = new AdjacentRowBlock(sectionRowProperties.Key);
                    }
                    else
                    {
                        // If the same format adjacent row block hasn't been created yet or the current row's format doesn't match the last row, we're starting a new same format
                        // adjacent row block.
                        if(sameFormatAdjacentRowBlock == null || rowProperties.IsSameFormat(sameFormatAdjacentRowBlock) == false)
                        {
                            // For example, if row 11 matches row 10's block but row 12 does not,
                            // rows 10-11 share one block and row 12 starts a second child of the
                            // same AdjacentRowBlock.
                            sameFormatAdjacentRowBlock = new SameFormatAdjacentRowBlock(adjacentRowBlock, new List<RowOrganizationProperties> { rowProperties });
                            adjacentRowBlock.AddChildBlock(sameFormatAdjacentRowBlock);
                        }
                        else
                        {
                            sameFormatAdjacentRowBlock.AddRow(rowProperties.Row, rowProperties.WorksheetName);
                        }

                        // Entries point at the shared block object, so rows added to it later show
                        // up through earlier rows' entries too.
                        rowBlockCache[new WorksheetRow(rowProperties.Row, rowProperties.WorksheetName)] = sameFormatAdjacentRowBlock;
                    }
                }

                // Put the final row block in the dictionary if it has rows that were not closed by a boundary row.
                if(sameFormatAdjacentRowBlock != null)
                {
                    // Without this, rows after a section's last boundary would be lost; a trailing
                    // boundary leaves the variable null, so nothing is added twice.
                    if(!RowBlocksBySectionHeaderName.ContainsKey(adjacentRowBlock.SectionHeaderName))
                    {
                        RowBlocksBySectionHeaderName[adjacentRowBlock.SectionHeaderName] = new List<AdjacentRowBlock> { adjacentRowBlock };
                    }
                    else
                    {
                        RowBlocksBySectionHeaderName[adjacentRowBlock.SectionHeaderName].Add(adjacentRowBlock);
                    }
                }
            }
        }

        private RowOrganizationProperties GetRowProperties(IRange row, StandardWorksheet standardWorksheet, Dictionary<int, SectionHeader> sectionHeaderCache)
        {
            // The indent level and the emptiness check come from column 1; the number format comes
            // from the MrqColumnNumber column and is null when that cell has none.
            var labelCell = row.ChangeColumns(1);
            var mrpCell = row.ChangeColumns(lanvoraWorkbook.Meta.MrqColumnNumber);
            var rowSectionHeaderName = sectionHeaderCache.TryGetValue(row.Row, out SectionHeader sectionHeader) ? sectionHeader.Name : null;
            // A section header row or a row with an empty label splits blocks.
            var isBoundaryRow = SectionHeaderRow.IsSectionHeaderRow(row, standardWorksheet, true, true) || labelCell.IsEmpty();
            // The cast throws InvalidCastException if the worksheet is not a LanvoraWorksheet.
            return new RowOrganizationProperties(row.Row, ((LanvoraWorksheet)standardWorksheet).Name, rowSectionHeaderName, labelCell.IndentLevel, mrpCell.NumberFormat?.ToString(), isBoundaryRow);
        }
    }
}
