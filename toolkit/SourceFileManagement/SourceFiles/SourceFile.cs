/*
 * Models one filing as a list of SourceFileLine objects, and indexes them by clean text and by
 * numeric value so later code can look lines up. It can be built from an HTML table-generator
 * result, from a single table block, or from plain text lines. Each file-based constructor takes
 * the period from the path, takes the year from its last four characters, and derives a year-range
 * regex and the secondary periods. The text-line path also groups consecutive table-like lines
 * into SourceFileTable objects as it goes, then searches nearby lines for headers. When a
 * generator result is supplied, it finally runs CellBlockMapper. Header search reads
 * SourceFileLines by position, so lines must be appended in LineIndex order.
 */
using ToolkitUtilities.Logging;
using Serilog;
using SourceFileManagement.TableGenerator;
using SourceFileManagement.TableGenerator.Constructs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SourceFileManagement.SourceFiles
{
    public class SourceFile
    {
        /// <summary>
        /// A table under construction is closed once more than this many consecutive non-table
        /// lines follow it, so gaps of up to four lines stay inside one table.
        /// </summary>
        public const int TableEdgeBufferMaxRows = 4;

        /// <summary>
        /// Type of the source file, HTML, TXT etc.
        /// </summary>
        public SourceFileType SourceFileType { get; }

        /// <summary>
        /// Get the relevant periods for a file period: the file's own period, the same period one year earlier and a prior fiscal year.
        /// </summary>
        /// <param name="originalFilePeriod">Period of the source file</param>
        /// <returns>relevant timestamps for file reader to search within.</returns>
        public static List<string> GetRelevantPeriods(string originalFilePeriod)
        {
            // The original period is always first. If its last four characters parse as a year,
            // two more are added. For example, "Q2-2021" gives "Q2-2020" and "FY2020", while
            // "FY2021" gives "FY2020" and "FY2019". A period shorter than four characters makes
            // Substring throw.
            var relevantPeriods = new List<string> { originalFilePeriod };
            if (int.TryParse(originalFilePeriod.Substring(originalFilePeriod.Length - 4), out int year))
            {
                var yearMinusOne = year - 1;
                relevantPeriods.Add(originalFilePeriod.Remove(originalFilePeriod.Length - 4) + yearMinusOne);
                if (originalFilePeriod.StartsWith("FY"))
                {
                    relevantPeriods.Add($"FY{year - 2}");
                }
                else
                {
                    relevantPeriods.Add($"FY{yearMinusOne}");
                }
            }
            return relevantPeriods;
        }

        public static List<string> GetSecondaryPeriods(List<string> relevantPeriods, string originalFilePeriod)
        {
            // Removes every entry equal to the original period, leaving only the comparison
            // periods.
            return relevantPeriods.Where(p => p != originalFilePeriod).ToList();
        }

        public static List<string> GetSecondaryPeriods(string originalFilePeriod)
        {
            return GetRelevantPeriods(originalFilePeriod).Where(p => p != originalFilePeriod).ToList();
        }

        private static string GetPeriod(string input)
        {
            // Matches a quarter (Q1–Q4) or half (H1–H2) with an optional T and a dash, or FY with
            // an optional T, followed by four digits, e.g. "Q3-2020", "H1T-2019" or "FYT2021".
            const string PERIOD_REGEX_PATTERN = @"(((Q[1-4]|H[1-2])T?-)|(FYT?))\d{4}";

            // A period that forms a whole folder name, between two path separators, is preferred
            // over one found elsewhere in the path; the separators are then trimmed off.
            Match filePeriodMatch = new Regex(@"[\\/]" + PERIOD_REGEX_PATTERN + @"[\\/]").Match(input);
            if (filePeriodMatch.Success)
            {
                return filePeriodMatch.Value
                    .TrimStart('\\', '/')
                    .TrimEnd('\\', '/');
            }

            // Falls back to the first match anywhere in the input, or an empty string when nothing
            // matches.
            return new Regex(PERIOD_REGEX_PATTERN).Match(input).Value;
        }

        public SourceFile(TableGeneratorResult tableGeneratorResult, string fullFilePath, ILogger logger)
        {
            // A null logger is replaced by a silent one, so later Logger calls never need a null
            // check.
            Logger = logger ?? SerilogHelpers.CreateSilentLogger();
            TableGeneratorResult = tableGeneratorResult ?? throw new ArgumentNullException($"TOMMY doesn't exist for {fullFilePath}");
            FullFilePath = fullFilePath;
            SourceFileType = SourceFileType.HTML;
            // The raw HTML text is kept as FileText; lines come only from the generator's tables,
            // and TablesInFile is left null in this path.
            FileText = File.ReadAllText(fullFilePath);
            OriginalFilePeriod = GetPeriod(fullFilePath);
            // Takes the year from the last four characters, e.g. "Q2-2021" gives 2021; an empty
            // period from GetPeriod makes Substring throw here.
            OriginalFileYear = int.Parse(OriginalFilePeriod.Substring(OriginalFilePeriod.Length - 4));
            InitializeYearRangeProperties();
            SecondaryPeriods = GetSecondaryPeriods(GetRelevantPeriods(OriginalFilePeriod), OriginalFilePeriod);
            SourceFileValueCache = new Dictionary<double, List<SourceFileTableValue>>();
            SourceFileCleanLineCache = new Dictionary<string, List<SourceFileLine>>();
            SourceFileLines = new List<SourceFileLine>();

            foreach (var tableBlock in tableGeneratorResult.Tables)
            {
                // Rows are 1-based, so rows 1 through the highest RowIndex become lines. A block
                // with no CellBlocks makes Max throw.
                var maxRowThatWeCanGetToAsDeterminedByTableBlocks =
                    tableBlock.CellBlocks.Max(c => c.RowIndex);

                for (var rowIndex = 1;
                    rowIndex <= maxRowThatWeCanGetToAsDeterminedByTableBlocks;
                    rowIndex++)
                {
                    var sourceFileLine = new SourceFileLine(this, tableBlock, rowIndex);
                    SourceFileLines.Add(sourceFileLine);

                    AddToCleanLineCache(sourceFileLine);

                    foreach (var sourceFileTableValue in sourceFileLine.Values)
                    {
                        AddToSourceFileValueCache(sourceFileTableValue);
                    }
                }
            }
        }

        /// <summary>
        /// Will not be associated with an input file as this source file is a table block
        /// </summary>
        public SourceFile(TableBlock tableBlock, ILogger logger)
        {
            Logger = logger ?? SerilogHelpers.CreateSilentLogger();

            SourceFileValueCache = new Dictionary<double, List<SourceFileTableValue>>();
            SourceFileCleanLineCache = new Dictionary<string, List<SourceFileLine>>();
            SourceFileLines = new List<SourceFileLine>();

            // Same row walk as the HTML constructor, but over a single block; an empty CellBlocks
            // makes Max throw.
            var maxRowThatWeCanGetToAsDeterminedByTableBlocks = tableBlock.CellBlocks.Max(c => c.RowIndex);

            for (var rowIndex = 1;
                rowIndex <= maxRowThatWeCanGetToAsDeterminedByTableBlocks;
                rowIndex++)
            {
                var sourceFileLine = new SourceFileLine(this, tableBlock, rowIndex);
                SourceFileLines.Add(sourceFileLine);

                AddToCleanLineCache(sourceFileLine);

                foreach (var sourceFileTableValue in sourceFileLine.Values)
                {
                    AddToSourceFileValueCache(sourceFileTableValue);
                }
            }
        }

        public SourceFile(TableBlock tableBlock) : this(tableBlock, null)
        {
        }

        public SourceFile(string fullFilePath, TableGeneratorResult tableGeneratorResult, ILogger logger)
            : this(File.ReadAllLines(fullFilePath), GetPeriod(fullFilePath), tableGeneratorResult, logger)
        {
            // The chained constructor has already built every line and run CellBlockMapper by this
            // point. FullFilePath and TableGeneratorResult are null until these assignments, so
            // during line construction IsPartOfTable falls back to LineTableComponents.
            Logger = logger ?? SerilogHelpers.CreateSilentLogger();
            FullFilePath = fullFilePath;
            SourceFileType = SourceFileType.TXT;
            TableGeneratorResult = tableGeneratorResult;
        }

        internal SourceFile(string[] fullFileTextAsLines, string originalFilePeriod, TableGeneratorResult tableGeneratorResult, ILogger logger)
        {
            Logger = logger ?? SerilogHelpers.CreateSilentLogger();
            // Rejects a period too short to hold a four-digit year before any parsing is done.
            if (originalFilePeriod == null || originalFilePeriod.Length < 4)
            {
                throw new ArgumentException("The source file must have a valid period.", "originalFilePeriod");
            }

            OriginalFilePeriod = originalFilePeriod;
            OriginalFileYear = int.Parse(originalFilePeriod.Substring(originalFilePeriod.Length - 4));
            InitializeYearRangeProperties();
            SecondaryPeriods = GetSecondaryPeriods(GetRelevantPeriods(OriginalFilePeriod), OriginalFilePeriod);
            SourceFileValueCache = new Dictionary<double, List<SourceFileTableValue>>();
            SourceFileCleanLineCache = new Dictionary<string, List<SourceFileLine>>();
            SourceFileLines = new List<SourceFileLine>();

            var fileText = new StringBuilder();
            var lineCounter = 0;
            foreach (var line in fullFileTextAsLines)
            {
                // Each line becomes a <pre> element whose id is its zero-based line number,
                // matching the LineIndex given below.
                fileText.Append($"<pre id='{lineCounter++}'>{line}</pre>");
            }

            FileText = fileText.ToString();
            var lineStartIndex = 0;

            var tableBuffer = new List<SourceFileLine>();
            var tableEdgeBuffer = new List<SourceFileLine>();
            TablesInFile = new List<SourceFileTable>();

            for (var i = 0;
                i < fullFileTextAsLines.Length;
                i++)
            {
                var sourceFileLine = new SourceFileLine(this, fullFileTextAsLines[i], i, lineStartIndex);
                // Tracks each line's offset in the original text, assuming Environment.NewLine
                // separators. For example, with "\r\n", lines "ab" and "c" start at 0 and 4.
                lineStartIndex += sourceFileLine.OriginalLine.Length + Environment.NewLine.Length;
                SourceFileLines.Add(sourceFileLine);

                AddToCleanLineCache(sourceFileLine);

                foreach (var sourceFileTableValue in sourceFileLine.Values)
                {
                    AddToSourceFileValueCache(sourceFileTableValue);
                }

                // The last-line flag forces any open table to be closed, so a table running to the
                // end of the file is still recorded.
                CheckIfPartOfTableAndHandleTableConstruction(
                    sourceFileLine,
                    tableBuffer,
                    tableEdgeBuffer,
                    i == fullFileTextAsLines.Length - 1);
            }

            // Cell references are only mapped when a generator result exists; otherwise lines stay
            // with their text-derived table components.
            if (tableGeneratorResult != null)
            {
                CellBlockMapper.AddCellReferencesToSourceFileValues(this, tableGeneratorResult);
            }
        }

        private void AddToCleanLineCache(SourceFileLine sourceFileLine)
        {
            // Lines with identical clean text share one list, in the order they were added.
            if (!SourceFileCleanLineCache.ContainsKey(sourceFileLine.CleanLine))
            {
                SourceFileCleanLineCache.Add(sourceFileLine.CleanLine, new List<SourceFileLine>(new[] { sourceFileLine }));
                return;
            }

            SourceFileCleanLineCache[sourceFileLine.CleanLine].Add(sourceFileLine);
        }

        private void AddToSourceFileValueCache(SourceFileTableValue value)
        {
            // Keyed by the parsed number, so equal values from different lines share one list; for
            // example, "1,000" and "1000" both land under 1000.
            if (!SourceFileValueCache.ContainsKey(value.Value))
            {
                SourceFileValueCache.Add(value.Value, new List<SourceFileTableValue>(new[] { value }));
                return;
            }

            SourceFileValueCache[value.Value].Add(value);
        }

        private void InitializeYearRangeProperties()
        {
            // For a 2021 filing the bounds are 2016 and 2022. Range(lower, 7) yields exactly lower
            // through upper inclusive.
            ContainedFilingsUpperBoundYear = OriginalFileYear + 1;
            ContainedFilingsLowerBoundYear = OriginalFileYear - 5;

            string yearStrings = string.Join("|", Enumerable.Range(ContainedFilingsLowerBoundYear, 7));
            // Word boundaries keep a year from matching inside a longer digit run, such as
            // "20210".
            ContainedFilingsYearsRegex = new Regex($@"\b({yearStrings})\b", RegexOptions.Compiled);
        }

        /// <summary>
        /// Full file path of the file being added to the SourceFile store
        /// </summary>
        public string FullFilePath { get; }
        public TableGeneratorResult TableGeneratorResult { get; }
        public string OriginalFilePeriod { get; }
        public int OriginalFileYear { get; }
        public int ContainedFilingsUpperBoundYear { get; private set; }
        public int ContainedFilingsLowerBoundYear { get; private set; }
        public Regex ContainedFilingsYearsRegex { get; private set; }
        public List<string> SecondaryPeriods { get; }
        public string FileText { get; }
        public List<SourceFileLine> SourceFileLines { get; }
        public Dictionary<double, List<SourceFileTableValue>> SourceFileValueCache { get; }
        public Dictionary<string, List<SourceFileLine>> SourceFileCleanLineCache { get; }
        public List<SourceFileTable> TablesInFile { get; }
        internal ILogger Logger { get; }

        public List<SourceFileTableValue> GetValues(double valueToSearch)
        {
            // Returns the cached list itself, so a caller that changes it changes the cache. A
            // miss returns a new empty list.
            if (SourceFileValueCache.ContainsKey(valueToSearch))
            {
                return SourceFileValueCache[valueToSearch];
            }
            return new List<SourceFileTableValue>();
        }

        private void CheckIfPartOfTableAndHandleTableConstruction(SourceFileLine line, List<SourceFileLine> tableBuffer, List<SourceFileLine> tableEdgeBuffer, bool atEndOfSourceFile)
        {
            // A table-like line pulls any pending edge lines into the table, so short non-table
            // gaps between table rows are kept.
            if (line.LineTableComponents != null)
            {
                // We have found a line that leads us to believe it is a part of a table.
                tableBuffer.AddRange(tableEdgeBuffer);
                tableEdgeBuffer.Clear();
                tableBuffer.Add(line);
            }
            else if (tableBuffer.Any()) // A table has been started, this line may be at its edge
            {
                // Non-table lines are only buffered once a table has started; before that they are
                // ignored.
                tableEdgeBuffer.Add(line);
            }

            // Closes the table on the fifth consecutive non-table line, or on the last line of the
            // file. The pending edge lines are discarded, so trailing gap lines never join the
            // table.
            if (tableEdgeBuffer.Count > TableEdgeBufferMaxRows ||
                (tableBuffer.Any() && atEndOfSourceFile))
            {
                tableEdgeBuffer.Clear();
                var orderedLinesInTable = tableBuffer.OrderBy(l => l.LineIndex).ToList();
                tableBuffer.Clear();

                // Header search runs while the file is still being read, but every line it reads
                // is at or before the current line, so it is already in SourceFileLines.
                var tableHeaderRows = FindLikelyTableHeaderRows(orderedLinesInTable);

                TablesInFile.Add(new SourceFileTable(orderedLinesInTable, tableHeaderRows.ToList()));
            }
        }

        private IEnumerable<LineTableHeaderComponents> FindLikelyTableHeaderRows(List<SourceFileLine> orderedLinesInTable)
        {
            var firstLineOfTable = orderedLinesInTable[0].LineIndex;

            // Lines without components, such as edge lines, are skipped. Ties keep the column
            // count that appears first, because OrderByDescending is stable. The result is null
            // when no line has column values.
            var mostCommonNumberOfColumns = orderedLinesInTable
                .Select(l => l.LineTableComponents?.ValuesInTableColumns?.Count)
                .Where(c => c.HasValue)
                .GroupBy(c => c)
                .OrderByDescending(g => g.Count())
                .FirstOrDefault()?.Key;
            // First we will look *backwards* from the first identified line with table components, for up to 9 lines
            var furthestBackLineToSearch = Math.Max(0, firstLineOfTable - 8 - 1);
            // Each scan stops after three consecutive lines that do not parse as headers; a header
            // resets the count.
            var consecutiveNonHeaders = 0;
            for (var lineIndex = firstLineOfTable - 1; lineIndex >= furthestBackLineToSearch; lineIndex--)
            {
                var lineTableHeaderComponent = LineTableHeaderComponents.TryParse(SourceFileLines[lineIndex].OriginalLine, mostCommonNumberOfColumns, false, ContainedFilingsYearsRegex);
                if (lineTableHeaderComponent == null)
                {
                    if (++consecutiveNonHeaders > 2)
                    {
                        break;
                    }

                    continue;
                }

                consecutiveNonHeaders = 0;

                // Headers are yielded lazily. Those from the backward scan come nearest-first,
                // i.e. in descending line order.
                yield return lineTableHeaderComponent;
            }

            // Then we'll look *forwards*, up to 3 lines
            var farthestLineToSearch = Math.Min(orderedLinesInTable.Last().LineIndex, firstLineOfTable + 3 - 1);
            consecutiveNonHeaders = 0;
            for (var lineIndex = firstLineOfTable; lineIndex <= farthestLineToSearch; lineIndex++)
            {
                var lineTableHeaderComponent = LineTableHeaderComponents.TryParse(SourceFileLines[lineIndex].OriginalLine, mostCommonNumberOfColumns, true, ContainedFilingsYearsRegex);
                if (lineTableHeaderComponent == null)
                {
                    if (++consecutiveNonHeaders > 2)
                    {
                        break;
                    }

                    continue;
                }

                consecutiveNonHeaders = 0;

                yield return lineTableHeaderComponent;
            }
        }

        public override string ToString()
        {
            // The file name part is omitted when there is no path, as with the table-block and
            // internal text constructors.
            return $"Filing for period {OriginalFilePeriod}"
                + (FullFilePath == null ? "" : $" in file {Path.GetFileNameWithoutExtension(FullFilePath)}");
        }
    }
}
