using System;
using System.Linq;
using System.Text.RegularExpressions;
using QuavaNix;
using ToolkitUtilities;
using XlInterface;

namespace Updater.Utilities
{
    /// <summary>
    /// Updates the weird comment mechanisms that Excel does to cell comments when using the Openexml software variant.
    /// Also has some general comment adding methods.
    /// </summary>
    public static class CellCommentHandler
    {
        /// <summary>
        /// Matches each line-feed character; the count feeds the height estimate below.
        /// </summary>
        private static readonly Regex NewLineRegex = new Regex("\\n");

        /// <summary>
        /// Upper bound in centimetres for the computed width.
        /// </summary>
        private const int CommentWidthThreshold = 12;

        /// <summary>
        /// Upper bound in centimetres for the computed height.
        /// </summary>
        private const int CommentHeightThreshold = 12;

        // Excel calculated values - 1 char 0.27cm wide, 1 char 0.3025 cm high, 1 new line 0.27cm high
        private const double CharWidthCm = 0.27;
        private const double CharHeightCm = 0.3025;
        /// <summary>
        /// Lower bounds in centimetres, applied after the upper bounds.
        /// </summary>
        private const int MinWidthCm = 4;
        private const int MinHeightCm = 2;
        private const double NewLineHeight = 0.27;

        /// <summary>
        /// Converts a <see cref="CellComment"/> object to an actual Excel cell comment and attaches it to the target cell.
        /// </summary>
        /// <param name="targetCell">The target cell to write the comment in</param>
        /// <param name="comment">A comment object with the relevant text and HTML note.</param>
        public static void AddComment(IRange targetCell, CellComment comment)
        {
            // A null comment or null text writes nothing and leaves any existing comment on the
            // cell as it is.
            if (comment?.CommentText is null)
            {
                return;
            }

            // Merge first so the cell's existing text, colour and note are carried into the
            // comment that gets written.
            var mergedComment = MergeComment(targetCell, comment);

#pragma warning disable 618
            // Warning 618 is the obsolete-member warning for these calls. The text is written
            // first so the comment exists before its size is set.
            targetCell.AddComment(mergedComment.CommentText);
            // A null note leaves the cell's current note in place.
            if (mergedComment.CommentHtmlNote != null)
            {
                targetCell.CommentHtmlNote = mergedComment.CommentHtmlNote;
            }
            targetCell.Comment.HeightCm = mergedComment.Height;
            targetCell.Comment.WidthCm = mergedComment.Width;
#pragma warning restore 618

            targetCell.CommentBackgroundColor = mergedComment.CommentBackgroundColor;
        }

        /// <summary>
        /// Combine the existing comment on the target cell and the comment to be added (if there is any).
        /// </summary>
        /// <param name="targetCell">The target cell to merge the comments on</param>
        /// <param name="stackNewComment">The comment to stack upon the existing comment on the target cell</param>
        /// <returns>Combined comment</returns>
        public static CellComment MergeComment(IRange targetCell, CellComment stackNewComment)
        {
            // With no existing comment the new one is returned unchanged, which may be null.
            if (!targetCell.HasComment())
            {
                return stackNewComment;
            }

            // The cell's current comment is rebuilt as a CellComment so it can be merged with the
            // new one.
            var existingComment = new CellComment(
                targetCell.Comment.Text,
                2.5,
                true,
                targetCell.CommentBackgroundColor,
                targetCell.CommentHtmlNote);

            var mergedComment = existingComment.MergeCellComments(stackNewComment);

            return mergedComment;
        }

        /// <summary>
        /// Duplicate the valid comments from any source cell to the target cell.
        /// </summary>
        /// <param name="targetCell">The target Cell to copy comments into</param>
        /// <param name="sourceCell">The source Cell to copy comments from</param>
        public static void DuplicateComments(IRange targetCell, IRange sourceCell)
        {
            // Only a source comment with text is copied; otherwise the target is left alone.
            if (sourceCell.HasComment() && !string.IsNullOrEmpty(sourceCell.Comment.Text))
            {
                if (!targetCell.HasComment() || string.IsNullOrEmpty(sourceCell.Comment.Text) || !TargetCellContainsSourceCellComment(targetCell, sourceCell))
                {
                    // The target has no comment, or lacks the source text: the source comment goes
                    // through AddComment and is stacked onto any existing one.
                    AddComment(targetCell, new CellComment(
                        sourceCell.Comment.Text,
                        2.5,
                        true,
                        sourceCell.CommentBackgroundColor,
                        sourceCell.CommentHtmlNote));
                }
                else
                {
                    // The target already holds the source text, so its own comment is rewritten.
                    // Deleting first means MergeComment finds nothing and the text is not stacked
                    // onto itself.
                    var commentText = targetCell.Comment.Text;
                    var commentHtmlNote = targetCell.CommentHtmlNote;
                    var commentBackgroundColor = targetCell.CommentBackgroundColor;
                    targetCell.DeleteComment();
                    AddComment(targetCell, new CellComment(
                        commentText,
                        2.5,
                        true,
                        commentBackgroundColor,
                        commentHtmlNote));
                }
            }
        }

        /// <summary>
        /// Duplicate the valid threaded comments from any source cell to the target cell.
        /// </summary>
        /// <param name="targetCell">The target Cell to copy comments into</param>
        /// <param name="sourceCell">The source Cell to copy comments from</param>
        public static void DuplicateThreadedComments(IRange targetCell, IRange sourceCell)
        {
            // Each threaded comment of the source is inserted into the target in order.
            if (sourceCell.HasThreadedComment() && !string.IsNullOrEmpty(sourceCell.Comment.Text))
            {
                foreach (var threadedComment in sourceCell.GetThreadedComments())
                {
                    targetCell.InsertThreadedComment(threadedComment);
                }
            }
        }

        /// <summary>
        /// Duplicate the formatting and comments from any source cell to the target cell.
        /// </summary>
        /// <param name="targetCell">The target Cell to copy comments into</param>
        /// <param name="sourceCell">The source Cell to copy comments from</param>
        /// <param name="honourGrouping">Flag used to determine whether grouping will also need to be highlighted</param>
        public static void DuplicateFormattingAndComments(IRange targetCell, IRange sourceCell, bool honourGrouping = false)
        {
            // Formatting is copied whichever comment path follows.
            RangeFormatter.DuplicateFormatting(targetCell, sourceCell, honourGrouping);

            // Threaded comments are copied only onto a target without a comment; otherwise the
            // source is treated as a plain comment and stacked or deduplicated.
            if (sourceCell.HasThreadedComment() && !targetCell.HasComment())
            {
                DuplicateThreadedComments(targetCell, sourceCell);
            }
            else
            {
                DuplicateComments(targetCell, sourceCell);
            }
        }

        /// <summary>
        /// Highlights the target cell and adds the comment unless the cell already contains its text.
        /// </summary>
        /// <param name="targetCell">The target cell to highlight and comment</param>
        /// <param name="comment">The comment to add</param>
        public static void HighlightAndComment(IRange targetCell, CellComment comment)
        {
            // Highlighting always happens, even when the comment is skipped.
            RangeFormatter.HighlightRange(targetCell);

            // The add is skipped only when the existing text already contains the new text as a
            // substring. A null text falls through to AddComment, which ignores it.
            if (!targetCell.HasComment() || comment.CommentText == null || !targetCell.Comment.Text.Contains(comment.CommentText))
            {
                AddComment(targetCell, comment);
            }
        }

        /// <summary>
        /// True when the target's trimmed comment text contains the trimmed source text.
        /// </summary>
        private static bool TargetCellContainsSourceCellComment(IRange targetCell, IRange sourceCell)
        {
            var sourceCellComment = sourceCell.Comment.Text;

            // Solution to avoid inconsistency of Excel when updating comments.
            // If the source cell is a dated comment, retrieves only the text part of the comment.
            // To be compared with all the target cell's comment.
            if (sourceCell.HasThreadedComment())
            {
                var indexOfSplit = "Comment:";
                // Keeps what follows the last "Comment:" marker, skipping one more separator
                // character, so the dated header is left out of the comparison.
                sourceCellComment = sourceCell.Comment.Text.Substring(sourceCell.Comment.Text.LastIndexOf(indexOfSplit) + indexOfSplit.Length + 1).Trim();
            }

            return targetCell.Comment.Text.Trim().Contains(sourceCellComment.Trim());
        }

        /// <summary>
        /// Resizes every cell comment in the workbook to fit its text.
        /// </summary>
        public static void ResetCommentsSize(LanvoraWorkbook lanvoraWorkbook)
        {
            // Wrappers without a worksheet are skipped.
            var nonEmptyWorksheets = lanvoraWorkbook.LanvoraWorksheets
                .Where(w => w.Worksheet != null)
                .Select(w => w.Worksheet);

            foreach (var worksheet in nonEmptyWorksheets)
            {
                foreach (var commentedCell in GetCellsWithComments(worksheet))
                {
                    var (newWidth, newHeight) = CalculateNewCommentDimensions(commentedCell.Comment);

                    commentedCell.Comment.WidthCm = newWidth;
                    commentedCell.Comment.HeightCm = newHeight;
                }
            }
        }

        /// <summary>
        /// Returns the cells in the used area of the worksheet that have a comment.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<IRange> GetCellsWithComments(IWorksheet worksheet)
        {
            var lastCell = worksheet.GetLastDataCell();
            // Only the block from A1 to the last data cell is scanned; comments outside it are not
            // resized.
            return worksheet.GetRange(1, 1, lastCell.Row, lastCell.Column).GetCells().Where(c => c.Comment != null);
        }

        /// <summary>
        /// Estimates a box from the text length: total character area, a roughly square width, then
        /// height as area over width plus a line allowance.
        /// </summary>
        private static (double width, double height) CalculateNewCommentDimensions(IComment comment)
        {
            // Example: 100 characters give an area of 0.27 × 0.3025 × 100 ≈ 8.17; the square root
            // ≈ 2.86 rounds up to 3, plus 1 gives a 4 cm width.
            double textArea = CharWidthCm * CharHeightCm * comment.Text.Length;

            // By default, this is the width, unless it exceeds the width threshold
            double width = Math.Ceiling(Math.Sqrt(textArea)) + 1;
            // The cap is applied before the minimum, so the width always ends up within 4–12 cm.
            width = Math.Min(width, CommentWidthThreshold);
            width = Math.Max(width, MinWidthCm);

            // By default, initial height is the height of just text only. Add extra height due to new lines
            var newLineCount = NewLineRegex.Matches(comment.Text).Count / 2 + 2;
            // Line feeds are halved by integer division and then 2 is added, so 3 line feeds count
            // as 3 and 4 count as 4. Continuing the example with 4: 8.17 / 4 + 4 × 0.27 ≈ 3.12 cm.
            double height = (textArea / width) + (newLineCount * NewLineHeight);
            // The height always ends up within 2–12 cm.
            height = Math.Min(height, CommentHeightThreshold);
            height = Math.Max(height, MinHeightCm);

            return (width, height);
        }
    }
}
