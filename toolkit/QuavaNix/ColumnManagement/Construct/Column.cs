/*
 * Abstract base for worksheet columns, each holding the cell it was loaded from and the
 * ColumnManager that owns it. Ordering is ranked by kind: every Title comes before every Period,
 * and every Period before every AddedColumn. Within a kind, the subclass's CompareTo decides. The
 * == and != operators rest on that ordering, not on Equals, while hashing uses Identifier.
 */
using System;
using XlInterface;

namespace QuavaNix.ColumnManagement.Construct
{
    public abstract class Column : IComparable
    {
        public ColumnManager ColumnManager { get; }
        internal IRange LoadedCell { get; }
        public abstract string Identifier { get; }

        public Column(IRange cell, ColumnManager columnManager)
        {
            LoadedCell = cell;
            ColumnManager = columnManager;
        }

        /// <summary>
        /// Leaves LoadedCell and ColumnManager null, so GetRowCell returns null for such columns.
        /// </summary>
        public Column() { }

        public abstract IRange GetRowCell(int rowNumber = 5);

        public override string ToString()
        {
            return Identifier;
        }

        /// <summary>
        /// Casting to object avoids calling this operator again. Two nulls are equal and one null
        /// is unequal; otherwise the result is CompareTo returning 0.
        /// </summary>
        public static bool operator ==(Column columnA, Column columnB)
        {
            if (null == (object)columnA || null == (object)columnB)
            {
                if (null == (object)columnA && null == (object)columnB) return true;
                else return false;
            }
            return columnA.CompareTo(columnB) == ThisEqual;
        }

        public static bool operator !=(Column columnA, Column columnB)
        {
            if (null == (object)columnA || null == (object)columnB)
            {
                if (null == (object)columnA && null == (object)columnB) return false;
                else return true;
            }
            return columnA.CompareTo(columnB) != ThisEqual;
        }
        /// <summary>
        /// These comparisons have no null guard, so the left operand must not be null.
        /// </summary>
        public static bool operator >(Column columnA, Column columnB)
        {
            return columnA.CompareTo(columnB) > 0;
        }

        public static bool operator <(Column columnA, Column columnB)
        {
            return columnA.CompareTo(columnB) < 0;
        }

        public static bool operator >=(Column columnA, Column columnB)
        {
            return columnA.CompareTo(columnB) >= 0;
        }

        public static bool operator <=(Column columnA, Column columnB)
        {
            return columnA.CompareTo(columnB) <= 0;
        }

        public abstract override bool Equals(object obj);

        /// <summary>
        /// Trace: a Period compared with a Title returns 1, a Title compared with a Period returns
        /// -1, and an AddedColumn compared with a Period returns 1. Two columns of the same kind
        /// are passed to that kind's own CompareTo.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            if (null == obj || !(obj is Column)) throw new ArgumentException("Cannot compare Column objects with non Column objects");

            Column compareColumn = obj as Column;

            if (compareColumn is Title)
            {
                if (this is Title) return (this as Title).CompareTo(compareColumn);
                else return ThisHigher;
            }
            if (compareColumn is Period)
            {
                if (this is Title) return ThisLower;
                else if (this is AddedColumn) return ThisHigher;
                else return (this as Period).CompareTo(compareColumn);
            }
            if (compareColumn is AddedColumn)
            {
                if (this is AddedColumn) return (this as AddedColumn).CompareTo(compareColumn);
                else return ThisLower;
            }

            // Reached only when the other operand is a Column subclass other than Title, Period or
            // AddedColumn.
            throw new ArgumentException("Cannot compare Column objects with non Column objects");
        }

        /// <summary>
        /// Identifier must be non-null whenever the column is hashed.
        /// </summary>
        public override int GetHashCode()
        {
            return Identifier.GetHashCode();
        }

        /// <summary>
        /// The result values that every CompareTo in this hierarchy returns.
        /// </summary>
        internal const int ThisHigher = 1;
        internal const int ThisLower = -1;
        internal const int ThisEqual = 0;

    }
}
