/*
 * Models the row-title columns, which may sit only in sheet columns 1 and 2 and are named
 * "ColumnA" and "ColumnB". A cell in any other column throws InvalidColumnException with code
 * "2.5.0", naming the worksheet. Titles are ordered by column index and are Equal by identifier
 * alone, so the column-1 titles of two different worksheets are Equal.
 */
using QuavaNix.Exceptions;
using System;
using XlInterface;

namespace QuavaNix.ColumnManagement.Construct
{
    public class Title : Column
    {
        public override string Identifier { get; }

        public Title(IRange cell, ColumnManager columnManager) : base(cell, columnManager)
        {
            // For example, a cell in column 2 gives "ColumnB", and one in column 3 throws.
            if (cell.Column == 1)
            {
                Identifier = "ColumnA";
            }
            else if (cell.Column == 2)
            {
                Identifier = "ColumnB";
            }
            else
            {
                throw new InvalidColumnException("2.5.0",
                    "Additional Title Columns Added",
                    $@"Error: There are additional title columns added to the {cell.Worksheet.Name} worksheet(s).",
                    "Solution: Please remove all extra title columns except for columns A and B from the listed worksheet.");
            }
        }

        public override IRange GetRowCell(int rowNumber = 5)
        {
            return LoadedCell?.ChangeRows(rowNumber);
        }

        public override int CompareTo(object obj)
        {
            if (null == obj || !(obj is Column)) throw new ArgumentException("Cannot compare Column objects with non Column objects");

            // A non-Title operand is ranked by the base class, so every Title sorts before any
            // Period or AddedColumn.
            if (!(obj is Title)) return base.CompareTo(obj);

            Title compareColumnA = obj as Title;

            if (LoadedCell.Column.Equals(compareColumnA.LoadedCell.Column))
            {
                //Column A == Column B
                return ThisEqual;
            }
            else if (LoadedCell.Column < compareColumnA.LoadedCell.Column)
            {
                //Column A < Column B
                return ThisLower;
            }
            //Column A > Column B
            return ThisHigher;
        }

        public override bool Equals(object obj)
        {
            return (obj is Title && Identifier == (obj as Title).Identifier);
        }
    }
}
