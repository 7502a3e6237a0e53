/*
 * Summarises a TableBlock's layout so that tables can be inspected and compared. The constructor
 * does all the work in a fixed order. It sizes per-column lists from row 1 and reads temporal
 * texts from the title lines. It then sorts header cells into temporal, descriptive or irrelevant
 * headers while collecting scale multipliers, cleans the column-1 row descriptions, and scans body
 * cells for temporal texts. Finally it fills the table's filing period if unset and wraps each
 * column's headers in a ColumnHeaderInfo. CompareTables scores two shapes by multiplying a
 * Levenshtein similarity of their joined column descriptions with an order-free match of their row
 * descriptions.
 */
using SourceFileManagement.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceFileManagement.TableGenerator.Constructs
{
    public class TableShape
    {
        /// <summary>
        /// Lowercase scale phrases mapped to the multiplier they imply; they are matched as
        /// substrings of lowercased header text, so a header "(in thousands, except per share
        /// data)" adds 1000 to TableScales. The keys are also put in irrelevantHeaders, which keeps
        /// such headers out of the column descriptions.
        /// </summary>
        private static readonly Dictionary<string, int> ScaleDescriptionsMap = new Dictionary<string, int>
        {
            {"in hundreds", 100},
            {"in thousands", 1000},
            {"in millions", 1000000},
            {"in billions", 1000000000}
        };
        /// <summary>
        /// Header words that are neither dates, scales nor descriptions; together with the scale
        /// phrases they make up the irrelevant-header list.
        /// </summary>
        private static readonly string[] NonDescriptiveNonTemporalNonScaleHeaderWords = new[] { "audited", "unaudited" };

        private List<string> irrelevantHeaders;
        /// <summary>
        /// Collapses any run of whitespace, including line breaks inside a cell, to a single space
        /// so that wrapped header and row text matches as one line.
        /// </summary>
        private static Regex WhiteSpaceRegex = new Regex(@"\s+", RegexOptions.Compiled);
        /// <summary>
        /// Expects already lowercased text and matches by substring, so any header containing
        /// "audited" (which also covers "unaudited") or a scale phrase counts as irrelevant,
        /// whatever else it says.
        /// </summary>
        private bool IsIrrelevantHeader(string lowerCaseHeader)
        {
            return this.irrelevantHeaders.Any(w => lowerCaseHeader.Contains(w));
        }

        public TableShape(TableBlock table)
        {
            this.TableScales = new HashSet<int>();
            this.TemporalColumnHeaders = new Dictionary<int, List<TemporalText>>();
            this.TemporalNonHeaders = new Dictionary<int, List<(int RowIndex, TemporalText TemporalText)>>();
            this.DescriptiveColumnHeaders = new Dictionary<int, List<string>>();
            this.IrrelevantHeaders = new Dictionary<int, List<string>>();
            this.ColumnHeaders = new Dictionary<int, ColumnHeaderInfo>();
            this.TemporalTitlesAboveTable = new List<TemporalText>();
            this.CleanRowDescriptions = new Dictionary<int, string>();
            this.irrelevantHeaders = NonDescriptiveNonTemporalNonScaleHeaderWords.ToList();
            this.irrelevantHeaders.AddRange(ScaleDescriptionsMap.Keys);

            this.TableBlock = table;
            // Column and row counts are the number of cells in row 1 and in column 1, not the
            // highest index, so they equal the table's width and height only when every position
            // in row 1 and column 1 has a cell.
            this.ColumnsCount = table.CellsInRow(1).Count();
            this.RowsCount = table.CellsInColumn(1).Count();

            // Every column from 1 to ColumnsCount gets an empty list up front, so callers such as
            // TableBlock can index TemporalColumnHeaders[i] or TemporalNonHeaders[1] without a
            // missing-key error even when a column has no headers.
            for (int i = 1; i <= this.ColumnsCount; i++)
            {
                this.TemporalColumnHeaders.Add(i, new List<TemporalText>());
                this.DescriptiveColumnHeaders.Add(i, new List<string>());
                this.IrrelevantHeaders.Add(i, new List<string>());
                this.TemporalNonHeaders.Add(i, new List<(int RowIndex, TemporalText TemporalText)>());
            }

            this.LoadTitleAboveTable(table);
            this.LoadHeaders(table);
            // Only non-header column-1 cells are kept, keyed by row; ToDictionary throws if two
            // such cells share a RowIndex. Text is lowercased, whitespace-collapsed and then
            // stripped of parentheses by DescriptionHelper.
            this.CleanRowDescriptions = table.CellsInColumn(1).Where(c => !c.IsHeader)
                .ToDictionary(c => c.RowIndex, c => DescriptionHelper.CleanAllDescriptionParentheses(WhiteSpaceRegex.Replace(c.Text.ToLower(), " ")));
            // Must follow the row-description step, because body cells in column 1 are read from
            // CleanRowDescriptions.
            this.LoadTemporalNonHeaders(table);

            // An existing filing period is kept; otherwise the period comes from the source file
            // of the first mapped value on the first cell that has any, and it stays null when no
            // cell has mapped values or CellBlocks is null.
            table.FilingPeriod = table.FilingPeriod ?? table.CellBlocks?.FirstOrDefault(c => c.MappedSourceFileValues?.Any() == true)?.MappedSourceFileValues.First().SourceFileLine.SourceFile.OriginalFilePeriod;

            // Built last so that each ColumnHeaderInfo receives the fully loaded temporal and
            // descriptive lists and the resolved filing period.
            for (int i = 1; i <= this.ColumnsCount; i++)
            {
                this.ColumnHeaders.Add(i, new ColumnHeaderInfo(this.TemporalColumnHeaders[i], this.DescriptiveColumnHeaders[i], table.FilingPeriod));
            }
        }

        public TableBlock TableBlock { get; }

        public HashSet<int> TableScales { get; }

        /// <summary>
        /// Temporal column headers are completely equivalent to subheaders that have only a date description
        /// and are so much simpler to hand because they are always above entire columns, as opposed to
        /// producing an algorithm for projecting subheader dates over all rows.
        /// </summary>
        public Dictionary<int, List<TemporalText>> TemporalColumnHeaders { get; }

        /// <summary>
        /// Temporal texts found in cells below the header rows, per column, together with the row they appear in
        /// </summary>
        public Dictionary<int, List<(int RowIndex, TemporalText TemporalText)>> TemporalNonHeaders { get; }

        /// <summary>
        /// Captures most of the description associated with a specific column, which is used heavily in
        /// computation.
        /// </summary>
        public Dictionary<int, List<string>> DescriptiveColumnHeaders { get; }

        /// <summary>
        /// Captures things that seem like headers but explicity give "no value" to table computation
        /// </summary>
        public Dictionary<int, List<string>> IrrelevantHeaders { get; }

        public Dictionary<int, ColumnHeaderInfo> ColumnHeaders { get; }

        public List<TemporalText> TemporalTitlesAboveTable { get; }

        public int ColumnsCount { get; }

        public int RowsCount { get; }

        public Dictionary<int, string> CleanRowDescriptions { get; }

        private void LoadHeaders(TableBlock tableBlock)
        {
            // Header cells are taken in row order so each column's lists read top to bottom;
            // headers with empty text are skipped.
            foreach (var c in tableBlock.CellBlocks.Where(c => c.IsHeader && !string.IsNullOrEmpty(c.Text)).OrderBy(c => c.RowIndex).ToList())
            {
                // Right now we are just using this as a way to filter out "audited" and "unaudited" strings
                // in order to get the table description, but we may want to use "audited" for something at some point
                string cleanText = c.Text.ToLower();
                cleanText = WhiteSpaceRegex.Replace(cleanText, " ");

                // A header that parses as a temporal text goes only to TemporalColumnHeaders; the
                // ContainsKey branch covers columns outside 1..ColumnsCount, which have no list
                // created in advance.
                if (TemporalText.TryParse(cleanText, out var temporalText))
                {
                    if (!this.TemporalColumnHeaders.ContainsKey(c.ColumnIndex))
                    {
                        this.TemporalColumnHeaders.Add(c.ColumnIndex, new List<TemporalText> { temporalText });
                    }
                    else
                    {
                        this.TemporalColumnHeaders[c.ColumnIndex].Add(temporalText);
                    }
                }
                else
                {
                    Dictionary<int, List<string>> descriptionDictionary;

                    // This is non-temporal left over json for the description
                    if (this.IsIrrelevantHeader(cleanText))
                    {
                        descriptionDictionary = this.IrrelevantHeaders;

                        // A header naming more than one scale records each of them, and because
                        // TableScales is a set, the same scale repeated across headers is kept
                        // once.
                        foreach (var scale in ScaleDescriptionsMap)
                        {
                            if (cleanText.Contains(scale.Key))
                            {
                                this.TableScales.Add(scale.Value);
                            }
                        }
                    }
                    else
                    {
                        // Parentheses are cleaned only from descriptive text; irrelevant headers
                        // are stored with them intact.
                        cleanText = DescriptionHelper.CleanAllDescriptionParentheses(cleanText);
                        descriptionDictionary = this.DescriptiveColumnHeaders;
                    }

                    if (!descriptionDictionary.ContainsKey(c.ColumnIndex))
                    {
                        descriptionDictionary.Add(c.ColumnIndex, new List<string> { cleanText });
                    }
                    else
                    {
                        descriptionDictionary[c.ColumnIndex].Add(cleanText);
                    }
                }
            }
        }

        private void LoadTemporalNonHeaders(TableBlock tableBlock)
        {
            // Scans body cells below the last header row. Because && binds tighter than ||,
            // column-1 cells are always scanned, while other cells are skipped when they contain
            // "%" or parse as a number under the current culture; a bare year such as 2021 outside
            // column 1 is therefore skipped. Rows are visited bottom up, so each column's list
            // starts with the lowest row, which TableBlock's First() call takes as the nearest
            // subheader above a row.
            foreach (var c in tableBlock.CellBlocks.Where(c => c.RowIndex > tableBlock.GetLastHeaderRow() && !string.IsNullOrEmpty(c.Text) && (c.ColumnIndex == 1 || !c.Text.Contains("%") && !Double.TryParse(c.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out var throwAwayValue))).OrderByDescending(c => c.RowIndex).ToList())
            {
                string cleanText;

                if (c.ColumnIndex == 1)
                {
                    // Every column-1 cell below the last header row is a non-header cell, since
                    // the last header row is the highest row of any header cell, so it always has
                    // an entry in CleanRowDescriptions and reuses that cleaned text.
                    cleanText = this.CleanRowDescriptions[c.RowIndex];
                }
                else
                {
                    // Other columns get the same lowercasing and whitespace collapsing as header
                    // cells, without parenthesis cleaning.
                    cleanText = c.Text.ToLower();
                    cleanText = WhiteSpaceRegex.Replace(cleanText, " ");
                }

                if (TemporalText.TryParse(cleanText, out var temporalText))
                {
                    if (!this.TemporalNonHeaders.ContainsKey(c.ColumnIndex))
                    {
                        this.TemporalNonHeaders.Add(c.ColumnIndex, new List<(int RowIndex, TemporalText TemporalText)> { (c.RowIndex, temporalText) });
                    }
                    else
                    {
                        this.TemporalNonHeaders[c.ColumnIndex].Add((c.RowIndex, temporalText));
                    }
                }
            }
        }

        /// <summary>
        /// Multiplies the two scores, so a zero from either the columns or the rows gives zero
        /// overall.
        /// </summary>
        public double CompareTables(TableShape other)
        {
            return this.CompareColumns(other) * this.CompareRows(other); 
        }

        /// <summary>
        /// Compares the non-empty cleaned row descriptions of both shapes regardless of order; two
        /// descriptions count as the same only when their cleaned strings are exactly equal, and
        /// any difference is scored one level off.
        /// </summary>
        public double CompareRows(TableShape other)
        {
            var otherRowDescriptions = this.CleanRowDescriptions.Values.Where(d => !string.IsNullOrEmpty(d)).ToList();
            var currentRowDescriptions = other.CleanRowDescriptions.Values.Where(d => !string.IsNullOrEmpty(d)).ToList();
            return ListSimilarityComparer.GetSimilarityWithoutOrder(otherRowDescriptions, currentRowDescriptions, this.CompareRowDescriptions)
                .GeneralSimilarity;
        }

        private (bool SameValue, int SameValueLevelOffBy) CompareRowDescriptions(string description1, string description2)
        {
            if (description1 == description2)
            {
                return (true, 0);
            }
            return (false, 1);
        }

        /// <summary>
        /// Unlike rows, order matters here: each column's Descriptions are joined with spaces, all
        /// columns are joined in the dictionary's enumeration order, and the two resulting strings
        /// get a single Levenshtein similarity.
        /// </summary>
        public double CompareColumns(TableShape other)
        {
            var otherColumnHeaders = this.ColumnHeaders.Values.Select(c => string.Join(" ", c.Descriptions)).ToList();
            var currentColumnHeaders = other.ColumnHeaders.Values.Select(c => string.Join(" ", c.Descriptions)).ToList();
            string otherHeaders = string.Join(" ", otherColumnHeaders);
            string currentHeaders = string.Join(" ", currentColumnHeaders);
            double levenshteinSimilarity = FuzzyMatchingHelper.GetLevenshteinOnlySimilarity(otherHeaders, currentHeaders);

            return levenshteinSimilarity;
        }

        private (bool SameValue, int SameValueLevelOffBy) CompareColumnHeaderInfo(ColumnHeaderInfo column1, ColumnHeaderInfo column2)
        {
            if (column1.IsConsistentWith(column2))
            {
                return (true, 0);
            }
            return (false, 1);
        }

        /// <summary>
        /// Gets the funtion that that should be used to determine if we consider a TemporalText object as Passing
        /// (closely enough missing) we have this method, becaues if one of the tables is from a H1 or Q1 statement, and
        /// the other table is not from the other table
        /// </summary>
        private Func<ColumnHeaderInfo, bool> GetMissingColumnHeaderShouldPassFunction(TableShape other)
        {
            TableShape nonQ1OrH1Table;

            if (string.IsNullOrEmpty(this.TableBlock.FilingPeriod) || string.IsNullOrEmpty(other.TableBlock.FilingPeriod))
            {
                return null;
            }

            if (this.TableBlock.FilingPeriod.Length < 2)
            {
                throw new ArgumentException("Expected a valid filing period", nameof(TableBlock.FilingPeriod));
            }

            if (other.TableBlock.FilingPeriod.Length < 2)
            {
                throw new ArgumentException("Expected a valid filing period", nameof(TableBlock.FilingPeriod));
            }

            var otherFilingPeriodIsQ1 = this.TableBlock.FilingPeriod.StartsWith("Q1") || this.TableBlock.FilingPeriod.StartsWith("H1");
            var currentFilingPeriodIsQ1 = other.TableBlock.FilingPeriod.StartsWith("Q1") || other.TableBlock.FilingPeriod.StartsWith("H1");

            // They must have the same year as well as the H1Q1 condition
            var doYearsMatch = this.TableBlock.FilingPeriod[0] == other.TableBlock.FilingPeriod[0];

            if (doYearsMatch && otherFilingPeriodIsQ1 && !currentFilingPeriodIsQ1)
            {
                nonQ1OrH1Table = other;
            }
            else if (doYearsMatch && !otherFilingPeriodIsQ1 && currentFilingPeriodIsQ1)
            {
                nonQ1OrH1Table = this;
            }
            else
            {
                return null;
            }

            return c =>
            {
                if (!nonQ1OrH1Table.ColumnHeaders.Values.Contains(c))
                {
                    return false;
                }

                // Check if the temporalText in the column is a months ended value
                List<int> currentTemporalTextsMonthsEnded = c.TemporalText.SelectMany(t => t.ParsedPeriodMonthsEnded).ToList();
                return currentTemporalTextsMonthsEnded.Count == 1 && ColumnHeaderInfo.MonthsEndedRefersToPeriodCumulativeColumn(currentTemporalTextsMonthsEnded.Single(), nonQ1OrH1Table.TableBlock.FilingPeriod.Substring(0, 2));
            };
        }

        /// <summary>
        /// Title lines are parsed as given, without the lowercasing and whitespace collapsing
        /// applied to cells; a null title list leaves TemporalTitlesAboveTable empty.
        /// </summary>
        private void LoadTitleAboveTable(TableBlock table)
        {
            if (table.TitleAboveTable != null)
            {
                foreach (var text in table.TitleAboveTable)
                {
                    if (TemporalText.TryParse(text, out var temporalText))
                    {
                        this.TemporalTitlesAboveTable.Add(temporalText);
                    }
                }
            }
        }
    }
}
