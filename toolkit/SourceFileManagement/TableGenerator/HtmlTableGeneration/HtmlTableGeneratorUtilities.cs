using MathNet.Numerics.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Castle.Core.Internal;
using HtmlAgilityPack;
using SourceFileManagement.TableGenerator.Constructs;

namespace SourceFileManagement.TableGenerator.HtmlTableGeneration
{
    /// <summary>
    /// This provides extension methods for basic parsing of simple well-formatted HTML.
    /// The intended approach is to extract the tables from the HTML and search for
    /// keywords in the table fields, akin to scraping PDFs.
    /// </summary>
    public static class HtmlTableGeneratorUtilities
    {
        private const int MAX_ALLOWED_HEADER_ROWS = 6;
        private const int ASSUMED_DESCRIPTION_COLUMN = 0;

        // Upper limits for colspan and rowspan as defined by the HTML table model.
        private const int MAX_COLSPAN = 1000;
        private const int MAX_ROWSPAN = 65534;

        /// <summary>
        /// Matches a cell that is only a currency symbol, optionally with a parenthesis and spaces,
        /// e.g. "$" or "($".
        /// </summary>
        public static readonly Regex EntireStringIsCurrencySymbol =
            new Regex(@"^\(?\s*\p{Sc}\s*\(?$", RegexOptions.Compiled);

        /// <summary>
        /// Matches a currency symbol followed by a digit, optionally with an opening parenthesis
        /// between, e.g. "$ (1".
        /// </summary>
        public static readonly Regex CurrencySymbolFollowedByNumeric =
            new Regex(@"\p{Sc}\s*\(?\s*\d", RegexOptions.Compiled);
        
        /// <summary>
        /// The lookahead leaves the digit in place, so "( 160" becomes "(160".
        /// </summary>
        private static readonly Regex OpeningParenthesisFollowedByWhiteSpaceAndNumber =
            new Regex(@"\(\s+(?=\d)", RegexOptions.Compiled);
        
        /// <summary>
        /// Matches "%", "%)" or "% )".
        /// </summary>
        private static readonly Regex PercentageInRightAdjacentCell =
            new Regex(@"^%\s*\)?$", RegexOptions.Compiled);

        private static readonly Regex WhitespaceFormatCharacters =
            new Regex(@"[\u200B\uFEFF]", RegexOptions.Compiled);

        // Unicode dash characters.
        private static readonly Regex DashCharacters = new Regex(
            @"[\u002D\u2010\u2011\u2012\u2013\u2014\u2015\uFE58\uFE63\uFF0D\u2E3A\u2E3B]", RegexOptions.Compiled);

        /// <summary>
        /// Gets all <c>table</c> nodes in an HTML document. These nodes are eventually translated
        /// into matrices mimicing the final "desired state" of each table in the HTML.
        /// </summary>
        public static HtmlNodeCollection GetTableNodes(HtmlDocument doc)
        {
            return doc.DocumentNode.SelectNodes("//table");
        }

        public static List<ColumnRowMatrix> GetAllIntermediateTableMatrices(HtmlDocument doc)
        {
            var tableNodes = GetTableNodes(doc);
            // SelectNodes returns null, not an empty collection, when no table exists.
            if (tableNodes == null) return new List<ColumnRowMatrix>();

            // A null matrix means the table had no rows; it and column-less matrices are dropped
            // before merging.
            var tableMatrices = tableNodes
                .Select(n => n.FullyTransformNodeToColumnRowMatrix())
                .Where(m => m != null && m.ColumnsCount > 0).ToList();

            return MergeAllDisconnectedMatrices(tableMatrices);
        }

        public static bool HasTableWithMinRowsAndColumns(HtmlDocument doc, int minRow, int minColumn)
        {
            List<ColumnRowMatrix> intermediateTableMatrices = GetAllIntermediateTableMatrices(doc);
            if (!intermediateTableMatrices.Any()) return false;
            return intermediateTableMatrices.Any(t => t.RowsCount >= minRow && t.ColumnsCount >= minColumn);
        }

        private static List<ColumnRowMatrix> MergeAllDisconnectedMatrices(List<ColumnRowMatrix> matrices)
        {
            // A matrix whose FirstNonHeaderRow is 0 counts as a continuation of the table before
            // it. The first matrix is skipped because it has no predecessor. The stored index is
            // its position in the unmodified list.
            var matricesToMerge = matrices
                .Select((m, i) => (m, i))
                .Skip(1)
                .Where(m => m.m.FirstNonHeaderRow == 0).ToList();
            // Walk candidates from last to first, so RemoveAt on a later index never shifts the
            // index of a candidate still to be handled. It also lets a run of continuation tables
            // collapse into the first one: with tables 1, 2 and 3, table 3 merges into 2, then 2
            // (now holding 3) merges into 1.
            foreach (var match in Enumerable.Reverse(matricesToMerge))
            {
                // MergeMatrices copies cell (j, k) for each of the upper matrix's columns, so only
                // matrices with equal column counts can be joined.
                if (matrices[match.Item2 - 1].ColumnsCount != match.Item1.ColumnsCount)
                {
                    continue;
                }

                // There are two types of cases that we need to test for handling here:
                //
                // Simple case: one consecutive html table directly beneath another, e.g.
                // <table>
                //     <tr>...</tr>
                //     <tr>...</tr>
                // </table>
                // <table>
                //     <tr>...</tr>
                //     <tr>...</tr>
                // </table>
                //
                // Unfortunately, for some input formats the tables are separated by un-needed HTML markup. This will 
                // need to throw away those divs to a place where all the needed tables end up being consecutively 
                // rooted. For example, the Microsoft XBRL files that aggregate their facts into a
                // `table.rendering.fact-block` will look like this:
                // <table>
                //     <!-- Table where most of the data is... -->
                //     <tr>...</tr>
                //     <tr>...</tr>
                // </table>
                // <div>
                //     <!-- Table with additional None Adjustment
                //      data is in a separate div->table branch -->
                //     <table>
                //         <tr>...</tr>
                //         <tr>...</tr>
                //     </table>
                // </div>
                //
                // In order to handle this second case, we can first generalize this as the case of two tables
                // that would be directly beneath one another, except for the intervening wrapping divs.
                var previousSibling = match.Item1.TableNodes.First()
                    .PreviousSibling; // Get full html table to de-fragment if topmost node is a wrapping div.
                if (previousSibling != null && previousSibling == matrices[match.Item2 - 1].TableNodes.Last())
                {
                    MergeMatrices(matrices[match.Item2 - 1], match.Item1);
                    matrices.RemoveAt(match.Item2);
                }
                else
                {
                    // And then in order to fully address this Microsoft XBRL input format, we handle cases where
                    // a preceding table in the "prior" div in this case being the tables that contribute to the 
                    // last step of the current topmost table -- the one with most of the data for the income statement
                    // (or whatever statement it is).
                    var previousCellParentNode = match.Item1.TableNodes.First().ParentNode;
                    if (previousCellParentNode != null && previousCellParentNode.Name == "div")
                    {
                        // Each SelectNodes returns null when nothing matches, hence the
                        // null-conditional chain; any missing step leaves this null and no merge
                        // happens.
                        var previousTableInPreviousDiv = previousCellParentNode
                            .SelectNodes("preceding-sibling::div")?.FirstOrDefault()?
                            .SelectNodes(".//table")?.LastOrDefault(); // May be null if wrapping `<div>`s are removed.
                        
                        if (previousTableInPreviousDiv != null &&
                            previousTableInPreviousDiv == matrices[match.Item2 - 1].TableNodes.Last())
                        {
                            MergeMatrices(matrices[match.Item2 - 1], match.Item1);
                            matrices.RemoveAt(match.Item2);
                        }
                    }
                }
            }

            return matrices;
        }

        private static void MergeMatrices(ColumnRowMatrix upperMatrixToMergeOnto, ColumnRowMatrix lowerMatrix)
        {
            // Lower rows get keys that continue from the upper matrix, e.g. 5 upper rows and 3
            // lower rows give new keys 5, 6 and 7.
            var rowOffset = upperMatrixToMergeOnto.RowsCount;
            for (var j = 0; j < lowerMatrix.RowsCount; j++)
            {
                for (var k = 0; k < upperMatrixToMergeOnto.ColumnsCount; k++)
                {
                    upperMatrixToMergeOnto
                        .GetColumnZeroIndexed(k).Add(rowOffset, lowerMatrix.GetCellZeroIndexed(j, k));
                }

                rowOffset++;
            }

            // After this, TableNodes.Last() is the lower table's final node, which is what the
            // sibling checks for the next merge compare against.
            upperMatrixToMergeOnto.TableNodes.AddRange(lowerMatrix.TableNodes);
        }

        /// <summary>
        /// Order matters. Duplicate-column removal relies on the colspan flags set while loading.
        /// Adjacent-cell merging must run before RemoveEmptyOrMergedColumns so donor cells are
        /// already flagged. Headers are detected last, on the cleaned matrix. A null matrix passes
        /// through every step.
        /// </summary>
        public static ColumnRowMatrix FullyTransformNodeToColumnRowMatrix(this HtmlNode htmlTableNode)
        {
            return htmlTableNode
                .LoadTableNodeIntoMatrixWithExpandedRowColumnSpans()
                .RemoveCompletelyDuplicatedColumns()
                .UpdateIntermediateMatrixByMergingRelevantAdjacentCells()
                .RemoveEmptyOrMergedColumns()
                .IdentifyAndLoadHeaders();
        }

        private static ColumnRowMatrix IdentifyAndLoadHeaders(this ColumnRowMatrix matrix)
        {
            if (matrix == null) return null;
            int potentialHeaders = 0;
            bool bottomRowsAreNumeric = false;
            // At most 7 rows are scanned at first. Empty, sub-header and title rows each raise the
            // limit, so they don't use up the header allowance.
            int upperRowLoopSearchLimit = (MAX_ALLOWED_HEADER_ROWS + 1);
            var potentialTitleRow = -1;
            for (int i = 0; i < matrix.RowsCount && i < upperRowLoopSearchLimit; i++)
            {
                List<string> rowValues = matrix.GetRowValues(i);
                bool allRowsAreNull = rowValues.All(v => string.IsNullOrEmpty(v));
                bool isSubHeader = IsSubHeader(rowValues);
                bool isTitleRow = !isSubHeader && IsTitle(rowValues);
                if (matrix.LastTitleRow == -1 && IsTitleWithSameDataEachCell(rowValues))
                {
                    potentialTitleRow = i;
                }

                // This only acts while LastTitleRow is -1. It is set at the first row with two or
                // more distinct values, to the latest all-identical row seen before it, or -1 if
                // there was none.
                if (!allRowsAreNull && HasDiffrentDataAcrossRow(rowValues) && matrix.LastTitleRow == -1)
                {
                    // RowNumber is set to potential potential title Row found.
                    matrix.LastTitleRow = potentialTitleRow;
                }

                if ((isSubHeader && bottomRowsAreNumeric) || HasDollarSign(rowValues) ||
                    HasMostlyNumericValuesOrCells(rowValues))
                {
                    // Trailing sub-header or empty rows just above the first data row count as
                    // data, not header. For example, row 0 holds column headings, row 1 is empty
                    // and row 2 is a sub-header: FirstNonHeaderRow = 2 - 1 = 1.
                    matrix.FirstNonHeaderRow = i - potentialHeaders;
                    return matrix;
                }
                // We ignore "sub header" rows in checking for when we've decoded headers
                // beyond the standard deivation check. That is, we continue counting rows
                // while performing other checks.
                // We do the same for if the whole row is empty because an empty first two rows
                // doesn't mean we exceeded max headers.
                else if (isSubHeader || allRowsAreNull)
                {
                    potentialHeaders++;
                    upperRowLoopSearchLimit++;
                }
                else if (isTitleRow)
                {
                    upperRowLoopSearchLimit++;
                    potentialHeaders = 0;
                }
                else
                {
                    // A row of varied, non-numeric text such as column headings. A sub-header that
                    // follows it is taken as the start of data.
                    bottomRowsAreNumeric = true;
                    potentialHeaders = 0;
                }
            }

            return matrix;
        }

        private static bool IsSubHeader(List<string> rowValues)
        {
            // Reads the first cell directly, so the row must have at least one value.
            return !string.IsNullOrEmpty(rowValues[0]) && rowValues.Skip(1).All(v => string.IsNullOrEmpty(v));
        }

        private static bool IsTitle(List<string> rowValues)
        {
            // Exactly one distinct non-empty value, e.g. ["Balance", "", "Balance"].
            var rowHashset = new HashSet<string>(rowValues.Where(v => !string.IsNullOrEmpty(v)));
            return rowHashset.Count() == 1;
        }

        private static bool IsTitleWithSameDataEachCell(List<string> rowValues)
        {
            var firstRowValue = rowValues.FirstOrDefault();
            // Every cell must equal the first, so ["A", "", "A"] fails.
            return !string.IsNullOrEmpty(firstRowValue) && rowValues.All(v => v == firstRowValue);
        }

        private static bool HasDiffrentDataAcrossRow(List<string> rowValues)
        {
            var rowHashset = new HashSet<string>(rowValues.Where(v => !string.IsNullOrEmpty(v)));
            return rowHashset.Count() > 1;
        }
        private static bool HasDollarSign(List<string> rowValues)
        {
            // The description column is never checked.
            return rowValues.Skip(1).Any(v => CurrencySymbolFollowedByNumeric.IsMatch(v));
        }
        
        private static bool HasMostlyNumericValuesOrCells(List<string> rowValues)
        {
            var valuesMinusTheFirst = rowValues.Skip(1);

            var numericCellCount = 0;
            var alphabeticCellCount = 0;
            var genericCellCount = 0;
            foreach (var value in valuesMinusTheFirst)
            {
                if (string.IsNullOrWhiteSpace(value)) continue;
                if (TemporalText.TryParse(value.ToLower(), out _)) numericCellCount++;
                else
                {
                    var numberyCharacterCount = 0;
                    var nonNumberyCharacterCount = 0;
                    var zeroCount = 0;
                    var letterCount = 0;

                    foreach (var character in value)
                    {
                        // Parentheses are ignored so a bracketed negative like "(1,200)" is judged
                        // by its digits alone.
                        if (character is '(' or ')') continue;

                        if (char.IsDigit(character) || DashCharacters.IsMatch(character.ToString()))
                        {
                            numberyCharacterCount++;

                            if (character == '0') zeroCount++;
                        }
                        else
                        {
                            nonNumberyCharacterCount++;

                            if (char.IsLetter(character)) letterCount++;
                        }
                    }

                    // "1,234" (4 digits vs 1 comma) and "—" count as generic. "N/A" counts as
                    // alphabetic. Text whose only digits are zeros and that has two or more
                    // letters, e.g. "00ab", is also alphabetic.
                    if (nonNumberyCharacterCount > numberyCharacterCount ||
                        (numberyCharacterCount == zeroCount && letterCount > 1))
                        alphabeticCellCount++;
                    else genericCellCount++;
                }
            }

            // True only when at least one cell looks numeric and such cells are at least as many
            // as date-like and text cells combined. Empty and whitespace cells are ignored.
            return genericCellCount > 0 && (genericCellCount >= numericCellCount + alphabeticCellCount);
        }

        /// <summary>
        /// This function builds an intermediate matrix that acts as a stepping stone between the transformation
        /// of the HTML (including things like updating the final location of the raw HTML to represent a
        /// row/column spanned cell), and then eventually the final Column row matrix (where the end "format"
        /// -- cleaned up to 90+ % -- of the underlying numbers are preserved).
        /// </summary>
        internal static ColumnRowMatrix LoadTableNodeIntoMatrixWithExpandedRowColumnSpans(this HtmlNode htmlTableNode)
        {
            // Keyed by column first, then row.
            var matrix = new Dictionary<int, Dictionary<int, IntermediateMatrixCell>>();
            var tableRowNodes = htmlTableNode.SelectNodes(".//tr");

            if (tableRowNodes == null)
            {
                return null;
            }

            var row = 0;
            foreach (var rowNode in tableRowNodes)
            {
                // Only direct td/th children of this row are read.
                var tableElementNodes = rowNode.SelectNodes("./td|./th");
                if (tableElementNodes == null)
                {
                    // A row with no cells still uses up a row index, so later rows keep their
                    // positions.
                    row++;
                    continue;
                }

                var activeTableElementNodes = tableElementNodes.Where(n =>
                    !n.GetAttributeValue("style", "").Contains("display:none"));

                var columnOffset = 0;

                foreach (var tableElementNode in activeTableElementNodes)
                {
                    // HtmlAgilityPack returns the default 1 when the attribute is missing or not
                    // an integer.
                    var colspan = Math.Min(tableElementNode.GetAttributeValue("colspan", 1), MAX_COLSPAN);
                    // Rowspan is also clamped to the rows that remain, e.g. 10 rows, row 8,
                    // rowspan 5 gives 2, so no span reaches past the last tr.
                    var rowspan = Math.Min(tableElementNode.GetAttributeValue("rowspan", 1),
                        Math.Min(MAX_ROWSPAN, tableRowNodes.Count - row));
                    (var innerText, var cleanText) = GetNodeInnerText(tableElementNode);
                    while (matrix.ContainsKey(columnOffset) && matrix[columnOffset].ContainsKey(row)) columnOffset++;

                    for (var rowspanOffset = row; rowspanOffset < row + rowspan; rowspanOffset++)
                    {
                        for (var colspanOffset = columnOffset; colspanOffset < columnOffset + colspan; colspanOffset++)
                        {
                            if (matrix.ContainsKey(colspanOffset) == false)
                            {
                                matrix.Add(colspanOffset, new Dictionary<int, IntermediateMatrixCell>());
                            }

                            // A position already filled by an earlier rowspan is never
                            // overwritten.
                            if (matrix[colspanOffset].ContainsKey(rowspanOffset) == false)
                            {
                                // In a span, the first column is flagged as the start and the rest
                                // as duplicates; single-column cells get neither flag. Colspan 3
                                // at column 2 gives a start at 2 and duplicates at 3 and 4.
                                var isColSpanExpansion = colspan > 1;
                                var isStartOfColSpanExpansion = colspanOffset == columnOffset;
                                matrix[colspanOffset].Add(rowspanOffset,
                                    new IntermediateMatrixCell(tableElementNode,
                                        innerText, cleanText,
                                        isColSpanExpansion && isStartOfColSpanExpansion,
                                        isColSpanExpansion && !isStartOfColSpanExpansion, false));
                            }
                        }
                    }

                    columnOffset += colspan;
                }

                row++;
            }

            if (matrix.IsNullOrEmpty()) return null;
            int rows;
            // Every column is padded with empty filler cells up to the highest row index in any
            // column, so all columns cover rows 0 to overallMax.
            var overallMax = matrix.Max(kvp => kvp.Value.Max(v => v.Key));
            foreach (var columnData in matrix)
            {
                for (rows = 0; rows <= overallMax; rows++)
                {
                    if (!matrix[columnData.Key].ContainsKey(rows))
                        matrix[columnData.Key][rows] = new IntermediateMatrixCell(null, "", "", false, false, true);
                }
            }

            var rowValues0Indexed = htmlTableNode.GetTitleAboveTable();
            
            return new ColumnRowMatrix(matrix, htmlTableNode, rowValues0Indexed);
        }

        // Basic extraction of HTML text without all the markup.
        private static (string, string) GetNodeInnerText(HtmlNode node)
        {
            HtmlNodeCollection textChildren = node?.SelectNodes(".//text()");
            if (textChildren == null || !textChildren.Any()) return (string.Empty, string.Empty);

            // Text inside sup elements is dropped and the remaining text nodes are joined with
            // single spaces.
            var innerText = string.Join(" ",
                textChildren.Where(n => n.ParentNode.Name != "sup").Select(n => HttpUtility.HtmlDecode(n.InnerText)));

            // Handle zero-width space, and byte-order mark (unicode whitespace characters that
            // duplcate finanical statements may introduce because they break apart parentehsized
            // information by unnecessarily encoding a &#8203;.
            // See for example, alphabet 10-k page 20 of 43 for the balance sheet table, where
            // they use parentheses and a zero width space (&#8203) to break apart the numeric block
            // being rendered on several lines.
            // Our use of this space is that because it is a whitespace character, we
            // can reconstruct an originally cohesive whole if we remove invisible whitespace
            // (including invisible characters that do not break apart words in the rendered
            // text, e.g., the &#65279) and then put those pieces back together, where
            // the tokenizer most likely breaks up "([zeroWidthSpace])(160,120)* "
            // (includes the asterisk in that final token) into
            // two separate tokens: ['(', '160,120)*'].
            // The following does this:
            innerText = WhitespaceFormatCharacters.Replace(innerText, String.Empty);

            // The clean text is trimmed, "( 160" becomes "(160", and every whitespace character,
            // including non-breaking space, becomes a plain space.
            var alternateWhitespaceUnificationText = innerText.Trim();
            alternateWhitespaceUnificationText = OpeningParenthesisFollowedByWhiteSpaceAndNumber.Replace(
                alternateWhitespaceUnificationText, "(");
            alternateWhitespaceUnificationText = new string(alternateWhitespaceUnificationText
                .Select(c => char.IsWhiteSpace(c) ? ' ' : c).ToArray());

            return (innerText, alternateWhitespaceUnificationText);
        }

        internal static ColumnRowMatrix RemoveCompletelyDuplicatedColumns(this ColumnRowMatrix matrix)
        {
            if (matrix == null) return null;
            var columnsToBeRemoved = new List<int>();
            for (var i = 1; i < matrix.ColumnsCount; i++)
            {
                var currentColumnMatchesPreviousColumn = true;
                foreach (var element in matrix.GetColumnZeroIndexed(i))
                {
                    if (element.Value.IsDuplicatedFromLeftCellViaColSpanExpansion) continue;
                    // Spanned copies are skipped, so a column made only of colspan duplicates
                    // always matches its left neighbour. Three identical columns leave only the
                    // first.
                    if (element.Value.UpdatedCleanText != matrix.GetCellZeroIndexed(element.Key, i - 1).UpdatedCleanText)
                    {
                        currentColumnMatchesPreviousColumn = false;
                        break;
                    }
                }


                if (currentColumnMatchesPreviousColumn)
                {
                    columnsToBeRemoved.Add(i);
                }
            }

            // Removal waits until the scan ends so column indices stay fixed during comparison.
            // ResetColumnIndices runs once afterwards.
            foreach (var column in columnsToBeRemoved)
            {
                matrix.Matrix.Remove(column);
            }

            matrix.ResetColumnIndices();

            return matrix;
        }

        internal static ColumnRowMatrix RemoveEmptyOrMergedColumns(this ColumnRowMatrix matrix)
        {
            if (matrix == null) return null;
            var columnsToBeRemoved = new List<int>();
            // Captured before any removal and passed on to the rightmost-column check.
            var columnsCount = matrix.ColumnsCount;
            for (var i = 0; i < matrix.ColumnsCount; i++)
            {
                var columnIsEligibleForDeleting = true;
                foreach (var element in matrix.GetColumnZeroIndexed(i))
                {
                    if (!CellIsEligibleForDeleting(matrix, element.Value, element.Key, i, columnsCount))
                    {
                        columnIsEligibleForDeleting = false;
                        break;
                    }
                }

                // A column is dropped only when every cell in it qualifies.
                if (columnIsEligibleForDeleting)
                {
                    columnsToBeRemoved.Add(i);
                }
            }

            foreach (var column in columnsToBeRemoved)
            {
                matrix.Matrix.Remove(column);
            }

            matrix.ResetColumnIndices();

            return matrix;
        }

        private static bool CellIsEligibleForDeleting(ColumnRowMatrix matrix,
            IntermediateMatrixCell cell, int row, int column, int columnsCount)
        {
            return cell.IsDuplicatedFromLeftCellViaColSpanExpansion ||
                   CellIsStartOfColExpansionAndAdjacentRightCellContainsSameOrMoreInformation(
                       matrix, row, column, columnsCount) ||
                   cell.EntireTextContentWasMergedIntoAdjacentCell ||
                   string.IsNullOrEmpty(cell.UpdatedCleanText);
        }

        /// <summary>
        /// The start cell of a span is redundant when the next column holds a duplicate from the
        /// same span whose text is at least as long. The rightmost column has no neighbour to
        /// compare.
        /// </summary>
        private static bool CellIsStartOfColExpansionAndAdjacentRightCellContainsSameOrMoreInformation(
            ColumnRowMatrix matrix, int zeroIndexedRow, int zeroIndexedColumn, int columnsInMatrix)
        {
            var currentCell = matrix.GetCellZeroIndexed(zeroIndexedRow, zeroIndexedColumn);
            return currentCell.IsStartOfColSpanExpansion &&
                   zeroIndexedColumn + 1 != columnsInMatrix && // Edge case: not rightmost in table.
                   matrix.GetCellZeroIndexed(zeroIndexedRow, zeroIndexedColumn + 1)
                       .IsDuplicatedFromLeftCellViaColSpanExpansion &&
                   matrix.GetCellZeroIndexed(zeroIndexedRow, zeroIndexedColumn + 1).UpdatedCleanText.Length >=
                   currentCell.UpdatedCleanText.Length;
        }

        internal static ColumnRowMatrix UpdateIntermediateMatrixByMergingRelevantAdjacentCells(
            this ColumnRowMatrix matrix)
        {
            if (matrix == null) return null;

            // The last column is skipped because it has no right neighbour. Examples: "$" |
            // "1,200" gives "$ 1,200" in the right cell, "12.5" | "%" gives "12.5%" in the left,
            // and "(45" | ")" gives "(45)".
            for (var j = 0; j < matrix.Matrix.Count; j++)
            {
                if (j != matrix.Matrix.Count - 1)
                {
                    foreach (var element in matrix.GetColumnZeroIndexed(j))
                    {
                        var currentCell = element.Value;
                        var adjacentCell = matrix.GetCellZeroIndexed(element.Key, j + 1);

                        // Filler padding cells never donate or receive text.
                        if (currentCell.IsFillerCell || adjacentCell.IsFillerCell) continue;

                        if (LeftCellIsCurrencySymbolForRightCell(currentCell, adjacentCell))
                        {
                            MergeCellTextToAnotherCell(
                                currentCell, adjacentCell, CellTextMergeStrategy.Prepend, " ");
                        }
                        else if (RightCellIsPercentForLeftCell(currentCell, adjacentCell) ||
                                 RightCellIsClosingParenthesisForLeftCell(currentCell, adjacentCell))
                        {
                            // Perform a left cell -> right cell append, so that original HTML ordering is
                            // maintained.
                            MergeCellTextToAnotherCell(
                                adjacentCell, currentCell, CellTextMergeStrategy.Append, "");
                        }
                    }
                }
            }

            return matrix;
        }

        private static bool LeftCellIsCurrencySymbolForRightCell(IntermediateMatrixCell left,
            IntermediateMatrixCell right)
        {
            return EntireStringIsCurrencySymbol.IsMatch(left.UpdatedCleanText) &&
                   !char.IsLetter(right.UpdatedCleanText.FirstOrDefault());
        }

        private static bool RightCellIsPercentForLeftCell(IntermediateMatrixCell left, IntermediateMatrixCell right)
        {
            return PercentageInRightAdjacentCell.IsMatch(right.UpdatedCleanText) &&
                   !char.IsLetter(left.UpdatedCleanText.LastOrDefault());
        }

        private static bool RightCellIsClosingParenthesisForLeftCell(IntermediateMatrixCell left,
            IntermediateMatrixCell right)
        {
            // An empty left cell yields '\0', which is not numeric, so it never takes a closing
            // parenthesis.
            return right.UpdatedCleanText.StartsWith(")") && char.IsNumber(left.UpdatedCleanText.LastOrDefault());
        }

        private enum CellTextMergeStrategy
        {
            Append,
            Prepend
        }

        private static void MergeCellTextToAnotherCell(IntermediateMatrixCell cellToMergeTextFrom,
            IntermediateMatrixCell cellToMergeTextTo, CellTextMergeStrategy mergeStrategy, string seperator)
        {
            if (mergeStrategy == CellTextMergeStrategy.Append)
            {
                cellToMergeTextTo.UpdatedCleanText = cellToMergeTextTo.UpdatedCleanText + seperator +
                                                     cellToMergeTextFrom.UpdatedCleanText;
                cellToMergeTextTo.Nodes.AddRange(cellToMergeTextFrom.Nodes);
            }
            else if (mergeStrategy == CellTextMergeStrategy.Prepend)
            {
                cellToMergeTextTo.UpdatedCleanText = cellToMergeTextFrom.UpdatedCleanText + seperator +
                                                     cellToMergeTextTo.UpdatedCleanText;
                // Nodes keep the same order as the merged text.
                cellToMergeTextTo.Nodes.InsertRange(0, cellToMergeTextFrom.Nodes);
            }
            else
            {
                throw new ArgumentException("mergeStrategy was not an expected type.");
            }

            // The donor is flagged so RemoveEmptyOrMergedColumns can drop it. The receiver is
            // cleared so a cell holding merged text is never deleted, even if it had donated
            // before.
            cellToMergeTextFrom.EntireTextContentWasMergedIntoAdjacentCell = true;
            cellToMergeTextTo.EntireTextContentWasMergedIntoAdjacentCell = false;
        }

        internal static List<string> GetTitleAboveTable(this HtmlNode htmlTableNode)
        {
            var htmlCenterDiv = htmlTableNode.ParentNode;
            var rowsToLookBelowHtmlTableFor = 2;
            var topRow = htmlCenterDiv.PreviousSibling;
            var newString = new List<string>();

            // Three preceding siblings of the table's parent are checked, nearest first. A centred
            // sibling is skipped but still counts toward the three.
            for (var i = 0; i <= rowsToLookBelowHtmlTableFor; i++)
            {
                if (topRow != null)
                {
                    if (topRow.Attributes["style"] != null && CheckIfDivIsCenterText(topRow))
                    {
                        topRow = topRow.PreviousSibling;
                        continue;
                    }
                    
                    topRow.ChildNodes.ToList()
                        .ForEach((child) => CheckFontWeightAndAddText(child, newString));
                }
                else if (topRow == null) break;
                topRow = topRow.PreviousSibling;
            }

            return newString;
        }

        private static void CheckFontWeightAndAddText(HtmlNode child, List<string> newString)
        {
            if (child.Attributes["style"] == null) return;
            // Split each styling into its properties.
            foreach (var styling in child.Attributes["style"].Value.Split(';'))
            {
                var styleSplit = styling.Split(':');
                if (styleSplit[0].ToLower() != "font-weight") continue;
                // Bold means a numeric weight of 700 or more, or the value "bold".
                var isTextAtTop =
                    int.TryParse(styleSplit[1], out var textWeight) && textWeight >= 700 ||
                    styleSplit[1].ToLower() == "bold";
                if (!isTextAtTop) continue;
                // Only bold text under 100 characters is kept, and each child adds at most one
                // entry.
                if (child.InnerText.Length < 100)
                {
                    newString.Add(child.InnerText);
                    return;
                }
            }
        }

        private static bool CheckIfDivIsCenterText(HtmlNode previousSibling)
        {
            foreach (var styling in previousSibling.Attributes["style"].Value.Split(';'))
            {
                var styleSplit = styling.Split(':');
                if (styleSplit[0].ToLower() != "text-align") continue;
                if (styleSplit[1].ToLower() == "center") return true;
            }

            return false;
        }
    }
}
