using System;
using System.Collections.Generic;
using System.Linq;

using QuavaNix.Construct;
using QuavaNix.ExtensionMethods;

using ModelModification.ModelDefinitions;
using ModelModification.RowDefinitions;
using ResearchUtilities.StandardWorksheetRows;

namespace ModelModification.Extraction
{
    internal static class ExtractionExtensions
    {
        internal static RowPlacementAnchor GetAnchor(this int row, StandardWorksheet standardWorksheet)
        {
            // Anchors to the row directly above when it has a name or is not blank. Otherwise that
            // row is blank, so it is skipped and the row two above is used. Example: data row 10
            // with blank row 9 anchors to row 8.
            var identifierName = GetIdentifierName(
                row - ((standardWorksheet.Worksheet.GetCell(row - 1, 1).GetAllRowNames().Any()
                        || !BlankRow.IsBlankRow(standardWorksheet.Worksheet.GetCell(row - 1, 1), standardWorksheet))
                    ? 1 : 2),
                standardWorksheet);
            // GetAnchor only produces Below anchors; Above is handled only when an anchor comes
            // from elsewhere.
            return new RowPlacementAnchor(
                anchorName: identifierName,
                anchorType: AnchorType.Below);
        }
        internal static ModelModificationRowIdentifier GetIdentifier(this int row, StandardWorksheet standardWorksheet)
        {
            var identifierName = row.GetIdentifierName(standardWorksheet);
            // A row whose chosen name starts with TempNamePrefix is flagged. A row with no name
            // gives a null name and false.
            return new ModelModificationRowIdentifier(identifierName, identifierName?.StartsWith(ModelModificationExtractor.TempNamePrefix) ?? false);
        }
        internal static string GetIdentifierName(this int row, StandardWorksheet standardWorksheet)
        {
            // A row can carry several names. The alphabetically first is used so the choice is
            // stable between runs. Returns null if the row has no name.
            return standardWorksheet.WorksheetNamesManager.GetAllNamesByRow(row).Select(n => n.Identifier).OrderBy(i => i).FirstOrDefault();
        }
        internal static RowPlacementPosition GetPosition(this int row, StandardWorksheet standardWorksheet, RowPlacementAnchor anchor, Dictionary<RowPlacementAnchor, List<int>> commonAnchorMap)
        {
            // Is the data row inserted before or after the anchor row?
            var before = IsBlankRowBetweenAnchor(row, standardWorksheet, anchor);
            var positionIndex = 0;
            // If there are more than 1 data row that has the same anchor row, determine the vertical position its insertion relative to other data row
            if (commonAnchorMap.TryGetValue(anchor, out var group))
            {
                // Above anchors rank rows ascending and Below anchors rank them descending. For
                // rows 11 and 12 sharing a Below anchor, 12 gets index 0 and is inserted first,
                // then 11 is inserted above it. With no shared anchor, the index stays 0.
                positionIndex = (anchor.AnchorType == AnchorType.Above ? group.OrderBy(r => r).ToList() : group.OrderByDescending(r => r).ToList()).IndexOf(row);
            }
            return new RowPlacementPosition(
                anchor: anchor,
                blankRowBetweenAnchor: before,
                insertionOrder: positionIndex,
                keepPlaceIfAlreadyExists: false);
        }
        internal static RowPropertiesDefinition GetRowProperties(this int row, StandardWorksheet standardWorksheet)
        {
            return new RowPropertiesDefinition(
                standardWorksheet: standardWorksheet,
                row: row,
                loadWorkingRangeDefinition: true,
                workingRangeType: null);
        }
        // We need to find whether the data row is placed above or below the anchor row since we must know which one is inserted first.
        // If the row is placed below the anchor row, the one below will be inserted first.
        private static bool IsBlankRowBetweenAnchor(int row, StandardWorksheet standardWorksheet, RowPlacementAnchor anchor)
        {
            try
            {
                var rowRange = standardWorksheet.Worksheet.Workbook.GetNotNullRangeByName(anchor.AnchorName);
                // True only when the anchor is exactly two rows away and the single row between
                // them is blank. Example: a Below anchor at row 8, data row 10, and a blank row 9.
                return (anchor.AnchorType == AnchorType.Above
                    && (rowRange.Row == row + 2 && BlankRow.IsBlankRow((rowRange.Offset(-1, 0)), standardWorksheet)))
                    || (anchor.AnchorType == AnchorType.Below
                    && (rowRange.Row == row - 2 && BlankRow.IsBlankRow((rowRange.Offset(1, 0)), standardWorksheet)));
            }
            catch (XlInterface.Exceptions.NamedItemDoesNotExist)
            {
                // An anchor name missing from the workbook is treated as having no blank row
                // between.
                return false;
            }
        }
    }
}
