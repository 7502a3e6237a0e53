/*
 * Restyles every cell comment in a worksheet's used range. It expands groupings, gives each
 * comment the standard background, and gives all comments except the one on A1 a minimum height.
 * It then places each of those comments just right of and below its cell, set to move and size
 * with the cell.
 */
using GardaNia;
using XlInterface;
using System;

namespace ResearchUtilities.Format
{
    public class Comments
    {
        public Comments(IWorksheet worksheet)
        {
            Worksheet = worksheet;
        }

        public virtual IWorksheet Worksheet { get; }

        public virtual void SetFormat()
        {
            // Groupings are expanded before any position is read, so Left and Top come from the
            // expanded layout.
            Worksheet.ExpandAllGroupings();
            try
            {
                var commentsCells = Worksheet.UsedRange.GetEnumerableCommentCells();
                if (commentsCells is not null)
                {
                    foreach (IRange commentCell in commentsCells)
                    {
                        commentCell.CommentBackgroundColor = ColorLibrary.LanvoraDefaultMisc.CommentBackgroundColor;
                        // The address is compared in absolute A1 form, so only the comment on A1
                        // keeps its own size and position.
                        if (!commentCell.GetAddress(true, true, false, false).Equals("$A$1"))
                        {
                            // A zero or negative height becomes 5 cm; positive heights are kept.
                            if (commentCell.Comment.HeightCm <= 0)
                            {
                                commentCell.Comment.HeightCm = 5;
                            }

                            // The comment's left edge sits 5 units past the left edge of the next
                            // column, and its top edge 5 units below the top of the next row.
                            commentCell.CommentShapeLeft = commentCell.Worksheet.GetCell(commentCell.Row, commentCell.Column + 1).Left + 5;
                            commentCell.CommentShapeTop = commentCell.Worksheet.GetCell(commentCell.Row + 1, commentCell.Column).Top + 5;
                            commentCell.CommentShapePlacement = Placement.IMoveAndSize;
                        }
                    }
                }
            }
            catch (NotImplementedException)
            {
                return;
            }
        }
    }
}
