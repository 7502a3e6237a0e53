using Newtonsoft.Json;
using Serilog;
using SourceFileManagement.Helpers;
using SourceFileManagement.SourceFiles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceFileManagement.TableGenerator.Constructs
{
    /// <summary>
    /// A table found in a source file, made of cell blocks whose rows and columns are counted from
    /// 1. Its derived data is computed lazily and cached.
    /// </summary>
    public class TableBlock : BaseBlock
    {
        /// <summary>
        /// The caches are left out of JSON and are built on first use.
        /// </summary>
        [JsonIgnore]
        private Lazy<List<int>> valueColumnIndexes;

        [JsonIgnore]
        private Lazy<int> lastHeaderRow;

        [JsonIgnore]
        internal Dictionary<int, List<int>> RowToAdjacentSubheaderRowMap;

        [JsonIgnore]
        internal Dictionary<int, List<TemporalText>> RowToTemporalSubheaderRowMap;

        [JsonIgnore]
        internal List<int> AllSubheaderRows;

        [JsonIgnore]
        private Lazy<TableShape> tableShape;

        public int? TableIndex { get; set; }

        public IList<CellBlock> CellBlocks { get; set; }

        public IList<string> TitleAboveTable { get; set; }

        [JsonIgnore]
        public Dictionary<string, int> MatchedSectionHeaders { get; } = new Dictionary<string, int>();

        [JsonIgnore]
        internal string FilingPeriod;

        public TableShape GetTableShape()
        {
            // Built on the first call and never rebuilt. TableShape takes the filing period from
            // mapped values, so a first call before mapping leaves that period unset.
            if (this.tableShape == null)
            {
                this.tableShape = new Lazy<TableShape>(() => new TableShape(this));
            }

            return this.tableShape.Value;
        }

        /// <summary>
        /// Columns after the first whose headers hold a parsed year, or else the count-based
        /// fallback; computed once.
        /// </summary>
        public List<int> ValueColumnIndexes()
        {
            if (this.valueColumnIndexes == null)
            {
                this.valueColumnIndexes = new Lazy<List<int>>(this.FillValueColumnIndexes);
            }

            return this.valueColumnIndexes.Value;
        }

        /// <summary>
        /// The highest row holding a header cell, or 0 when there is none; computed once.
        /// </summary>
        public int GetLastHeaderRow()
        {
            if (this.lastHeaderRow == null)
            {
                this.lastHeaderRow = new Lazy<int>(this.FindLastHeaderRow);
            }

            return this.lastHeaderRow.Value;
        }

        public IEnumerable<CellBlock> CellsInRow(int rowIndex)
        {
            return this.CellBlocks.Where(c => c.RowIndex == rowIndex);
        }

        public IEnumerable<CellBlock> CellsInColumn(int columnIndex)
        {
            return this.CellBlocks.Where(c => c.ColumnIndex == columnIndex);
        }

        /// <summary>
        /// Gets the text from the cells at the row of the cell, filtering out any
        /// non alphanumeric characters
        /// </summary>
        public string GetFilteredRowText(int rowIndex)
        {
            // Cell texts are joined without separators before filtering.
            string rowText = string.Concat(this.CellsInRow(rowIndex).Select(c => c.Text));
            return SourceFileLine.FilteredLineRegex.Replace(rowText, string.Empty);
        }

        /// <summary>
        /// Returns all the sub header lines nearest to the current cell that are directly along the
        /// parents line, such that the LOWEST item in the list is the most immediate header align
        /// directly above the current row.
        ///
        /// NOTE: This method only works if it is true that all those rows have a column correspondnace to this row.
        /// </summary>
        public List<int> GetNearestAdjacentSubHeaderRowsAssociatedWithRow(int rowIndex)
        {
            if (this.RowToAdjacentSubheaderRowMap == null)
            {
                this.RowToAdjacentSubheaderRowMap = new Dictionary<int, List<int>>();
            }

            if (this.RowToAdjacentSubheaderRowMap.ContainsKey(rowIndex))
            {
                return this.RowToAdjacentSubheaderRowMap[rowIndex];
            }

            List<int> orderedSubheaderRowsAboveArgs = this.GetSubheaderRows().Where(r => r < rowIndex)
                                                    .OrderByDescending(r => r).ToList();

            // Rows with no subheader above them cache an empty list.
            if (orderedSubheaderRowsAboveArgs == null || orderedSubheaderRowsAboveArgs.Count() == 0)
            {
                this.RowToAdjacentSubheaderRowMap.Add(rowIndex, new List<int>());
                return new List<int>();
            }

            // We are assuming that all of these rows will be connected rows and just finding the situation
            // where a non-connected one is included
            int nextRowIndex = orderedSubheaderRowsAboveArgs.FirstOrDefault();
            // Walks down from the nearest subheader and stops at the first gap. For example,
            // subheaders 7, 6 and 4 above row 9 give 7 and 6.
            var subHeaderRows = new List<int>();
            foreach (var r in orderedSubheaderRowsAboveArgs)
            {
                if (nextRowIndex != r)
                {
                    break;
                }

                subHeaderRows.Add(r);
                nextRowIndex--;
            }

            this.RowToAdjacentSubheaderRowMap.Add(rowIndex, subHeaderRows);
            return subHeaderRows;
        }

        public List<TemporalText> GetNearestTemporalSubHeaderAssociatedWithRow(int rowIndex)
        {
            if (this.RowToTemporalSubheaderRowMap == null)
            {
                this.RowToTemporalSubheaderRowMap = new Dictionary<int, List<TemporalText>>();
            }

            if (this.RowToTemporalSubheaderRowMap.ContainsKey(rowIndex))
            {
                return this.RowToTemporalSubheaderRowMap[rowIndex];
            }

            // Get temporal texts within col1
            HashSet<int> allSubheaderRowsAboveRowIndex = new HashSet<int>(this.GetSubheaderRows().Where(r => r < rowIndex));
            // Only first-column temporal texts in subheader rows above the row count here.
            // TemporalNonHeaders runs from the bottom row up, so the first entry is the nearest
            // one above.
            List<(int rowIndex, TemporalText temporalText)> col1TemporalNonHeaderList = this.GetTableShape().TemporalNonHeaders[1].Where(r => allSubheaderRowsAboveRowIndex.Contains(r.RowIndex)).ToList();

            // This empty result is not cached, so it is computed again on every call.
            if (!col1TemporalNonHeaderList.Any())
            {
                return new List<TemporalText>();
            }

            // Get the closest temporal subheader
            var firstTemporalSubHeader = col1TemporalNonHeaderList.First();

            List<TemporalText> temporalSubHeaders = new List<TemporalText> { firstTemporalSubHeader.temporalText };
            var temporalTextSubheadersDict = col1TemporalNonHeaderList.ToDictionary(i => i.Item1, i => i.temporalText);
            // Subheaders stacked directly above the nearest temporal one add their temporal texts,
            // nearest first.
            List<int> adjacentSubHeaderRows = this.GetNearestAdjacentSubHeaderRowsAssociatedWithRow(firstTemporalSubHeader.Item1);
            temporalSubHeaders.AddRange(adjacentSubHeaderRows.Where(r => temporalTextSubheadersDict.ContainsKey(r)).Select(r => temporalTextSubheadersDict[r]));

            this.RowToTemporalSubheaderRowMap.Add(rowIndex, temporalSubHeaders);

            return temporalSubHeaders;
        }

        private List<int> GetSubheaderRows()
        {
            if (this.AllSubheaderRows != null)
            {
                return this.AllSubheaderRows;
            }

            // Subheader rows lie below the last header row, have text in the first column, and
            // have empty other cells; the list is cached on first use.
            this.AllSubheaderRows = this.CellBlocks
                .Where(c => c.RowIndex > this.GetLastHeaderRow()
                          && this.RowIsSubheader(c.RowIndex)).Where(c => c.ColumnIndex == 1 && !string.IsNullOrEmpty(c.Text))
                .Select(c => c.RowIndex).ToList();

            return this.AllSubheaderRows;
        }

        /// <summary>
        /// Checks if the all cells in rowIndex that are not in the FIRST column are empty
        /// </summary>
        private bool RowIsSubheader(int rowIndex)
        {
            // A row whose only cell is in the first column also counts, since All is true for no
            // cells.
            return this.CellBlocks.Where(c => c.RowIndex == rowIndex && c.ColumnIndex != 1)
                .All(c => string.IsNullOrEmpty(c.Text));
        }

        public List<TemporalText> GetTemporalTextsFromColumnOneHeaders()
        {
            // Throws when column 1 has no key, which happens only if row 1 has no cells and no
            // header sits in column 1.
            return this.GetTableShape().TemporalColumnHeaders[1].ToList();
        }

        #region Private methods

        private List<int> FillValueColumnIndexes()
        {
            // For now we will just assume that it is only the first column as long as there are values in the second column
            int headerColIndex = 1;
            var valueColIndexes = new List<int>();

            // The column count is taken from the first row alone.
            var firstRowCellCount = this.CellsInRow(1).Count();

            // Find all columns with value counts
            for (int i = 1; i <= firstRowCellCount; i++)
            {
                if (i <= headerColIndex)
                {
                    continue;
                }

                // TableShape adds a key for every column up to the first row's cell count, so this
                // lookup finds one.
                var temporalTexts = this.GetTableShape().TemporalColumnHeaders[i];

                // If there are any
                if (temporalTexts.SelectMany(h => h.ParsedYears).Any())
                {
                    valueColIndexes.Add(i);
                }
            }

            // Okay, (fingers crossed) at this point we should have all the the date based column indexes
            if (valueColIndexes.Any())
            {
                return valueColIndexes;
            }

            int numValueColumns = firstRowCellCount - headerColIndex;
            // Without year headers, all columns after the first count only when their number is
            // acceptable, or else the list stays empty. For example, 4 cells in row 1 give columns
            // 2 to 4 if 3 is acceptable.
            if (TableGeneratorUtilities.AcceptableNumberOfValueColumns.Contains(numValueColumns))
            {
                // Assume second to last columns are value columns
                valueColIndexes.AddRange(Enumerable.Range(headerColIndex + 1, numValueColumns).ToList());
            }

            return valueColIndexes;
        }

        /// <summary>
        /// Locates the index of the last row that is decidenly a header as identified by the
        /// custom IsHeader property of the CellBlock. If no header rows exist in this
        /// table, returns 0
        /// </summary>
        private int FindLastHeaderRow()
        {
            var headerRows = this.CellBlocks.Where(c => c.IsHeader).Select(c => c.RowIndex).ToList();
            if (!headerRows.Any())
            {
                return 0;
            }

            return headerRows.Max();
        }
        #endregion
    }
}
