/*
 * Links cells of generated tables to numeric values parsed from a source file's lines. For each
 * table, cells are cleaned and given parsed numbers. Each row is then matched to at most one
 * source line from the lines that contain any of the row's numbers. A candidate qualifies if its
 * text is within the distance threshold of the row text or its numbers agree with the row's cells.
 * The qualifying candidate with the smallest distance ratio wins. The winning line's values are
 * then attached to cells holding the same numbers.
 */
using SourceFileManagement.SourceFiles;
using SourceFileManagement.TableGenerator.Constructs;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace SourceFileManagement.TableGenerator
{
    public static class CellBlockMapper
    {
        /// <summary>
        /// A line passes the text test only when its distance ratio is below this.
        /// </summary>
        const float LevenshteinDistanceRatioThreshold = 0.1f;
        /// <summary>
        /// A ratio at or above this may be retried with the previous line prepended.
        /// </summary>
        const float MinLevenshteinDistanceRatioToReRun = 0.3f;
        /// <summary>
        /// The retry also needs the first-column text to be at least this many characters longer
        /// than the line.
        /// </summary>
        const int MinColumnALengthDifferenceToRerun = 6;
        /// <summary>
        /// Longer strings skip text comparison, since the distance matrix grows with the product of
        /// both lengths.
        /// </summary>
        const int MaximumStringLength = 250;

        /// <summary>
        /// Rows are visited from 1 up to the largest RowIndex, so row 0 is never processed. A table
        /// with no cells makes Max throw.
        /// </summary>
        public static void AddCellReferencesToSourceFileValues(SourceFile sourceFile, TableGeneratorResult tableGeneratorResult)
        {
            // Shared across all tables in one call, so a line claimed by an earlier table's row
            // cannot be claimed again.
            var mappedLineIndexes = new HashSet<int>();
            foreach (var table in tableGeneratorResult.Tables)
            {
                // Must run before the rows, because ProcessTableRow reads the Values and
                // MappedSourceFileValues set here.
                LoadAdditionalCellData(table);
                var maxColumnIndex = table.CellBlocks.Max((c) => c.RowIndex);
                for (int i = 1; i <= maxColumnIndex; i++)
                {
                    ProcessTableRow(sourceFile, table, i, mappedLineIndexes);
                }
            }
        }

        /// <summary>
        /// Stores cleaned text and its parsed numbers on each cell and resets its mapped values.
        /// Placeholder dashes become "0" and parse as zero.
        /// </summary>
        private static void LoadAdditionalCellData(TableBlock table)
        {
            foreach (var cell in table.CellBlocks)
            {
                var cleanText = GetCleanText(cell.Text);
                var cleanExtractedValue = SourceFileLine.ExtractValuesFromLine(cleanText, 0);
                cell.ParentTable = table;
                cell.Text = cleanText;
                cell.Values = cleanExtractedValue.Item1.Select((v) => v.Value).ToImmutableList();
                cell.MappedSourceFileValues = new List<SourceFileTableValue>();
            }
        }

        private static void ProcessTableRow(SourceFile sourceFile, TableBlock table, int rowIndex, HashSet<int> mappedLineIndexes)
        {
            var columnAText = table.GetFilteredRowText(rowIndex);
            var cellsInColumn = table.CellsInRow(rowIndex);
            var cellValues = cellsInColumn.SelectMany((c) => c.Values);

            // Rows with no text or no numbers are left unmapped.
            if (string.IsNullOrEmpty(columnAText) || !cellValues.Any())
            {
                return;
            }
            // Numbers from all cells after the first column are the ones the matching line must
            // contain.
            var columnValues = cellsInColumn.Where((c) => c.ColumnIndex > 1).SelectMany((c) => c.Values);
            // SingleOrDefault throws if two cells in the row share column index 1.
            var lineToMatchWith = cellsInColumn.SingleOrDefault((c) => c.ColumnIndex == 1)?.Text ?? string.Empty;
            var allMatchingLines = new HashSet<SourceFileLine>();
            foreach (var cellValue in cellValues)
            {
                foreach (var matchingLine in sourceFile.GetValues(cellValue).Select((v) => v.SourceFileLine).Distinct())
                {
                    allMatchingLines.Add(matchingLine);
                }
            }

            (SourceFileLine?, float) closestMatchingLine = (null, float.MaxValue);
            // Lines are ranked in index order and replaced only on a strictly smaller ratio. With
            // equal ratios, such as two lines both at 0.05, the earlier line wins.
            foreach (var sourceFileLine in allMatchingLines.OrderBy((l) => l.LineIndex))
            {
                if (!mappedLineIndexes.Contains(sourceFileLine.LineIndex))
                {
                    // Stays 1 when the text test bails out on length, so an over-long line can
                    // still win on cell values alone.
                    float distanceRatio = 1f;
                    // The filtered row text is compared with the line, and the first-column text
                    // is used only for the length check that triggers the retry.
                    var isMatchByLevenshteinDistance = DamerauLevenshteinDistancePassed(sourceFileLine, columnAText, lineToMatchWith, ref distanceRatio);
                    var isMatchByCellValues = CellValuesMatchWithValuesInSourceFileLine(sourceFileLine, cellValues, columnValues);
                    if ((isMatchByLevenshteinDistance || isMatchByCellValues) && distanceRatio < closestMatchingLine.Item2)
                    {
                        closestMatchingLine = (sourceFileLine, distanceRatio);
                    }
                }
            }

            if (closestMatchingLine.Item1 == null)
            {
                return;
            }

            mappedLineIndexes.Add(closestMatchingLine.Item1.LineIndex);
            foreach (var sourceFileValue in closestMatchingLine.Item1.Values)
            {
                // A value goes to the first cell that contains its number and has fewer mappings
                // than numbers. For example, a cell holding [5, 5] accepts two lines' fives, and a
                // third five goes to another cell or stays unmapped.
                var matchingCell = cellsInColumn.FirstOrDefault((c) => c.MappedSourceFileValues.Count < c.Values.Count() && c.Values.Contains(sourceFileValue.Value));
                if (matchingCell != null)
                {
                    sourceFileValue.TableCell = matchingCell;
                    matchingCell.MappedSourceFileValues.Add(sourceFileValue);
                }
            }
        }

        /// <summary>
        /// Writes the best ratio to distanceRatio even when returning false, so the caller still
        /// ranks the line by it.
        /// </summary>
        private static bool DamerauLevenshteinDistancePassed(SourceFileLine targetLine, string tableRowText, string columnAText, ref float distanceRatio)
        {
            if (targetLine.FilteredLine.Length > MaximumStringLength || tableRowText.Length > MaximumStringLength)
            {
                return false;
            }

            distanceRatio = StringDistance.DamerauLevenshteinDistanceRatio(targetLine.FilteredLine, tableRowText);
            // Targets labels wrapped onto two lines: the previous line must exist and carry no
            // values.
            if (distanceRatio >= MinLevenshteinDistanceRatioToReRun &&
                targetLine.LineIndex > 0 &&
                columnAText.Length - targetLine.CleanLine.Length >= MinColumnALengthDifferenceToRerun)
            {
                var previousLine = targetLine.SourceFile.SourceFileLines[targetLine.LineIndex - 1];
                if (!previousLine.Values.Any())
                {
                    // Rejects the join when its length differs too much from the row text. With a
                    // first ratio of 0.4, the shorter text must be at least 60% of the longer: 30
                    // against 40 gives 0.75, which passes.
                    if ((previousLine.CleanLine + targetLine.FilteredLine).Length > MaximumStringLength ||
                        GetStringLengthRatio(previousLine.CleanLine + targetLine.FilteredLine, tableRowText) < 1 - distanceRatio)
                    {
                        return false;
                    }
                    var compositeDistanceRatio = StringDistance.DamerauLevenshteinDistanceRatio(previousLine.CleanLine + targetLine.FilteredLine, tableRowText);
                    // Min keeps the better of the single-line and joined comparisons.
                    distanceRatio = Math.Min(distanceRatio, compositeDistanceRatio);
                }
            }
            return distanceRatio < LevenshteinDistanceRatioThreshold;
        }

        /// <summary>
        /// Both checks are set differences that ignore zeros, so dash cells cleaned to 0 never
        /// block a match. For cells [label, 100, 0] and line values [100], nothing is missing and
        /// nothing is extra, so they match.
        /// </summary>
        private static bool CellValuesMatchWithValuesInSourceFileLine(SourceFileLine sourceFileLine, IEnumerable<double> cellValues, IEnumerable<double> columnValues)
        {
            var sourceFileLineArray = sourceFileLine.Values.Select((v) => v.Value);
            // When the line has table components, only numbers in its table columns count as
            // possible extras.
            var tableLineArray = sourceFileLine.LineTableComponents == null
                ? sourceFileLineArray
                : sourceFileLine.LineTableComponents.ValuesInTableColumns.Select((v) => v.Value);
            var expectedValuesMissingInCell = columnValues.Except(sourceFileLineArray).Where((v) => v != 0);
            var extraValuesInCell = tableLineArray.Except(cellValues).Where((v) => v != 0);
            return !expectedValuesMissingInCell.Any() && !extraValuesInCell.Any();
        }

        /// <summary>
        /// Checks a space-free copy but returns the original text. For example, "$ -" compresses to
        /// "$-" and returns "0", while "1 200" is returned as is.
        /// </summary>
        public static string GetCleanText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }
            var compressedText = text.Replace(" ", "");
            if (compressedText == "$-" || compressedText == "$" || compressedText == "-" || compressedText == "--" || compressedText == "-$-")
            {
                return "0";
            }
            var characters = compressedText.ToCharArray();
            if (characters.Length == 1 && SourceFileLine.DashCharacterValues.Contains(characters[0]))
            {
                return "0";
            }
            return text;
        }

        /// <summary>
        /// Returns shorter length over longer, in (0, 1]. For 30 and 40, both orders give 0.75. An
        /// empty string returns 1, so the length guard never rejects on it.
        /// </summary>
        private static float GetStringLengthRatio(string text1, string text2)
        {
            var text1Length = text1.Length;
            var text2Length = text2.Length;
            if (text1Length == 0 || text2Length == 0)
            {
                return 1;
            }
            var lengthRatio = (float)text1Length / (float)text2Length;
            return lengthRatio <= 1 ? lengthRatio : 1 / lengthRatio;
        }
    }
}
