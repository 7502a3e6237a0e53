using System;
using System.Linq;
using XlInterface;
using XlInterface.Exceptions;

namespace ResearchUtilities.ModelModifications.RowInsertionAndModification
{
    /// <summary>
    /// Where a row goes relative to a named anchor row, optionally with one blank row between them.
    /// </summary>
    public class RowPlacementPosition
    {
        public RowPlacementPosition(string anchorName, AnchorType anchorType, bool blankRowBetweenAnchor,
            int insertionOrder = 0, bool keepPlaceIfAlreadyExists = false)
        {
            AnchorRowName = anchorName;
            AnchorLocation = anchorType;
            BlankRowBetweenAnchor = blankRowBetweenAnchor;
            InsertionOrder = insertionOrder;
            KeepPlaceIfAlreadyExists = keepPlaceIfAlreadyExists;
        }

        public RowPlacementPosition(RowPlacementAnchor anchor, bool blankRowBetweenAnchor, int insertionOrder = 0,
            bool keepPlaceIfAlreadyExists = false)
        {
            AnchorRowName = anchor.AnchorName;
            AnchorLocation = anchor.AnchorType;
            BlankRowBetweenAnchor = blankRowBetweenAnchor;
            InsertionOrder = insertionOrder;
            KeepPlaceIfAlreadyExists = keepPlaceIfAlreadyExists;
        }

        public RowPlacementPosition()
        {
        }

        public string AnchorRowName { get; set; }
        public AnchorType AnchorLocation { get; set; }
        public bool BlankRowBetweenAnchor { get; set; }
        public int InsertionOrder { get; set; }
        public bool KeepPlaceIfAlreadyExists { get; set; }

        /// <summary>
        /// Moves the row by deleting the existing row, inserting a new row, and copy-pasting into the new row. This preserves row style of the new row which means the operation can be chained
        /// with property setting procedures afterwards.
        /// </summary>
        public void PlaceExistingRow(IWorkbook workbook, string nameOfRowToMove)
        {
            // If the row were simply to be inserted, but it already exists, we would have two copies (two rows of the same name) which would be a problem.
            // We set the place if it already exists to keep a place (e.g. row order does not change).
            if (KeepPlaceIfAlreadyExists)
            {
                // Returns before the anchor is looked up, so a missing anchor goes unreported
                // here.
                return;
            }

            IRange anchorRowRange = workbook.GetRangeByName(AnchorRowName);
            if (anchorRowRange == null)
            {
                throw new NamedItemDoesNotExist(AnchorRowName, workbook.Name);
            }

            IWorksheet worksheet = anchorRowRange.Worksheet;
            // Above gives 0 and Below gives 1; see GetAnchorTypeRowOffset.
            int anchorRowOffset = GetAnchorTypeRowOffset();
            int insertIndex;
            if (BlankRowBetweenAnchor)
            {
                // With the anchor at row 10 and Below, the blank row goes in at 11 and the target
                // index is 12. With Above, the blank row goes in at 10 and pushes the anchor to
                // 11, while the target stays at 10, above the blank.
                int blankRowIdx = anchorRowRange.Row + anchorRowOffset;
                worksheet.InsertRow(blankRowIdx);
                worksheet.GetCell(blankRowIdx, 1).EntireUsedRow.RemoveBorders(BorderIndex.Right, BorderIndex
                    .EdgeTop);
                insertIndex = blankRowIdx + anchorRowOffset;
            }
            else
            {
                insertIndex = anchorRowRange.Row + anchorRowOffset;
            }

            // Looked up after the blank row is inserted, so its row number already reflects that
            // shift.
            IRange originRange = workbook.GetRangeByName(nameOfRowToMove);
            if (originRange == null)
            {
                throw new NamedItemDoesNotExist(nameOfRowToMove, workbook.Name);
            }

            CutPasteDeleteRowAndDeleteDuplicateBlankRows(worksheet, originRange, insertIndex);
        }

        /// <summary>
        /// Cuts and pastes rows. Then also looks for any blank rows that may have been created in the process and deletes one of them, ensuring no more than two consecutive blank rows.
        ///
        /// Takes an __insertIndex as 1-based__.
        /// </summary>
        internal static void CutPasteDeleteRowAndDeleteDuplicateBlankRows(IWorksheet worksheet, IRange fromRow,
            int toRowIdx)
        {
            // This function should not even get called if this is true, but let's check this here anyway to be safe.
            if (fromRow.Row == toRowIdx || fromRow.Row + 1 == toRowIdx)
            {
                // Targeting the row's own index, or the index just after it, would leave the row
                // in place.
                return;
            }

            // Before cutting anything, let's check what the rows above and below this row are. We'll potentially need this
            // information at the end to identify potential additional blank rows that were created.
            int aboveRowIdx = fromRow.Row - 1;
            int belowRowIdx = fromRow.Row + 1;
            // Both indices are shifted by one on the side the row moves towards, so they name the
            // old neighbours as they stand after the move, which are then adjacent. Moving row 20
            // to 5 gives 20 and 21; moving row 5 to 20 gives 4 and 5.
            if (fromRow.Row > toRowIdx)
            {
                aboveRowIdx++;
            }
            else
            {
                belowRowIdx--;
            }

            fromRow.EntireRow.Cut(worksheet.GetCell(toRowIdx, 1).EntireRow);

            // We should only delete the row after the cut-paste has happened, because row references do not change during a cut-paste function which would break our subsequent code.
            int lastFilledColumnIndex = worksheet.GetLastCell().Column;
            IRange aboveRow = worksheet.GetCell(aboveRowIdx, 1).EntireRow;
            IRange belowRow = worksheet.GetCell(belowRowIdx, 1).EntireRow;

            // Clipping to columns 1 through the last used column means a row counts as blank only
            // when every cell in that span is blank, e.g. all 12 when the last used column is 12.
            IRange aboveRowFilled = aboveRow.ChangeColumns(1, lastFilledColumnIndex);
            IRange belowRowFilled = belowRow.ChangeColumns(1, lastFilledColumnIndex);

            // If both old neighbours are blank, the move has left two blank rows together.
            // Deleting the upper one keeps a single blank row.
            if (aboveRowFilled.GetEnumerableBlankCells().Count() == lastFilledColumnIndex &&
                belowRowFilled.GetEnumerableBlankCells().Count() == lastFilledColumnIndex)
            {
                // One of these rows is now blank. Delete one of them.
                aboveRow.Delete();
            }
        }

        /// <summary>
        /// This function should not be called when appending a row at the bottom of the worksheet. Instead, you should call the worksheet.AppendRow function directly.
        /// </summary>
        public IRange AddNewRowInCorrectPlace(IWorkbook workbook)
        {
            // Throws NamedItemDoesNotExist before changing the sheet if the anchor name does not
            // resolve. Returns the entire newly inserted row.
            IRange anchorRowRange = workbook.GetRangeByName(AnchorRowName);
            if (anchorRowRange == null)
            {
                throw new NamedItemDoesNotExist(AnchorRowName, workbook.Name);
            }

            IWorksheet worksheet = anchorRowRange.Worksheet;
            int anchorRowOffset = GetAnchorTypeRowOffset();

            int insertIndex;
            if (BlankRowBetweenAnchor)
            {
                int blankRowIdx = anchorRowRange.Row + anchorRowOffset;
                worksheet.InsertRow(blankRowIdx);
                worksheet.GetCell(blankRowIdx, 1).EntireUsedRow.RemoveBorders(BorderIndex.Right, BorderIndex
                    .EdgeTop);
                insertIndex = blankRowIdx + anchorRowOffset;
            }
            else
            {
                insertIndex = anchorRowRange.Row + anchorRowOffset;
            }

            worksheet.InsertRow(insertIndex);
            return worksheet.GetCell(insertIndex, 1).EntireRow;
        }

        /// <summary>
        /// Any AnchorType other than Above or Below throws ArgumentException.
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
                        $"Encountered an unexpected {nameof(AnchorType)}: {AnchorLocation}");
            }
        }
    }
}
