/*
 * Pairs a column with a flag marking it historic. Its text form is just the column's, so printing
 * it never shows the flag.
 */
using QuavaNix.ColumnManagement.Construct;
using System.Diagnostics.CodeAnalysis;

namespace WorkbookDiffer.Constructs
{
    public struct ColumnToDiff
    {
        public Column Column { get; }
        public bool IsHistoric { get; }

        public ColumnToDiff(Column column, bool isHistoric)
        {
            Column = column;
            IsHistoric = isHistoric;
        }

        public override string ToString()
        {
            return Column.ToString();
        }
    }
}
