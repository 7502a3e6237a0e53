/*
 * String extensions that pass text on to comment-author splitting and to parsing Excel formulas
 * into Irony parse trees.
 */
using Irony.Parsing;

namespace QuavaNix.MiscUtilities.Extension
{
    public static class TextExtensions
    {
        public static (string author, string comment) GetAuthorComment(this string text)
        {
            return LanvoraCommentUtilities.GetAuthorComment(text);
        }

        public static ParseTreeNode ParseFormula(this string xlFormula)
        {
            return XLParserUtilities.ParseFormula(xlFormula);
        }
    }
}
