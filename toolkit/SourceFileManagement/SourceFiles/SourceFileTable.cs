using System;
using System.Collections.Generic;
using System.Linq;
using IntervalTree;

namespace SourceFileManagement.SourceFiles
{
    /// <summary>
    /// The value parsed with the index in a table row - Order is the index of the value in numeric order in the table row
    /// </summary>
    public class SourceFileTableValue : ISourceFileValue
    {
        public SourceFileTableValue(
            SourceFileLine line,
            double value,
            string parsedValue,
            int parsedAtIndex,
            int parsedOrder,
            int? percentageSignParsedAtIndex,
            bool parsedAsNegative
        )
        {
            SourceFileLine = line;
            Value = value;
            ParsedValue = parsedValue;
            ParsedAtIndex = parsedAtIndex;
            ParsedOrder = parsedOrder;
            PercentageSignParsedAtIndex = percentageSignParsedAtIndex;
            // A value has a percentage sign exactly when the sign's index is known.
            HasPercentageSign = percentageSignParsedAtIndex.HasValue;
            ParsedAsNegative = parsedAsNegative;
            // Filter results start empty for every value.
            FiltersResults = new Dictionary<(string fileKey, QuavaNix.Construct.IndexedCell currentCell), MatchType>();
        }

        public SourceFileTableValue(
            SourceFileLine line,
            ExtractedValue extractedValue
        )
        {
            SourceFileLine = line;
            Value = extractedValue.Value;
            ParsedValue = extractedValue.ParsedValue;
            ParsedAtIndex = extractedValue.ParsedAtIndex;
            ParsedOrder = extractedValue.ParsedOrder;
            HasPercentageSign = extractedValue.HasPercentageSign;
            PercentageSignParsedAtIndex = extractedValue.PercentageSignParsedAtIndex;
            ParsedAsNegative = extractedValue.ParsedAsNegative;
            FiltersResults = new Dictionary<(string fileKey, QuavaNix.Construct.IndexedCell currentCell), MatchType>();
        }

        public override string ToString()
        {
            // A null in interpolation prints as nothing, so a positive value reads "Value:  12 at
            // ...", with two spaces.
            string showAsNegativeString = ParsedAsNegative ? "-" : null;
            return $"Value: {showAsNegativeString} {ParsedValue} at {SourceFileLine}";
        }
        public SourceFileLine SourceFileLine { get; }
        public double Value { get; }
        public string ParsedValue { get; }
        public int ParsedAtIndex { get; }
        public int ParsedOrder { get; }
        public int? PercentageSignParsedAtIndex { get; }
        public bool HasPercentageSign { get; }
        public bool ParsedAsNegative { get; }

        /// <summary>
        /// Used for when we match a value with certain filters to the construct
        /// </summary>
        public Dictionary<(string fileKey, QuavaNix.Construct.IndexedCell currentCell), MatchType> FiltersResults { get; set; }

        public int? TableParsedOrder { get; internal set; }
        public TableGenerator.Constructs.CellBlock TableCell { get; set; }

        public (bool InTable, SourceFileTable SourceFileTable, int? ColumnIndex) CheckIfInTable()
        {
            // Both checks are needed. Values in the header-year row, or in rows before it, sit in
            // ValuesInTableColumns but were never placed in a column, so the cache lookup fails
            // and the value counts as not in a table.
            if (this.SourceFileLine.LineTableComponents != null && this.SourceFileLine.LineTableComponents.ValuesInTableColumns.Contains(this))
            {
                if(this.SourceFileLine.LineTableComponents.SourceFileTable.ValuesToColumnsCache.TryGetValue (this, out var column))
                    return (true, this.SourceFileLine.LineTableComponents.SourceFileTable, column);
            }
            return (false, null, null);
        }

        public int? GetValueColumnIndex()
        {
            // Without a table generator result, the column comes from text positions. Otherwise
            // only cells in the generated table's value columns count.
            if (this.SourceFileLine.SourceFile.TableGeneratorResult == null)
                return this.CheckIfInTable().ColumnIndex;
            if(TableCell != null && TableCell.ParentTable.ValueColumnIndexes().Contains(TableCell.ColumnIndex))
            {
                return TableCell.ColumnIndex;
            }

            return null;
        }
    }

    public class SourceFileTable
    {
        private const int ColumnGapBuffer = 2;
        private const int NumberOfRowsToSearchForHeaderData = 3;

        /// <summary>
        /// Populated with mapping between source file columns and their likely years
        /// </summary>
        Dictionary<int, List<int>> ColumnsToYearMap { get; } = new Dictionary<int, List<int>>();

        /// <summary>
        /// Creates a new table from a set of filing lines, which contain all values with numeric order
        /// </summary>
        /// <param name="orderedLinesInTable">The lines in the table</param>
        /// <param name="likelyHeaderRows">Each row has some chance of being the header row, with the corresponding column information.
        /// We should just use the first.</param>
        public SourceFileTable(List<SourceFileLine> orderedLinesInTable, IList<LineTableHeaderComponents> likelyHeaderRows)
        {
            OrderedLinesInTable = orderedLinesInTable;
            // Throws on an empty list, so a table needs at least one line.
            var firstSourceFile = OrderedLinesInTable.First().SourceFile;
            Predicate<SourceFileLine> isHeaderYear = MakeIsHeaderYearFunc(firstSourceFile.ContainedFilingsUpperBoundYear, firstSourceFile.ContainedFilingsLowerBoundYear);

            // FindIndex returns -1 when none of the first three rows is all years, so this is
            // never null.
            int? headerDataRowIndex = OrderedLinesInTable.Take(NumberOfRowsToSearchForHeaderData).ToList()
                .FindIndex(isHeaderYear);
            
            //Header rows will occupy columns in the table but they will never contain a value, so given this information, last one wins
            SourceFileLine headerDataRow = null;
            if (headerDataRowIndex > -1)
                headerDataRow = OrderedLinesInTable[(int)headerDataRowIndex];

            //Safe because we know tableComponents exist for lines that made this function run (we are sure it is a possible table)
            var tableComponentsForLine = OrderedLinesInTable
                .Where(l => l.LineTableComponents != null)
                .Select(l => l.LineTableComponents);


            //Set the source file table back reference
            foreach (SourceFileLine sourceFileLine in OrderedLinesInTable.Where(sourceFileLine => sourceFileLine.LineTableComponents != null))
            {
                sourceFileLine.LineTableComponents.SourceFileTable = this;
            }

            // Skips the header-year row and every row above it. With index -1 nothing is skipped;
            // with index 1 the first two rows are left out of the columns.
            var columnBuilder = BuildColumnIntervalTree(tableComponentsForLine.Skip((int) headerDataRowIndex + 1));
            // Column intervals never overlap, so ordering by start numbers the columns from left
            // to right.
            var columns = columnBuilder.OrderBy(r => r.From).Select(r => r.Value).ToList();

            ValuesToColumnsCache = new Dictionary<SourceFileTableValue, int>();

            for (int i = 0; i < columns.Count; i++)
            {
                columns[i].ForEach(v =>
                {
                    // Each value sits in exactly one column list. A value object appearing twice
                    // would make Add throw.
                    ValuesToColumnsCache.Add(v, i);
                });
            };

            // Must be set before ExtractYearInfoFromHeaders, which compares header counts against
            // it.
            NumberOfColumns = columns.Count;

            ExtractYearInfoFromHeaders(headerDataRow, likelyHeaderRows, columnBuilder);
            

        }

        /// <summary>
        /// Assigns likely years to the columns, from the header year row or from the likely header rows
        /// </summary>
        private void ExtractYearInfoFromHeaders(SourceFileLine possibleAdditionalHeaderYearRow, IList<LineTableHeaderComponents> likelyHeaderRows, IntervalTree<int, List<SourceFileTableValue>>  columnBuilder)
        {
            // The header-year row is used only when it has exactly one value per column, and it is
            // then mapped by position: value i gives column i's year.
            if (possibleAdditionalHeaderYearRow != null &&
                possibleAdditionalHeaderYearRow.Values.Count == NumberOfColumns)
            {
                for (int i = 0; i < possibleAdditionalHeaderYearRow.Values.Count; i++)
                {
                    AttemptSettingColumnYear(i, (int)possibleAdditionalHeaderYearRow.Values[i].Value);
                }
            }
            else
            {
                // Every likely header row is applied in turn. A column given different years by
                // different rows ends up with no year.
                foreach (LineTableHeaderComponents tableHeaderComponents in likelyHeaderRows)
                {
                    var exactMatchYearComponents = tableHeaderComponents.Components
                        .Where(c => c.singleMatchedYear.HasValue).ToList();

                    // With one exact year per column, years map by position. Otherwise each year
                    // maps to the columns whose values overlap its character range.
                    if (exactMatchYearComponents.Count == NumberOfColumns)
                    {
                        //We got all of the columns as expected with a year!

                        for (int i = 0; i < NumberOfColumns; i++)
                        {
                            var headerComponent = exactMatchYearComponents[i];
                            AttemptSettingColumnYear(i, headerComponent.singleMatchedYear.Value);
                        }
                    }
                    else
                    {
                        foreach (LineTableHeaderComponent tableHeaderComponent in exactMatchYearComponents)
                        {
                            // One column can appear several times here, once per value it holds.
                            // Repeating the same year is harmless because AttemptSettingColumnYear
                            // ignores a year the column already has.
                            var headerColumns = columnBuilder.Query(tableHeaderComponent.startIndex, tableHeaderComponent.endIndex).SelectMany(list => list.Select(value => ValuesToColumnsCache[value]));


                            int yearForComponent = tableHeaderComponent.singleMatchedYear.Value;
                            foreach (int headerColumn in headerColumns)
                            {
                                AttemptSettingColumnYear(headerColumn, yearForComponent);

                            }
                        }
                    }
                }
            }
        }

        private void AttemptSettingColumnYear(int column, int candidateYear)
        {
            // Null marks a conflicted column and is permanent: once set, no later year can restore
            // it. A column's list only ever holds its first year.
            if (ColumnsToYearMap.ContainsKey(column))
            {
                if (ColumnsToYearMap[column] != null && !ColumnsToYearMap[column].Contains(candidateYear))
                {
                    //Columns already has reference to a different, so kill it since this might be a data col and not a header year col
                    ColumnsToYearMap[column] = null;
                }
            }
            else
            {
                ColumnsToYearMap[column] = new List<int>(1) {candidateYear};
            }
        }


        public int NumberOfColumns { get; }
        public List<SourceFileLine> OrderedLinesInTable { get; }
        public Dictionary<SourceFileTableValue, int> ValuesToColumnsCache { get; }

        public string Print()
        {
            return string.Join(Environment.NewLine, OrderedLinesInTable.Select(l => l.OriginalLine));
        }

        public List<int> GetYearForColumn(int columnNumber)
        {
            // Null means either no year was found or conflicting years were seen.
            if (ColumnsToYearMap.TryGetValue(columnNumber, out var year))
                return year;

            return null;
        }

        /// <summary>
        /// Builds the columns from the SourceFileTableComponents (List of table values)
        /// </summary>
        /// <param name="tableComponentsForLine">The relevant table components to use for column determination</param>
        /// <returns>Interval Tree containing the columns</returns>
        private IntervalTree<int, List<SourceFileTableValue>> BuildColumnIntervalTree(IEnumerable<LineTableComponents> tableComponentsForLine)
        {
            var tree = new IntervalTree<int, List<SourceFileTableValue>>();

            //For each line, find the value in each of its components in order and attempt to place it in right column
            foreach (LineTableComponents lineTableComponents in tableComponentsForLine)
            {
                foreach (var value in lineTableComponents.ValuesInTableColumns)
                {
                    // Each value's span is widened by ColumnGapBuffer on both sides. For example,
                    // "1,234" at index 10 covers 8 to 16 (10 + 5 - 1 + 2).
                    var valueRangeLower = value.ParsedAtIndex - ColumnGapBuffer;
                    var valueRangeUpper = value.ParsedAtIndex + value.ParsedValue.Length - 1 + ColumnGapBuffer;
                    var overlaps = tree.Query(valueRangeLower, valueRangeUpper).ToList();

                    // A new column is created only when nothing overlaps, so columns stay
                    // disjoint. A column keeps the span of its first value and is not widened by
                    // later ones.
                    if (!overlaps.Any())
                    {
                        tree.Add(valueRangeLower, valueRangeUpper, new List<SourceFileTableValue>(1) { value });
                    }
                    else if (overlaps.Count == 1)
                    {
                        overlaps.Single().Add(value);
                    }
                    else
                    {
                        //the column that contains the most of the values in this line, gets the value
                        overlaps.OrderByDescending(column => column.Count(v => v.TableParsedOrder.Value == value.TableParsedOrder.Value)).First().Add(value);
                    }
                }
            }
            
            return tree;
        }

        /// <summary>
        /// A line counts as a header-year row when it has at least one value and every value is a
        /// whole number within the bounds. With bounds 2015–2020, "2019 2018" qualifies, while
        /// "2019.5" or "2021" does not.
        /// </summary>
        private static Predicate<SourceFileLine> MakeIsHeaderYearFunc(int upperBound, int lowerBound) => line => line.Values.Any() &&
                                                                                                       line.Values.All(
                                                                                                           v =>
                                                                                                               Math.Abs(
                                                                                                                   v.Value %
                                                                                                                   1) <
                                                                                                               Double
                                                                                                                   .Epsilon &&
                                                                                                               v.Value >=
                                                                                                               lowerBound &&
                                                                                                               v.Value <=
                                                                                                               upperBound);
    }
}
