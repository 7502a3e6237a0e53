/*
 * Holds one fixed merge decision for an outdated cell: the chosen MergeDecision, the source cell,
 * the custom and new cells, an optional original cell, and optional settings for clearing contents
 * and adding a comment. Every property is set in the constructor and has no setter, and the
 * formatting cell falls back to the source cell when no separate one is given.
 */
using ToolkitUtilities;
using Updater.Constructs.UpdaterIndexedCells;
using WorkbookDiffer.Constructs;

namespace Updater.Constructs
{
    public struct OutdatedMergeDecision : IOutdatedMergeDecision
    {
        public MergeDecision MergeDecision { get; }
        public bool ClearCellContents { get; }
        public UpdaterIndexedCell SourceCell { get; }
        public OutdatedCell OutdatedCell { get; }
        public OriginalIndexedCell OriginalCell { get; }
        public CustomIndexedCell CustomCell { get; }
        public NewIndexedCell NewCell { get; }
        public UpdaterIndexedCell SourceFormattingCell { get; }
        /// <summary>
        /// Highlighting is derived rather than stored: it is on exactly when a CellComment was
        /// supplied, so passing a comment also turns on highlighting.
        /// </summary>
        public bool HighlightCell => CellComment != null;
        public CellComment CellComment { get; }

        public OutdatedMergeDecision(MergeDecision mergeDecision, OutdatedCell outdatedCell,
                                     UpdaterIndexedCell sourceCell, CustomIndexedCell customCell,
                                     NewIndexedCell newCell, OriginalIndexedCell originalCell = null,
                                     UpdaterIndexedCell tempCell = null,
                                     bool clearCellContents = false,
                                     CellComment cellComment = null)
        {
            MergeDecision = mergeDecision;
            OutdatedCell = outdatedCell;
            SourceCell = sourceCell;
            OriginalCell = originalCell;
            CustomCell = customCell;
            NewCell = newCell;
            // When tempCell is left out (null), formatting comes from the source cell itself; for
            // example, passing only sourceCell makes SourceFormattingCell the same object as
            // SourceCell.
            SourceFormattingCell = tempCell == null ? sourceCell : tempCell;
            ClearCellContents = clearCellContents;
            CellComment = cellComment;
        }
    }
}
