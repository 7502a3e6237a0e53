/*
 * Builds the text, size, background and optional HTML note of a comment placed on a worksheet
 * cell, and stacks two such comments into one. Tool-generated comments get a fixed header prefix,
 * or no text at all while the shared CellCommentSetting switch is on. User-created text is kept as
 * given. Merging yields a user-created comment, so the header is not added a second time and the
 * switch cannot blank the merged text.
 */
using System.Drawing;

namespace ToolkitUtilities
{
    public class CellComment
    {
        private const string LanvoraCommentHeader = "Dravovo Updater: ";

        public double Width { get; } = 3.5;

        public CellComment(string commentText, double height = 2.5, bool isUserCreated = false, Color? commentBackgroundColor = default(Color?), string commentHtmlNote = null)
        {
            if (isUserCreated)
            {
                CommentText = commentText;
            }
            else
            {
                // The switch is read once, here at construction, so comments built before a
                // SetDisabled call keep the text they had.
                CommentText = CellCommentSetting.IsDisabled ? null : LanvoraCommentHeader + commentText;
            }

            Height = height;
            CommentBackgroundColor = commentBackgroundColor;
            CommentHtmlNote = commentHtmlNote;
        }

        public double Height { get; }

        public string CommentText { get; }

        public Color? CommentBackgroundColor { get; }

        public string CommentHtmlNote { get; }

        public CellComment MergeCellComments(CellComment commentToStack)
        {
            // The background survives only when both sides agree, including both being null;
            // otherwise the result is white.
            var mergedBackground = CommentBackgroundColor.Equals(commentToStack.CommentBackgroundColor) ? CommentBackgroundColor : Color.White;
            // The stacked comment's text comes first, and a null text joins as empty. Heights add,
            // e.g. 2.5 + 1.7 gives 4.2, and passing isUserCreated as true stops a second header.
            var mergedText = commentToStack.CommentText + "\n\n\r" + CommentText;
            return new CellComment(mergedText, Height + commentToStack.Height, true, mergedBackground, MergeHtmlNote(commentToStack));
        }

        public override string ToString() => CommentText;

        private string MergeHtmlNote(CellComment commentToStack)
        {
            const string insertion = "<br/><br/>";
            const string beforeTailComment = ";\">";
            const string simpleHtmlStringFormat = "<Font Style=\"FONT-WEIGHT: Normal;FONT-FAMILY: Calibri;FONT-SIZE: 11pt;COLOR: #000000;TEXT-ALIGN: left;\">{0}</Font>";

            string GenerateNewHtmlNote(string htmlNote)
            {
                var ownHtmlNote = CommentHtmlNote ?? string.Format(simpleHtmlStringFormat, CommentText);
                return htmlNote + ownHtmlNote.Insert(ownHtmlNote.IndexOf(beforeTailComment) + beforeTailComment.Length, insertion);
            }

            string BuildNewHtmlNote()
            {
                var builtHtmlString = string.Format(simpleHtmlStringFormat, commentToStack.CommentText);
                return CommentHtmlNote + insertion + builtHtmlString;
            }

            // When the stacked comment has an HTML note, that note comes first, followed by this
            // comment's note (or its text wrapped in the default font tag) with two line breaks
            // inserted just after its first ";"> sequence. Otherwise this comment's note comes
            // first and the stacked text is wrapped and appended after two line breaks.
            return commentToStack.CommentHtmlNote != null ? GenerateNewHtmlNote(commentToStack.CommentHtmlNote) : BuildNewHtmlNote();
        }
    }
}
