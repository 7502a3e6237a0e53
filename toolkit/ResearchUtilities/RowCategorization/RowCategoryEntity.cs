/*
 * Plain data holder for one categorized worksheet row: where it lives, its name, description and
 * category, and its first and last data cells.
 */
using XlInterface;

namespace ResearchUtilities.RowCategorization
{
    public class RowCategoryEntity
    {
        public string WorkbookName { get; set; }
        public string WorkSheetName { get; set; }
        public string RowDescription { get; set; }
        public string RowCategory { get; set; }
        public string RowName { get; set; }
        public IRange FirstAvailableDataCell { get; set; }
        public IRange LastAvailableDataCell { get; set; }
        public int RowNumber { get; set; }
    }
}
