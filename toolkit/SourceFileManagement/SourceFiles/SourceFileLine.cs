/*
 * Turns one raw text line, or one row of a table block, into a SourceFileLine. It extracts numeric
 * values with their positions, sign and percent flags, and a clean line made of the letters (plus
 * digits from failed number parses) used as a lookup key. ExtractValuesFromLine scans the line
 * once from left to right. It collects runs of digits, commas and periods, and closes a value when
 * the next character cannot continue it. Helpers then look left and right for parentheses, minus
 * signs before currency symbols, stand-alone dashes meaning zero, and trailing percent signs. The
 * dash and percent rules only apply at or after a known table column start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SourceFileManagement.TableGenerator;
using SourceFileManagement.TableGenerator.Constructs;

namespace SourceFileManagement.SourceFiles
{
    public class SourceFileLine
    {
        /// <summary>
        /// Strips everything except ASCII letters, digits, commas and periods; for example, "Net
        /// (loss): $1,200" becomes "Netloss1,200".
        /// </summary>
        public static readonly Regex FilteredLineRegex = new Regex(@"[^a-zA-Z0-9,.]");
        /// <summary>
        /// Characters treated as a stand-alone dash that can stand for zero in a table column.
        /// </summary>
        public static readonly char[] DashCharacterValues = new[] { '-', '־', '᠆', '‐', '‑', '‒', '–', '—', '―', '⸺', '⸻', '﹘', '﹣', '－', '�' };

        /// <summary>
        /// Flattens the symbol lists of every currency into one distinct list, used to step over a
        /// currency symbol when looking for a minus sign.
        /// </summary>
        private static List<string> CurrencySymbols { get; } = GardaNia.Constants.NumberFormat.CurrencyToSymbolMap.Values
            .SelectMany(v => v)
            .Distinct()
            .ToList();

        /// <summary>
        /// Longer text lines are emptied after a warning, and longer table cells are emptied
        /// without one.
        /// </summary>
        private const int MAX_LENGTH_TO_CONSIDER_VALID = 2000;
        /// <summary>
        /// A comma stays inside a number only when all of the next three characters are digits.
        /// </summary>
        private const int MinNumberOfDigitsToDetermineCommaAsPartOfNumber = 3;

        public static (IEnumerable<ExtractedValue> values, string cleanLine) ExtractValuesFromLine(string extractedFrom, int? tableColumnStartIndex)
        {
            // A stack lets Peek reach the latest value for percent assignment; Reverse at the end
            // restores left-to-right order.
            var values = new Stack<ExtractedValue>();
            int valueExtractionOrder = 1;

            var valueTextBuilder = new List<char>();
            // Keeping track of letters in a line improves data quality. We can check to see if we are parsing the number of a ticker or an attached letter such as (1) vs 1 vs 1A
            var letters = new char[extractedFrom.Length];
            var letterCounter = 0;

            for (var characterIndex = 0;
                characterIndex < extractedFrom.Length;
                characterIndex++)
            {
                var character = extractedFrom[characterIndex];

                var atEndOfLine = extractedFrom.Length.Equals(characterIndex + 1);
                var atEndMinus1Line = extractedFrom.Length.Equals(characterIndex + 2);
                var nextCharWhiteSpace = !atEndOfLine &&
                    Char.IsWhiteSpace(extractedFrom[characterIndex + 1]);

                // True when the next character could continue a number: a digit, or a comma or
                // period that is followed by a non-whitespace character.
                var nextCharUnknown =
                    !atEndOfLine &&
                    (Char.IsDigit(extractedFrom[characterIndex + 1]) ||
                    (extractedFrom[characterIndex + 1].Equals(',') && !atEndMinus1Line && !Char.IsWhiteSpace(extractedFrom[characterIndex + 2])) ||
                    (extractedFrom[characterIndex + 1].Equals('.') && !atEndMinus1Line && !Char.IsWhiteSpace(extractedFrom[characterIndex + 2])));

                var definitelyPartOfNumber = false;
                if (Char.IsDigit(character))
                {
                    valueTextBuilder.Add(character);
                }
                else if (valueTextBuilder.Count > 0 && character.Equals(',') && !nextCharWhiteSpace)
                {
                    // If any of the next three characters is missing or is not a digit, the comma
                    // ends the number and the flag is set. For example, "1,234" keeps its comma,
                    // but "12,5" yields 12 and then 5.
                    for (var j = 1; j <= MinNumberOfDigitsToDetermineCommaAsPartOfNumber; j++)
                    {
                        var lookAheadIndex = characterIndex + j;
                        if (lookAheadIndex >= extractedFrom.Length ||
                            !Char.IsDigit(extractedFrom[lookAheadIndex]))
                        {
                            definitelyPartOfNumber = true;
                            break;
                        }
                    }

                    if (!definitelyPartOfNumber)
                    {
                        valueTextBuilder.Add(character);
                    }
                }  
                else if (character.Equals('.') && !nextCharWhiteSpace)
                {
                    valueTextBuilder.Add(character);
                }
                else if (Char.IsLetter(character))
                {
                    letters[letterCounter++] = character;
                }

                // A value closes at the end of the line, before whitespace, before any character
                // that cannot continue it, or at a terminating comma.
                if (valueTextBuilder.Count > 0 && (atEndOfLine || nextCharWhiteSpace || !nextCharUnknown || definitelyPartOfNumber))
                {
                    var valueText = new string(valueTextBuilder.ToArray());
                    if (double.TryParse(valueText, out var value))
                    {
                        // When a comma ended the number, the comma sits at characterIndex, so the
                        // value ends one character earlier.
                        var valueEndIndex = definitelyPartOfNumber ? characterIndex - 1 : characterIndex;
                        var valueStartIndex = valueEndIndex - valueText.Length + 1;
                        // The extraction order only advances for values actually pushed, so the
                        // numbers stay consecutive.
                        values.Push(new ExtractedValue(extractedFrom, value, valueText, valueStartIndex, valueExtractionOrder++, IsParsedValueNegative(extractedFrom, valueStartIndex, valueEndIndex)));
                    }
                    else
                    {
                        // Add the characters to the header - keeping the numbers is beneficial because building the header components uses this process.
                        foreach (var c in valueTextBuilder.Where(char.IsLetterOrDigit))
                        {
                            letters[letterCounter++] = c;
                        }
                    }

                    valueTextBuilder.Clear();
                }
                else if (IsCharacterDashRepresenting0InTable(extractedFrom, characterIndex, tableColumnStartIndex))
                {
                    values.Push(new ExtractedValue(extractedFrom, 0, "-", characterIndex, valueExtractionOrder++, false));
                }
                else if (values.Any() && IsCharacterPercentageAssignedToLatestExtractedValue(extractedFrom, characterIndex, tableColumnStartIndex, values.Peek()))
                {
                    values.Peek().AssignPercentageSign(characterIndex);
                }
            }

            var cleanLine = new string(letters, 0, letterCounter);
            return (values.Reverse(), cleanLine);
        }

        private static bool IsParsedValueNegative(string extractedFrom, int valueStartIndex, int valueEndIndex)
        {
            // A value counts as negative if it is wrapped in parentheses, or if a minus sign sits
            // just before it.
            return ValueSurroundedByParenthesis(extractedFrom, valueStartIndex, valueEndIndex)
                || ValueHasNegativeSign(extractedFrom, valueStartIndex);
        }

        private static bool ValueSurroundedByParenthesis(string extractedFrom, int valueStartIndex, int valueEndIndex)
        {
            var foundOpenParenthesis = false;
            // Only whitespace may separate the value from the opening parenthesis; anything else,
            // or reaching the line start, means not wrapped.
            for (var i = valueStartIndex - 1; i >= 0; --i)
            {
                if (extractedFrom[i] == '(')
                {
                    foundOpenParenthesis = true;
                    break;
                }

                if (!Char.IsWhiteSpace(extractedFrom[i]))
                {
                    return false;
                }
            }

            if (!foundOpenParenthesis)
            {
                return false;
            }

            for (var i = valueEndIndex + 1; i < extractedFrom.Length; ++i)
            {
                if (extractedFrom[i] == ')')
                {
                    return true;
                }

                // After the value, only whitespace or '%' may come before the ')', so "( 12 %)"
                // counts as wrapped but "(12 a)" does not.
                if (!Char.IsWhiteSpace(extractedFrom[i]) && extractedFrom[i] != '%')
                {
                    return false;
                }
            }

            return false;
        }

        private static bool ValueHasNegativeSign(string extractedFrom, int valueStartIndex)
        {
            const int negativeSignMaxDistanceFromValueStart = 4;

            // Looks at most four characters to the left of the value for a plain '-'; other dash
            // characters are not counted here.
            var startIndexToLook = Math.Max(0, valueStartIndex - negativeSignMaxDistanceFromValueStart);

            for (var i = valueStartIndex - 1; i >= startIndexToLook; --i)
            {
                var currentCharacter = extractedFrom[i];

                if (currentCharacter == '-')
                {
                    return true;
                }

                var foundCurrency = false;
                foreach (var currency in CurrencySymbols)
                {
                    var currencyStartIndex = i - currency.Length + 1;
                    if (currencyStartIndex < 0
                        || extractedFrom.Substring(currencyStartIndex, currency.Length) != currency)
                    {
                        continue;
                    }

                    // A currency symbol ending at this character is skipped whole, and the
                    // four-character window restarts before it. For example, in "-$ 5" the '$' is
                    // skipped and the '-' is then found.
                    i = currencyStartIndex;
                    startIndexToLook = Math.Max(0, i - negativeSignMaxDistanceFromValueStart);
                    foundCurrency = true;
                    break;
                }

                if (foundCurrency)
                {
                    continue;
                }

                // Any other non-whitespace character ends the search with no sign found.
                if (!Char.IsWhiteSpace(currentCharacter))
                {
                    return false;
                }
            }

            return false;
        }

        private static bool IsCharacterPercentageAssignedToLatestExtractedValue(string extractedFrom, int characterIndex, int? tableColumnStartIndex, ExtractedValue latestExtractedValue)
        {
            // Requires a '%', a known column start, and a latest value that starts at or after
            // that column start.
            if (!(extractedFrom[characterIndex] == '%'
                && tableColumnStartIndex.HasValue
                && (latestExtractedValue.ParsedAtIndex >= tableColumnStartIndex.Value)))
            {
                return false;
            }

            // The text checked runs from the end of the latest value (its ParsedAtIndex plus the
            // length of ParsedValue) up to the '%'.
            var startTextIndex = latestExtractedValue.ParsedAtIndex + latestExtractedValue.ParsedValue.Length;
            var lengthOfPotentialPercentageText = characterIndex - startTextIndex;
            var potentialPercentageText = extractedFrom.Substring(startTextIndex, lengthOfPotentialPercentageText);

            // Only whitespace or ')' may sit between, so "12 %" and "(12)%" both attach.
            return potentialPercentageText.All(c => Char.IsWhiteSpace(c) || c.Equals(')'));
        }

        private static bool IsCharacterDashRepresenting0InTable(string extractedFrom, int characterIndex, int? tableColumnStartIndex)
        {
            if (!(tableColumnStartIndex.HasValue
                && characterIndex >= tableColumnStartIndex.Value
                && DashCharacterValues.Contains(extractedFrom[characterIndex])))
            {
                return false;
            }

            // Up to four characters to the left may only be space, tab or '('; a tab or the line
            // start ends the check early.
            for (int i = 1; i <= 4; i++)
            {
                if (characterIndex - i < 0)
                {
                    break;
                }

                var priorCharacter = extractedFrom[characterIndex - i];
                if ((priorCharacter != '\t') && (priorCharacter != ' ') && (priorCharacter != '('))
                {
                    return false;
                }
                if (priorCharacter == '\t')
                {
                    break;
                }
            }

            // The same rule applies to the right, with ')' allowed instead of '('. For example,
            // "\t - \t" counts as zero, while "1-2" or "--" do not.
            for (int i = 1; i <= 4; i++)
            {
                if (characterIndex + i >= extractedFrom.Length)
                {
                    break;
                }

                var nextCharacter = extractedFrom[characterIndex + i];
                if ((nextCharacter != '\t') && (nextCharacter != ' ') && (nextCharacter != ')'))
                {
                    return false;
                }
                if (nextCharacter == '\t')
                {
                    break;
                }
            }

            return true;
        }

        public SourceFileLine(SourceFile sourceFile, string originalLine, int lineIndex, int lineStartIndex)
        {
            SourceFile = sourceFile;
            LineIndex = lineIndex;
            LineStartIndex = lineStartIndex;

            // The warning logs the first 100 characters, then the line is emptied, so it
            // contributes no values and no clean text.
            if (originalLine.Length > MAX_LENGTH_TO_CONSIDER_VALID)
            {
                sourceFile.Logger.Warning("Discarding source file line because it was too long to be considered valid. Line: {line}, Line Start: {lineStart}", ToString(), originalLine.Substring(0, 100));
                originalLine = string.Empty;
            }

            OriginalLine = originalLine;
            FilteredLine = FilteredLineRegex.Replace(originalLine, string.Empty);
            // Table components are identified while only OriginalLine and FilteredLine are set;
            // Values and CleanLine come afterwards.
            LineTableComponents = LineTableComponents.IdentifyAndCreateTableComponents(this);

            // A null column start means this is not a table line, which turns off the dash-as-zero
            // and percent rules for it.
            var extractionResult = ExtractValuesFromLine(OriginalLine, LineTableComponents?.ColumnsStartIndex);
            Values = extractionResult.values.Select(v => new SourceFileTableValue(this, v)).ToList();
            CleanLine = extractionResult.cleanLine;

            if (LineTableComponents != null)
            {
                // SetValuesInTableColumns is called only once Values has been filled.
                LineTableComponents.SetValuesInTableColumns();
                Type = LineType.Table;
            }
            else
            {
                Type = LineType.Other;
            }
        }

        public SourceFileLine(SourceFile sourceFile, TableBlock table, int rowIndex)
        {
            // Cells are ordered by column so the tab-joined text and the extracted values follow
            // left-to-right order; LineIndex stays 0 and LineTableComponents stays null.
            var cellsInRow = table.CellsInRow(rowIndex).OrderBy(c => c.ColumnIndex);

            SourceFile = sourceFile;
            OriginalLine = string.Join("\t", cellsInRow.Select(c => c.Text));
            Values = new List<SourceFileTableValue>();
            Type = LineType.Table;
            FilteredLine = FilteredLineRegex.Replace(OriginalLine, string.Empty);

            // The clean line comes from the first cell only, e.g. a row label; a row with no cells
            // makes First throw.
            var cleanText = CellBlockMapper.GetCleanText(cellsInRow.First().Text);
            CleanLine = ExtractValuesFromLine(cleanText, 0).cleanLine;

            foreach (var cell in cellsInRow)
            {
                if (cell.Text.Length > MAX_LENGTH_TO_CONSIDER_VALID)
                {
                    // Empties an oversized cell in place, so the shared cell object itself is
                    // changed.
                    cell.Text = string.Empty;
                }

                cleanText = CellBlockMapper.GetCleanText(cell.Text);
                var (values, _) = ExtractValuesFromLine(cleanText, 0);

                cell.ParentTable = table;
                // The shared cell is changed: it gains its parent table, its text is replaced by
                // the cleaned text, and its mapped values are reset before being refilled below.
                cell.Text = cleanText;
                cell.MappedSourceFileValues = new List<SourceFileTableValue>();

                foreach (var v in values)
                {
                    // Linking each value to its cell is what TableBlock, TableBlockRowIndex and
                    // IsPartOfTable rely on later.
                    var sourceFileTableValue = new SourceFileTableValue(this, v)
                    {
                        TableCell = cell
                    };
                    cell.MappedSourceFileValues.Add(sourceFileTableValue);
                    Values.Add(sourceFileTableValue);
                }
            }
        }

        public SourceFileLine(SourceFile sourceFile, string originalLine)
        {
            SourceFile = sourceFile;
            OriginalLine = originalLine;
            FilteredLine = FilteredLineRegex.Replace(originalLine, string.Empty);
            Values = new List<SourceFileTableValue>();

            // Only the clean line is kept; the extracted values are not stored, so Values stays
            // empty and LineIndex stays 0.
            var extractionResult = ExtractValuesFromLine(OriginalLine, 0);
            CleanLine = extractionResult.cleanLine;

            Type = LineType.Other;
        }

        public SourceFile SourceFile { get; set; }
        public string OriginalLine { get; set; }
        public string FilteredLine { get; set; }
        public int LineIndex { get; set; }
        public int LineStartIndex { get; set; }
        public List<SourceFileTableValue> Values { get; }
        public string CleanLine { get; set; }
        public LineType Type { get; set; }
        public LineTableComponents LineTableComponents { get; }

        /// <summary>
        /// Both properties come from the first value linked to a cell, so a table row with no
        /// numeric values reports null.
        /// </summary>
        public TableBlock TableBlock => Values.FirstOrDefault(v => v.TableCell != null)?.TableCell.ParentTable;
        public int? TableBlockRowIndex => Values.FirstOrDefault(v => v.TableCell != null)?.TableCell.RowIndex;

        public bool IsPartOfTable()
        {
            // In text mode, a line is part of a table when it has table components; with a
            // generator result, it must have a value linked to a table cell.
            return SourceFile.TableGeneratorResult == null ? (LineTableComponents != null) : (TableBlock != null);
        }

        public override string ToString()
        {
            return $"Line: {LineIndex} (1-indexed: {LineIndex + 1}), File: {SourceFile}, Text: {OriginalLine}";
        }

        public enum LineType
        {
            Table,
            Other
        }
    }
}
