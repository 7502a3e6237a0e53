using System;
using QuavaNix.ColumnManagement.Construct;
using WorkbookDiffer.Constructs.WorkbookDifferCells;

namespace WorkbookDiffer.Constructs.CellModifications
{
    /// <summary>
    /// The comparison of a modified cell with its origin cell in one column of a diffed row
    /// </summary>
    public abstract class CellDiff
    {
        /// <summary>
        /// Subclasses pick how content is compared. Formatting is compared the same way for every
        /// kind.
        /// </summary>
        protected CellDiff(Column column, DifferCell modifiedCell, DifferCell originCell)
        {
            Column = column;
            ModifiedCell = modifiedCell;
            OriginCell = originCell;
            // Deferred so the subclass override runs after construction is complete, only on first
            // read, and at most once.
            isDataChange = new Lazy<bool>(CheckDataChange);
        }

        private readonly Lazy<bool> isDataChange;

        public Column Column { get; }

        public DifferCell ModifiedCell { get; }

        public DifferCell OriginCell { get; }

        public string RowName => ModifiedCell.RowName;

        /// <summary>
        /// Whether the content (value or formula) of the modified cell differs from the origin cell
        /// </summary>
        public bool IsDataChange => isDataChange.Value;

        /// <summary>
        /// Whether the modified cell is formatted differently from the origin cell
        /// </summary>
        public bool IsFormattingChange
        {
            get
            {
                var modified = ModifiedCell.Cell;
                var origin = OriginCell.Cell;
                // Colors are compared by their ARGB value, not as objects.
                return modified.FontColor.ToArgb() != origin.FontColor.ToArgb()
                    || modified.InteriorColor.ToArgb() != origin.InteriorColor.ToArgb()
                    || modified.FontBold != origin.FontBold
                    || modified.FontItalic != origin.FontItalic
                    || !Equals(modified.NumberFormat, origin.NumberFormat);
            }
        }

        /// <summary>
        /// Called once, lazily, through IsDataChange.
        /// </summary>
        protected abstract bool CheckDataChange();
    }
}
