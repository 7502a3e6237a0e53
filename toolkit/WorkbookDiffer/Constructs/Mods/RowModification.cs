using System.Collections.Generic;
using QuavaNix.ColumnManagement.Construct;
using WorkbookDiffer.Constructs.CellModifications;
using XlInterface;

namespace WorkbookDiffer.Constructs.Mods
{
    /// <summary>
    /// The cell diffs of a row that exists in both the origin and the modified workbook
    /// </summary>
    public struct RowModification : IWorkbookDifferModification
    {
        public RowModification(string rowName, Dictionary<Column, CellDiff> modifications, Dictionary<Column, IRange> modifiedCells)
        {
            RowName = rowName;
            Modifications = modifications;
            ModifiedCells = modifiedCells;
        }

        public string RowName { get; }

        /// <summary>
        /// Keyed by column. Holds only the columns for which CellDiffer returned a diff.
        /// </summary>
        public Dictionary<Column, CellDiff> Modifications { get; }

        /// <summary>
        /// Every cell of the modified row that maps to a period column, changed or not.
        /// </summary>
        public Dictionary<Column, IRange> ModifiedCells { get; }
    }
}
