namespace QuavaNix.MiscUtilities.Extension
{
    public static class CommentTextExtensions
    {
        public static (string author, string comment) GetAuthorComment(this string text)
        {
            return LanvoraCommentUtilities.GetAuthorComment(text);
        }
    }
}
