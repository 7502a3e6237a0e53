/*
 * Identifies one cell by its row name and column, so it can serve as a dictionary or set key.
 * Equals and GetHashCode both use exactly these two parts.
 */
using QuavaNix.ColumnManagement.Construct;
using WorkbookDiffer.Constructs.WorkbookDifferCells;
using JetBrains.Annotations;
using XlInterface;
using System;
using System.Diagnostics.CodeAnalysis;

namespace WorkbookDiffer.Constructs
{
    public class CellIndex
    {
        public string RowName { get; }

        public Column Column { get; }

        public CellIndex(string rowName, Column column)
        {
            RowName = rowName;
            Column = column;
        }

        /// <summary>
        /// Folds the row name's hash and then the column's hash into a seed of 17, multiplying by
        /// 31 at each step, so the order of the two parts changes the result.
        /// </summary>
        public override int GetHashCode()
        {
            return (17 * 31 + RowName.GetHashCode())
                * 31 + Column.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj is not CellIndex index)
                return false;

            return RowName == index.RowName &&
                Column == index.Column;
        }

        public override string ToString()
        {
            return String.Format("{0} {1}", RowName, Column);
        }
    }
}
