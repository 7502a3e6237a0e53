
using QuavaNix.ColumnManagement.Construct;

using Serilog;

using System;
using System.Linq;

using ToolkitUtilities;

using Updater.Constructs.UpdaterIndexedCells;

using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using Updater.Utilities;

using WorkbookDiffer.Constructs;

using XlInterface;

namespace Updater.CellResolutions
{
    /// <summary>
    /// One planned write into a result workbook cell, with the cells from the original, custom and
    /// new workbooks it was decided from.
    /// </summary>
    public abstract class CellResolution : ToolkitUtilities.Constructs.IMergeItem
    {
        public static class ColumnType
        {
            public const string Normal = "Normal";
            public const string Update = "Update";

            /// <summary>
            ///  The column was added to by the input, but is not in the result, original, or new workbook.
            /// </summary>
            public const string CustomAdded = "Custom Added";

            /// <summary>
            ///  The column is not in the result workbook, but is in the new workbook.
            /// </summary>
            public const string NewAdded = "New Added";

            /// <summary>
            ///  The column is not in the result workbook, but is in the custom and new workbooks. Not in the original workbook.
            /// </summary>
            public const string CustomNewAdded = "Custom and New Added";

            /// <summary>
            /// The column is a common column that does not exist in the custom, original, or new template workbook.
            /// </summary>
            public const string CommonColumnA = "Column Column A";

            /// <summary>
            /// The column is a common column that exists in any model, and either has no value in any
            /// of the workbooks, or the value is the same in all workbooks.
            /// </summary>
            public const string CommonColumnB = "Column Column B";
        }

        public WorkbookDiffer.Constructs.CellIndex CellIndex
        {
            get
            {
                return TargetIndexedCell.CellIndex;
            }
        }
        public ResultIndexedCell TargetIndexedCell { get; }
        public UpdaterIndexedCell SourceIndexedCell { get; }
        public UpdaterIndexedCell FormattingSourceIndexedCell { get; }
        public OriginalIndexedCell OriginalIndexedCell { get; }
        public CustomIndexedCell CustomIndexedCell { get; }
        public NewIndexedCell NewIndexedCell { get; }
        public string TargetColumnType { get; }
        public bool IsConflict { get; }
        public virtual bool TakingCustom { get; }
        public CellComment TargetCellComment { get; set; }
        public bool ClearTargetContents { get; }

        public CellResolution(UpdaterIndexedCell sourceIndexedCell,
                                            ResultIndexedCell targetIndexedCell,
                                            UpdaterIndexedCell formattingSourceIndexedCell,
                                            OriginalIndexedCell originalIndexedCell,
                                            CustomIndexedCell customIndexedCell,
                                            NewIndexedCell newIndexedCell,
                                            string columnType,
                                            bool isConflict,
                                            bool takingCustom,
                                            CellComment cellComment,
                                            bool clearTargetContents
    )
        {
            TargetIndexedCell = targetIndexedCell;
            SourceIndexedCell = sourceIndexedCell;
            OriginalIndexedCell = originalIndexedCell;
            CustomIndexedCell = customIndexedCell;
            NewIndexedCell = newIndexedCell;
            TargetColumnType = columnType;
            FormattingSourceIndexedCell = formattingSourceIndexedCell;
            IsConflict = isConflict;
            TakingCustom = takingCustom;
            TargetCellComment = cellComment;
            ClearTargetContents = clearTargetContents;

        }


        public virtual void SetResolution(UpdaterWorkbookContainer workbookContainer, RowNamesMapper rowNamesMapper, CustomWorkbookDetectedChanges customChanges)
        {
            // Only result workbook cells may be written; this keeps the input workbooks unchanged.
            if (!TargetIndexedCell.UpdaterWorkbook.WorkbookType.Equals(WorkbookType.Result))
            {
                throw new Exception($"Tried to set resolution in {TargetIndexedCell.UpdaterWorkbook.WorkbookType} workbook");
            }
            RangeFormatter.DuplicateFormatting(TargetIndexedCell.Cell, FormattingSourceIndexedCell.Cell, false);
            if (TargetCellComment != null)
            {
                CellCommentHandler.HighlightAndComment(TargetIndexedCell.Cell, TargetCellComment);
            }
            else
            {
                // With no explicit comment, a target comment is removed when the source cell has
                // none.
                if (!SourceIndexedCell.Cell.HasComment() && TargetIndexedCell.Cell.HasComment())
                {
                    TargetIndexedCell.Cell.DeleteComment();
                }
            }
            // when updating, a threaded comment should not overwrite a standard comment
            var targetCellCommentIsBlank = !TargetIndexedCell.Cell.HasComment();
            HandleCellCommentExtrapolation(workbookContainer, rowNamesMapper, TargetIndexedCell);
            HandleCellThreadedCommentExtrapolation(workbookContainer, rowNamesMapper, TargetIndexedCell, targetCellCommentIsBlank);
        }


        internal void HandleCellCommentExtrapolation(UpdaterWorkbookContainer workbookContainer, RowNamesMapper rowNamesMapper, ResultIndexedCell targetCell)
        {
            // Result row names can differ from the inputs; the common name finds the same row in
            // all three, and the result index is used when there is no mapping.
            var commonName = rowNamesMapper.GetCommonRowNameByResultName(CellIndex.RowName);
            var cellIndex = string.IsNullOrEmpty(commonName) ? CellIndex : new CellIndex(commonName, CellIndex.Column);
            var originalWorkbookCell = workbookContainer.OriginalWorkbook.GetCell(cellIndex);
            var customWorkbookCell = workbookContainer.CustomWorkbook.GetCell(cellIndex);
            var newWorkbookCell = workbookContainer.NewWorkbook.GetCell(cellIndex);

            // A missing cell counts as having no comment.
            var originalCommentBlank = originalWorkbookCell == null || !originalWorkbookCell.HasComment();
            var customCommentBlank = customWorkbookCell == null || !customWorkbookCell.HasComment();
            var newCommentBlank = newWorkbookCell == null || !newWorkbookCell.HasComment();

            // Three-way merge of comment text. Unchanged in custom means new wins; edited in
            // custom means custom wins; removed on one side means removed. Example: original "A",
            // custom "A", new "B" gives "B".
            if (originalCommentBlank)
            {
                if (customCommentBlank)
                {
                    if (!newCommentBlank)
                    {
                        CellCommentHandler.DuplicateComments(targetCell.Cell, newWorkbookCell);
                    }
                }

                else
                {
                    CellCommentHandler.DuplicateComments(targetCell.Cell, customWorkbookCell);
                }
            }
            else
            {
                // Original present, custom removed: a changed new comment is taken; an unchanged
                // one is deleted. If new is blank too, the target is left as is.
                if (customCommentBlank)
                {
                    if (!newCommentBlank)
                    {
                        if (!originalWorkbookCell.Comment.Text.Equals(newWorkbookCell.Comment.Text))
                        {
                            CellCommentHandler.DuplicateComments(targetCell.Cell, newWorkbookCell);
                        }
                        else
                        {
                            targetCell.Cell.DeleteComment();
                        }
                    }
                }
                else
                {
                    var originalEqualsCustom = originalWorkbookCell.Comment.Text.Equals(customWorkbookCell.Comment.Text);

                    // Custom edited and new removed keeps custom; custom equal to original follows
                    // the removal.
                    if (newCommentBlank)
                    {
                        if (!originalEqualsCustom)
                        {
                            CellCommentHandler.DuplicateComments(targetCell.Cell, customWorkbookCell);
                        }
                        else
                        {
                            targetCell.Cell.DeleteComment();
                        }
                    }
                    else
                    {
                        if (originalEqualsCustom)
                        {
                            CellCommentHandler.DuplicateComments(targetCell.Cell, newWorkbookCell);
                        }
                        else
                        {
                            // Custom wins over a changed original; when new did not change it, the
                            // target is cleared first before the custom comment is copied.
                            if (originalWorkbookCell.Comment.Text.Equals(newWorkbookCell.Comment.Text))
                            {
                                targetCell.Cell.DeleteComment();
                            }
                            CellCommentHandler.DuplicateComments(targetCell.Cell, customWorkbookCell);
                        }
                    }
                }
            }
        }

        internal void HandleCellThreadedCommentExtrapolation(UpdaterWorkbookContainer workbookContainer, RowNamesMapper rowNamesMapper, ResultIndexedCell targetCell, bool targetCellCommentIsBlank)
        {
            // only situation that needs to be handled is when
            // 1. result cell does not have a comment,
            // 2. new and original do NOT have comments and custom has threaded comment

            // if both original and new have comments, the target cell comment will be duplicated from one of those
            // and if only one of original/new has a comment, the target cell comment will
            // be duplicated from that one.

            // if we have already duplicated a standard comment to result, we don't want to overwrite it with a threaded comment

            var commonName = rowNamesMapper.GetCommonRowNameByResultName(CellIndex.RowName);
            var cellIndex = string.IsNullOrEmpty(commonName) ? CellIndex : new CellIndex(commonName, CellIndex.Column);
            var originalWorkbookCell = workbookContainer.OriginalWorkbook.GetCell(cellIndex);
            var customWorkbookCell = workbookContainer.CustomWorkbook.GetCell(cellIndex);
            var newWorkbookCell = workbookContainer.NewWorkbook.GetCell(cellIndex);

            var originalCommentBlank = originalWorkbookCell == null || !originalWorkbookCell.HasComment();
            var newCommentBlank = newWorkbookCell == null || !newWorkbookCell.HasComment();
            // True when the custom cell is missing or has no threaded comment, so the condition
            // below needs a threaded comment in custom.
            var customCommentIsThreaded = customWorkbookCell == null || !customWorkbookCell.HasThreadedComment();

            // Copies the threaded comment only when neither original nor new has a comment and the
            // target had none before extrapolation.
            if (originalCommentBlank && newCommentBlank && targetCellCommentIsBlank && !customCommentIsThreaded)
            {
                CellCommentHandler.DuplicateThreadedComments(targetCell.Cell, customWorkbookCell);
            }

        }



    }
}
