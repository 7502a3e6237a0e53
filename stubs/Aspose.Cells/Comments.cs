// Stands in for Aspose.Cells.Comment, CommentCollection, ThreadedComment and ThreadedCommentAuthor(Collection):
// a note's text and visibility are ClosedXML's cell comment; its shape (sizes, placement, fill) and threaded
// comments are kept in memory only.
namespace Aspose.Cells
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Text.RegularExpressions;
    using ClosedXML.Excel;
    using Aspose.Cells.Drawing;

    public class Comment
    {
        private readonly Worksheet sheet;
        private string htmlNote;

        internal Comment(Worksheet sheet, int row, int column)
        {
            this.sheet = sheet;
            Row = row;
            Column = column;
        }

        private IXLCell X => sheet.X.Cell(Row + 1, Column + 1);

        public int Row { get; }

        public int Column { get; }

        public CommentShape CommentShape { get; } = new CommentShape();

        public string Note
        {
            get => X.HasComment ? X.GetComment().Text : null;
            set
            {
                var comment = X.HasComment ? X.GetComment() : X.CreateComment();
                comment.ClearText();
                comment.AddText(value ?? string.Empty);
                htmlNote = null;
            }
        }

        /// <summary>The note as HTML; the workbook keeps its plain text.</summary>
        public string HtmlNote
        {
            get => htmlNote ?? System.Net.WebUtility.HtmlEncode(Note ?? string.Empty);
            set
            {
                Note = System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(value ?? string.Empty, "<br\\s*/?>", "\n"), "<[^>]+>", string.Empty));
                htmlNote = value;
            }
        }

        public bool IsVisible
        {
            get => X.HasComment && X.GetComment().Visible;
            set => X.GetComment().Visible = value;
        }

        /// <summary>
        /// AutoSize and the size properties below live only in memory and are not written to the
        /// ClosedXML comment, unlike Aspose.Cells, which saves them with the note's shape.
        /// </summary>
        public bool AutoSize { get; set; }

        public int Height { get => (int)Math.Round(CommentShape.HeightPt * 96 / 72); set => CommentShape.HeightPt = value * 72.0 / 96; }

        public int Width { get => (int)Math.Round(CommentShape.WidthPt * 96 / 72); set => CommentShape.WidthPt = value * 72.0 / 96; }

        public double HeightCM { get => CommentShape.HeightCM; set => CommentShape.HeightCM = value; }

        public double WidthCM { get => CommentShape.WidthCM; set => CommentShape.WidthCM = value; }

        public double HeightInch { get => CommentShape.HeightPt / 72; set => CommentShape.HeightPt = value * 72; }

        public double WidthInch { get => CommentShape.WidthPt / 72; set => CommentShape.WidthPt = value * 72; }
    }

    public class CommentCollection : IEnumerable<Comment>
    {
        private readonly Worksheet sheet;
        private readonly Dictionary<(int, int), Comment> comments = new Dictionary<(int, int), Comment>();
        private readonly List<ThreadedComment> threaded = new List<ThreadedComment>();

        internal CommentCollection(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        private List<Comment> All =>
            sheet.X.CellsUsed(XLCellsUsedOptions.Comments, c => c.HasComment)
                .Select(c => Get(c.Address.RowNumber - 1, c.Address.ColumnNumber - 1)).ToList();

        public int Count => All.Count;

        public Comment this[int index] => All[index];

        /// <summary>The note of the cell; null when it has none.</summary>
        public Comment this[int row, int column] => sheet.X.Cell(row + 1, column + 1).HasComment ? Get(row, column) : null;

        private Comment Get(int row, int column)
        {
            if (!comments.TryGetValue((row, column), out var comment))
            {
                comment = comments[(row, column)] = new Comment(sheet, row, column);
            }
            return comment;
        }

        public int Add(int row, int column)
        {
            var cell = sheet.X.Cell(row + 1, column + 1);
            if (!cell.HasComment)
            {
                cell.CreateComment();
            }
            return All.FindIndex(c => c.Row == row && c.Column == column);
        }

        public void RemoveAt(int row, int column)
        {
            sheet.X.Cell(row + 1, column + 1).Clear(XLClearOptions.Comments);
            comments.Remove((row, column));
            threaded.RemoveAll(t => t.Row == row && t.Column == column);
        }

        public int AddThreadedComment(int row, int column, string text, ThreadedCommentAuthor author)
        {
            var index = Add(row, column);
            // Threaded comments are kept only in this collection, and the cell's note is rewritten
            // as one "author: text" line per threaded comment, while Aspose.Cells saves threaded
            // comments as their own.
            threaded.Add(new ThreadedComment { Row = row, Column = column, Notes = text, Author = author, CreatedTime = DateTime.Now });
            this[row, column].Note = string.Join("\n", GetThreadedComments(row, column).Select(t => t.Author?.Name + ": " + t.Notes));
            return index;
        }

        public ThreadedCommentCollection GetThreadedComments(int row, int column)
        {
            return new ThreadedCommentCollection(threaded.Where(t => t.Row == row && t.Column == column));
        }

        public IEnumerator<Comment> GetEnumerator() => All.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ThreadedComment
    {
        public int Row { get; internal set; }

        public int Column { get; internal set; }

        public string Notes { get; set; }

        public ThreadedCommentAuthor Author { get; internal set; }

        public DateTime CreatedTime { get; internal set; }
    }

    public class ThreadedCommentCollection : List<ThreadedComment>
    {
        internal ThreadedCommentCollection(IEnumerable<ThreadedComment> comments) : base(comments)
        {
        }
    }

    public class ThreadedCommentAuthor
    {
        public string Name { get; set; }

        public string UserId { get; set; }

        public string ProviderId { get; set; }
    }

    public class ThreadedCommentAuthorCollection : IEnumerable<ThreadedCommentAuthor>
    {
        private readonly List<ThreadedCommentAuthor> authors = new List<ThreadedCommentAuthor>();

        public ThreadedCommentAuthor CurrentPerson { get; set; }

        public int Count => authors.Count;

        public ThreadedCommentAuthor this[int index] => authors[index];

        public ThreadedCommentAuthor this[string name] => authors.FirstOrDefault(a => a.Name == name);

        public int Add(string name, string userId, string providerId)
        {
            authors.Add(new ThreadedCommentAuthor { Name = name, UserId = userId, ProviderId = providerId });
            return authors.Count - 1;
        }

        public IEnumerator<ThreadedCommentAuthor> GetEnumerator() => authors.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Cells.Drawing
{
    using System.Drawing;

    /// <summary>Stands in for Aspose.Cells.Drawing.CommentShape: the note's box (kept in memory, in points).</summary>
    public class CommentShape
    {
        public double HeightPt { get; set; } = 59.25;

        public double WidthPt { get; set; } = 108;

        public double HeightCM { get => HeightPt / 72 * 2.54; set => HeightPt = value / 2.54 * 72; }

        public double WidthCM { get => WidthPt / 72 * 2.54; set => WidthPt = value / 2.54 * 72; }

        public int LeftToCorner { get; set; }

        public int TopToCorner { get; set; }

        public PlacementType Placement { get; set; } = PlacementType.FreeFloating;

        public FillFormat Fill { get; } = new FillFormat();
    }

    public class FillFormat
    {
        public SolidFill SolidFill { get; } = new SolidFill();
    }

    public class SolidFill
    {
        public Color Color { get; set; } = Color.FromArgb(255, 255, 225);
    }

    public enum PlacementType
    {
        FreeFloating = 0,
        Move = 1,
        MoveAndSize = 2,
    }
}
