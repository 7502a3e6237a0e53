/*
 * Represents a worksheet column identified by a caller-supplied string rather than by its cell's
 * contents. Added columns are ordered by the worksheet column index of their loaded cell, and any
 * other kind of column is ranked by the base class. Equality is decided differently: two added
 * columns are Equal when they share an identifier and a worksheet name, whatever their position.
 */
using System;
using XlInterface;

namespace QuavaNix.ColumnManagement.Construct
{
    public class AddedColumn : Column
    {
        public override string Identifier { get; }

        public AddedColumn(IRange cell, string identifier, ColumnManager columnManager) : base(cell, columnManager)
        {
            Identifier = identifier;
        }

        /// <summary>
        /// Moves the loaded cell to the given row, 5 by default, and returns null when no cell was
        /// loaded.
        /// </summary>
        public override IRange GetRowCell(int rowNumber = 5)
        {
            return LoadedCell?.ChangeRows(rowNumber);
        }


        /// <summary>
        /// Both operands need a loaded cell. For example, added columns in sheet columns 7 and 9
        /// give -1, and the same column gives 0, so == is true even when the identifiers differ.
        /// </summary>
        public override int CompareTo(object obj)
        {
            if (null == obj || !(obj is Column)) throw new ArgumentException("Cannot compare Column objects with non Column objects");

            if (!(obj is AddedColumn)) return base.CompareTo(obj);

            AddedColumn compareAddedColumn = obj as AddedColumn;

            if (LoadedCell.Column.Equals(compareAddedColumn.LoadedCell.Column))
            {
                //Column A == Column B
                return ThisEqual;
            }
            else if (LoadedCell.Column < compareAddedColumn.LoadedCell.Column)
            {
                //Column A < Column B
                return ThisLower;
            }
            //Column A > Column B
            return ThisHigher;
        }

        public override bool Equals(object obj)
        {
            if (obj is AddedColumn)
            {
                AddedColumn compareAddedColumn = obj as AddedColumn;
                // When neither column has a loaded cell, both worksheet names are null and compare
                // equal.
                return Identifier == compareAddedColumn.Identifier ? LoadedCell?.Worksheet.Name == compareAddedColumn.LoadedCell?.Worksheet.Name : false;
            }
            return false;
        }
    }
}
