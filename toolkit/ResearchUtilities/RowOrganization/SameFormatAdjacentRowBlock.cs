/*
 * Holds a run of consecutive rows in one adjacent block that share a format, keeping the indent
 * level and number format of the run's first row.
 */
using System.Collections.Generic;
using System.Linq;

namespace ResearchUtilities.RowOrganization
{
    public class SameFormatAdjacentRowBlock
    {
        public SameFormatAdjacentRowBlock(AdjacentRowBlock parentBlock, List<RowOrganizationProperties> rowsInSameBlockWithSameFormat)
        {
            ParentBlock = parentBlock;
            Rows = rowsInSameBlockWithSameFormat.Select(r => new WorksheetRow(r.Row, r.WorksheetName)).ToList();
            // First throws on an empty list, and AddRow leaves these two values unchanged.
            IndentLevel = rowsInSameBlockWithSameFormat.First().IndentLevel;
            NumberFormat = rowsInSameBlockWithSameFormat.First().MrpNumberFormat;
        }
        
        public AdjacentRowBlock ParentBlock { get; set; }
        public List<WorksheetRow> Rows { get; set; }
        public int IndentLevel { get; set; }
        public string NumberFormat { get; set; }

        internal void AddRow(int row, string worksheetName)
        {
            Rows.Add(new WorksheetRow(row, worksheetName));
        }
    }
}
