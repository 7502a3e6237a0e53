/*
 * Derives placement data for a worksheet row from the rows around it and from workbook names. It
 * produces an anchor row above the row, the row's own identifier, its position relative to the
 * anchor, and its properties. A row is identified by whichever of its names sorts first.
 * GetPosition takes a map from each anchor to all rows sharing it, and uses it to rank rows placed
 * against the same anchor.
 */
using QuavaNix.Construct;
using ResearchUtilities.ModelModifications.RowDefinitions;
using ResearchUtilities.ModelModifications.RowInsertionAndModification;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using ResearchUtilities.StandardWorksheetRows;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ResearchUtilities.ModelModifications.Extraction
{
    internal static class ExtractionExtensions
    {
        /// <summary>
        /// The anchor is the row directly above, unless that row is blank and unnamed; then it is
        /// the row above that. For example, for row 10 with row 9 blank and unnamed, the anchor is
        /// row 8. Only one blank row is skipped.
        /// </summary>
        internal static RowPlacementAnchor GetAnchor(int row, StandardWorksheet standardWorksheet)
        {
            var prevRow = row - 1;
            var hasNames = standardWorksheet.Worksheet
                .GetCell(prevRow, 1)
                .GetAllRowNames()
                .Any();
            var isBlank = BlankRow.IsBlankRow(standardWorksheet.Worksheet.GetCell(prevRow, 1), standardWorksheet);

            var rowBelow = hasNames || !isBlank ? prevRow : prevRow - 1;

            var identifier = GetIdentifierName(rowBelow, standardWorksheet);

            return new RowPlacementAnchor(identifier, 
                AnchorType.Below);
        }

        internal static ModelModificationRowIdentifier GetIdentifier(int row, StandardWorksheet standardWorksheet)
        {
            var identifier = GetIdentifierName(row, standardWorksheet);
            return new ModelModificationRowIdentifier(identifier, identifier?.StartsWith("temp_") ?? false);
        }

        /// <summary>
        /// Returns the name that sorts first among the row's names, or null when the row has none.
        /// </summary>
        internal static string GetIdentifierName(int row, StandardWorksheet standardWorksheet)
        {
            var names = standardWorksheet.WorksheetNamesManager.GetAllNamesByRow(row);

            return names
                .Select(n => n.Identifier)
                .OrderBy(i => i)
                .FirstOrDefault();
        }

        internal static RowPlacementPosition GetPosition(int row, StandardWorksheet standardWorksheet, RowPlacementAnchor anchor,
            Dictionary<RowPlacementAnchor, List<int>> commonAnchorMap)
        {
            var anchorRange = standardWorksheet.Worksheet.Workbook.GetNotNullRangeByName(anchor.AnchorName);

            // attachLast marks an anchor two rows away with a blank row between. For example, row
            // 5 with an Above anchor at row 7 and a blank row 6.
            var attachLast = (anchor.AnchorType == AnchorType.Above && anchorRange.Row == row + 2 && BlankRow.IsBlankRow(anchorRange.Offset(-1, 0), standardWorksheet))
                || (anchor.AnchorType == AnchorType.Below && anchorRange.Row == row - 2 && BlankRow.IsBlankRow(anchorRange.Offset(1, 0), standardWorksheet));

            var relRow = 0;

            // Ranks the rows sharing the anchor, ascending for Above and descending for Below. For
            // example, Below rows [4, 6, 5] sort as [6, 5, 4], so row 5 gets 1. A row missing from
            // the list gets -1, and an anchor with no entry leaves 0.
            if (commonAnchorMap.TryGetValue(anchor, out var rows))
            {
                var newRows = anchor.AnchorType == AnchorType.Above ?
                    rows.OrderBy(r => r).ToList() :
                    rows.OrderByDescending(r => r).ToList();

                relRow = newRows.IndexOf(row);
            }

            return new RowPlacementPosition(anchor, attachLast, relRow);
        }

        internal static RowPropertiesDefinition GetRowProperties(int row, StandardWorksheet standardWorksheet)
        {
            return new RowPropertiesDefinition(standardWorksheet, row);
        }
    }
}
