/*
 * Represents one cell of an intermediate matrix built from HTML table nodes, keeping the raw
 * decoded text, the cleaned text and flags that mark column-span expansion, filler cells and text
 * merged into a neighbour.
 */
using System.Collections.Generic;
using HtmlAgilityPack;

namespace SourceFileManagement.TableGenerator.HtmlTableGeneration
{
    public class IntermediateMatrixCell
    {
        public IntermediateMatrixCell(HtmlNode? node, string decodedInnerRawText, string cleanText, bool isStartOfColSpanExpansion, bool isDuplicatedFromLeftCellViaColSpanExpansion, bool isFillerCell)
        {
            // A null node gives an empty list, so Nodes starts non-null either way.
            Nodes = node != null
                ? new List<HtmlNode> { node }
                : new List<HtmlNode>();
            OriginalRawText = decodedInnerRawText;
            UpdatedCleanText = cleanText;

            IsDuplicatedFromLeftCellViaColSpanExpansion = isDuplicatedFromLeftCellViaColSpanExpansion;
            IsStartOfColSpanExpansion = isStartOfColSpanExpansion;
            IsFillerCell = isFillerCell;
        }

        public List<HtmlNode> Nodes { get; set; }
        public bool IsFillerCell { get; set; }
        public string OriginalRawText { get; set; }
        public string UpdatedCleanText { get; set; }
        public bool IsDuplicatedFromLeftCellViaColSpanExpansion { get; set; }
        public bool IsStartOfColSpanExpansion { get; set; }
        public bool EntireTextContentWasMergedIntoAdjacentCell { get; set; }

        /// <summary>
        /// Renders the cleaned text, not the original raw text.
        /// </summary>
        public override string ToString() => UpdatedCleanText;
    }
}
