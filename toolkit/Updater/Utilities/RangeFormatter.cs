/*
 * Stateless helpers used while building the result workbook. They highlight cells, read the
 * collapsed rows and ungrouped columns of a custom worksheet in result-workbook terms, and copy
 * formatting, row height and row outline level between cells.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using QuavaNix.NamesManagement;
using Updater.Constructs.UpdaterWorkbooks;
using XlInterface;

namespace Updater.Utilities
{
    public static class RangeFormatter
    {
        /// <summary>
        /// Highlights the specified range with the standard highlighting interior color.
        /// </summary>
        public static void HighlightRange(IRange range)
        {
            range.InteriorColor = GardaNia.ColorLibrary.LanvoraDefaultInterior.HighlightOrange;
        }

        public static List<string> GetCollapsedGroupings(StandardWorksheet standardWorksheet, ResultUpdaterWorkbook resultUpdaterWorkbook)
        {
            var groups = new List<string>();
            WorksheetNamesManager worksheetNamesManager = standardWorksheet.WorksheetNamesManager;
            // Each row of the working range is checked, and IsRowDetailShown returning false marks
            // the row as collapsed.
            var ranges = standardWorksheet.GetEntireWorkingRange(false).EnumerableRows;

            foreach (var range in ranges)
            {
                if (!standardWorksheet.Worksheet.IsRowDetailShown(range.Row))
                {
                    // Rows without a shared company-specific name come back as null and are left
                    // out, so the list holds names rather than row numbers.
                    string name = resultUpdaterWorkbook.GetSharedCompanySpecificName(worksheetNamesManager.GetRowNamesByRow(range.Row));
                    if (name != null)
                    {
                        groups.Add(name);
                    }
                }
            }

            return groups;
        }

        public static List<int> GetResultColumnGroupings(StandardWorksheet standardWorksheet, ResultUpdaterWorkbook resultUpdaterWorkbook)
        {
            var groups = new List<int>();
            // An empty list is returned when the result workbook has no worksheet of this name or
            // when either side has no period headers.
            if (!resultUpdaterWorkbook.HasWorksheet(standardWorksheet.Name))
            {
                return groups;
            }

            Dictionary<Period, IRange> resultPeriods = resultUpdaterWorkbook.GetColumnManagerByWorksheet(standardWorksheet.Worksheet.Name)?.PeriodHeaders;
            Dictionary<Period, IRange> customPeriods = standardWorksheet.ColumnManager?.PeriodHeaders;
            if (resultPeriods == null || customPeriods == null)
            {
                return groups;
            }

            var ranges = standardWorksheet.GetEntireWorkingRange(false).EnumerableColumns;

            foreach (var range in ranges)
            {
                if (!standardWorksheet.Worksheet.IsColumnGrouped(range.Column))
                {
                    // A custom column is mapped to a result column through their shared Period.
                    // For example, if custom column 8 and result column 10 both head period P,
                    // then 10 is added. When either lookup finds nothing, FirstOrDefault yields
                    // defaults and the column ends up as 0, which is skipped below.
                    Period workingPeriod = customPeriods.Where(x => x.Value.Column == range.Column).Select(x => x.Key).FirstOrDefault();
                    int column = resultPeriods.Where(x => x.Key == workingPeriod).Select(x => x.Value.Column).FirstOrDefault();
                    if (column != 0)
                    {
                        groups.Add(column);
                    }
                }
            }

            return groups;
        }

        public static void DuplicateFormatting(IRange targetCell, IRange sourceCell, bool honourGrouping = false)
        {
            sourceCell.DuplicateFormatting(targetCell, honourGrouping, true);

            // After the copy, the left and right borders are stripped from the target so that it
            // keeps no vertical borders from the source.
            targetCell.RemoveBorders(new[] { BorderIndex.Right, BorderIndex.Left });
        }

        internal static void DuplicateRowProperties(string commonRowName, CustomUpdaterWorkbook customWorkbook, ResultUpdaterWorkbook resultWorkbook)
        {
            if(commonRowName is null || !customWorkbook.NamesManager.NamedRangeExists(commonRowName))
            {
                return;
            }

            var resultRange = resultWorkbook.Workbook.GetRangeByName(commonRowName);
            var customRange = customWorkbook.Workbook.GetRangeByName(commonRowName);

            // Only the row height is copied. A null name, or one absent from the custom workbook,
            // leaves the result row untouched.
            resultRange.RowHeight = customRange.RowHeight;
        }

        internal static void MatchRowGrouping(IRange sourceCell, IRange targetCell)
        {
            const int rowNameColumnNumber = 1;
            sourceCell = sourceCell.ChangeColumns(rowNameColumnNumber);
            targetCell = targetCell.ChangeColumns(rowNameColumnNumber);

            if (sourceCell.RowOutlineLevel > targetCell.RowOutlineLevel)
            {
                // Both cells are moved to column 1 first. GroupRow is then called once when the
                // source row's outline level is higher, however many levels apart the rows are,
                // and never otherwise.
                targetCell.Worksheet.GroupRow(targetCell.Row);
            }
        }
    }
}
