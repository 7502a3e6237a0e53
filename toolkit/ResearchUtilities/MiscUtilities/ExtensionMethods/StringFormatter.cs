/*
 * Builds plain-text listings of strings and rows for output or debugging, pairing each row with
 * the content of its column 1 cell.
 */
namespace ResearchUtilities.MiscUtilities.ExtensionMethods
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using XlInterface;

    /// <summary>
    /// The purpose of this class is to format a variety of common needs when outputting results or debugging.
    /// </summary>
    public class StringFormatter
    {
        #region Public Methods
        public static string FormatRowToRowAndColAPairString(IRange row)
        {
            // The first part is the range's own ToString. A null column A value comes from
            // GetColADescription and is printed as nothing by string.Format.
            return string.Format("{0} (Column A description/formula: {1})", row, row.GetColADescription());
        }

        public static string FormatListOfStringToString(IEnumerable<string> list)
        {
            var stringBuilder = new StringBuilder();

            foreach (var item in list)
            {
                // Every item, including the last, is followed by a newline. An empty list gives an
                // empty string, and three items give three terminated lines.
                stringBuilder.Append(item).Append("\n");
            }

            return stringBuilder.ToString();
        }

        public static string FormatListOfRowToRowAndColAPairsString(IEnumerable<IRange> rows)
        {
            var stringBuilder = new StringBuilder();

            foreach (var item in rows)
            {
                // Each row is formatted as in FormatRowToRowAndColAPairString, one per line.
                stringBuilder.Append(FormatRowToRowAndColAPairString(item)).Append("\n");
            }

            return stringBuilder.ToString();
        }
        #endregion Public Methods
    }
}
