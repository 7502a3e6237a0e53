/*
 * Text of a cell comment the Period Inserter adds, with its box height and width (defaults 2.5 and
 * 4).
 */
namespace PeriodInserterTool.Comments
{
    public class PeriodInserterComment
    {
        public string Comment { get; }
        public double Height { get; }
        public double Width { get; }

        public PeriodInserterComment(string comment, double height = 2.5, double width = 4)
        {
            Comment = comment;
            Height = height;
            Width = width;
        }
    }
}
