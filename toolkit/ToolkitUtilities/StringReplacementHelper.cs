/*
 * Turns a list of worksheet names into an English phrase. For example, ["A","B","C"] gives "A, B
 * and C worksheets" and ["A"] gives "A worksheet". An empty list throws
 * ArgumentOutOfRangeException at worksheets[0].
 */
namespace ToolkitUtilities
{
    using System.Collections.Generic;
    using System.Text;

    public static class StringHelper
    {
        public static string CreateWorksheetListString(this List<string> worksheets)
        {
            StringBuilder worksheetList = new StringBuilder();

            if (worksheets.Count > 1)
            {
                for (int i = 0; i < worksheets.Count; i++)
                {
                    worksheetList.Append(worksheets[i]);

                    // The second-to-last name is followed by " and ", and earlier names by ", ".
                    if (worksheets.Count - 2 == i)
                    {
                        worksheetList.Append(" and ");
                    }
                    else if (worksheets.Count - 2 > i)
                    {
                        worksheetList.Append(", ");
                    }
                }

                worksheetList.Append(" worksheets");
            }
            else
            {
                worksheetList.Append(worksheets[0] + " worksheet");
            }

            return worksheetList.ToString();
        }
    }
}
