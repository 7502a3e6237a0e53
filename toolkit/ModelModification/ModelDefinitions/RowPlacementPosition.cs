/*
 * Positions a row above or below a named anchor row, optionally with a blank separator row
 * inserted first. AddNewRowInCorrectPlace inserts a fresh row at the computed index and returns
 * it. PlaceExistingRow cut-pastes an already-named row there, then deletes one of two adjacent
 * blank rows the move may leave behind. Both throw NamedItemDoesNotExist when the anchor name does
 * not resolve. InsertionOrder is stored but not read here.
 */
using System;
using System.Linq;
using XlInterface;
using XlInterface.Exceptions;

namespace ModelModification.ModelDefinitions
{
    public class RowPlacementPosition
    {
        public RowPlacementPosition(string anchorName, AnchorType anchorType, bool blankRowBetweenAnchor, int insertionOrder = 0, bool keepPlaceIfAlreadyExists = false)
        {
            AnchorRowName = anchorName;
            AnchorLocation = anchorType;
            BlankRowBetweenAnchor = blankRowBetweenAnchor;
            InsertionOrder = insertionOrder;
            KeepPlaceIfAlreadyExists = keepPlaceIfAlreadyExists;
        }

        public RowPlacementPosition(RowPlacementAnchor anchor, bool blankRowBetweenAnchor, int insertionOrder = 0, bool keepPlaceIfAlreadyExists = false)
        {
            AnchorRowName = anchor.AnchorName;
            AnchorLocation = anchor.AnchorType;
            BlankRowBetweenAnchor = blankRowBetweenAnchor;
            InsertionOrder = insertionOrder;
            KeepPlaceIfAlreadyExists = keepPlaceIfAlreadyExists;
        }

        public RowPlacementPosition() {} 

        public string AnchorRowName { get; set; }

        public AnchorType AnchorLocation { get; set; }

        public bool BlankRowBetweenAnchor { get; set; }

        public int InsertionOrder { get; set; }
        public bool KeepPlaceIfAlreadyExists { get; set; }

        public void PlaceExistingRow(IWorkbook workbook, string nameOfRowToMove)
        {
            // An existing row stays where it is; nothing is inserted, not even the blank
            // separator.
            if (KeepPlaceIfAlreadyExists) return;

            var anchorRange = workbook.GetRangeByName(AnchorRowName) ?? throw new NamedItemDoesNotExist(AnchorRowName, workbook.Name);

            var worksheet = anchorRange.Worksheet;
            var anchorTypeRowOffset = GetAnchorTypeRowOffset();

            int rowPastAnchor;
            if (BlankRowBetweenAnchor)
            {
                // Above gives offset 0, so the blank row takes the anchor's index and pushes the
                // anchor down. Below gives offset 1, so the blank row lands just after the anchor.
                var blankRowBetweenAnchor = anchorRange.Row + anchorTypeRowOffset;
                worksheet.InsertRow(blankRowBetweenAnchor);
                var cell = worksheet.GetCell(blankRowBetweenAnchor, 1);

                // Strips top and bottom borders from the used part of the new blank row.
                cell.EntireUsedRow.RemoveBorders(new[] { BorderIndex.Top, BorderIndex.Bottom });

                // Trace with the anchor at row 10. Below puts the blank row at 11 and the target
                // at 12. Above puts the blank row at 10 (anchor now 11) and the target at 10,
                // giving row, blank, anchor.
                rowPastAnchor = blankRowBetweenAnchor + anchorTypeRowOffset;
            }
            else
            {
                rowPastAnchor = anchorRange.Row + anchorTypeRowOffset;
            }

            // Resolved after the blank-row insert, so its row index already reflects that shift.
            var rowToMove = workbook.GetRangeByName(nameOfRowToMove) ?? throw new NamedItemDoesNotExist(nameOfRowToMove, workbook.Name);
            CutPasteDeleteRowAndDeleteDuplicateBlankRows(worksheet, rowToMove, rowPastAnchor);
        }

        /// <summary>
        /// Moves fromRow so it sits before row toRowIdx. If the rows that bordered it are then both
        /// fully blank, the upper one is deleted.
        /// </summary>
        internal static void CutPasteDeleteRowAndDeleteDuplicateBlankRows(IWorksheet worksheet, IRange fromRow, int toRowIdx)
        {
            // Nothing moves when the target is the row itself or the row just below it, since
            // inserting there leaves it in place.
            if (fromRow.Row == toRowIdx || fromRow.Row + 1 == toRowIdx)
                return;

            var rowAbove = fromRow.Row - 1;
            var rowBelow = fromRow.Row + 1;

            // These are the indexes, after the cut, of the rows that bordered the moved row.
            // Moving up from 20 to 12, the rows shift down, so old 19 becomes 20 and old 21 stays
            // 21. Moving down from 10 to 15, old 9 stays 9 and old 11 becomes 10.
            if (fromRow.Row > toRowIdx)
                rowAbove++;
            else
                rowBelow--;

            fromRow.EntireRow.Cut(worksheet.GetCell(toRowIdx, 1).EntireRow, CutPasteDirection.Down); 

            var maxColumn = worksheet.GetLastCell().Column;
            var currentRowAbove = worksheet.GetCell(rowAbove, 1).EntireRow;
            var currentRowBelow = worksheet.GetCell(rowBelow, 1).EntireRow;
            var rowAboveCells = currentRowAbove.ChangeColumns(1, maxColumn);
            var rowBelowCells = currentRowBelow.ChangeColumns(1, maxColumn);
            // Both former neighbours must be blank across columns 1 to the last used column, for
            // example 8 of 8 cells each. Then the upper one is removed, collapsing the double gap
            // to one blank row.
            if (rowAboveCells.GetEnumerableBlankCells().Count() == maxColumn &&
                rowBelowCells.GetEnumerableBlankCells().Count() == maxColumn)
                currentRowAbove.Delete(Direction.Up);
        }

        public IRange AddNewRowInCorrectPlace(IWorkbook workbook)
        {
            var anchorRange = workbook.GetRangeByName(AnchorRowName);
            if (anchorRange == null)
            {
                throw new NamedItemDoesNotExist(AnchorRowName, workbook.Name);
            }

            var worksheet = anchorRange.Worksheet;
            var anchorTypeRowOffset = GetAnchorTypeRowOffset();

            int rowPastAnchor;
            if (BlankRowBetweenAnchor)
            {
                var blankRowBetweenAnchor = anchorRange.Row + anchorTypeRowOffset;
                worksheet.InsertRow(blankRowBetweenAnchor);
                var cell = worksheet.GetCell(blankRowBetweenAnchor, 1);

                cell.EntireUsedRow.RemoveBorders(new[] { BorderIndex.Top, BorderIndex.Bottom });

                rowPastAnchor = blankRowBetweenAnchor + anchorTypeRowOffset;
            }
            else
            {
                rowPastAnchor = anchorRange.Row + anchorTypeRowOffset;
            }

            // With Above and no blank row, the new row takes the anchor's index and the anchor
            // moves down one.
            worksheet.InsertRow(rowPastAnchor);
            return worksheet.GetCell(rowPastAnchor, 1).EntireRow;
        }

        /// <summary>
        /// Above maps to 0 and Below to 1; any other value throws.
        /// </summary>
        private int GetAnchorTypeRowOffset()
        {
            switch (AnchorLocation)
            {
                case AnchorType.Above:
                    return 0;
                case AnchorType.Below:
                    return 1;
                default:
                    throw new ArgumentException(
                        String.Format("Encountered an unexpected {0}: {1}", nameof(AnchorType), this.AnchorLocation));
            }
        }
    }
}
