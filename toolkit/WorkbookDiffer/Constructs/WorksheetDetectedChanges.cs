/*
 * Empty container for one worksheet's differences, filled by WorksheetDiffer. Row changes, added
 * rows and scratchwork cells are keyed by name. Added period columns sit in SortedDictionary
 * instances, so enumeration follows Period order. Every collection starts empty, so a worksheet
 * with no range to diff yields empty results instead of nulls.
 */
using QuavaNix.ColumnManagement.Construct;
using WorkbookDiffer.Constructs.Mods;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using XlInterface;

namespace WorkbookDiffer.Constructs
{
    public class WorksheetDetectedChanges
    {
        public WorksheetDetectedChanges(string worksheetName)
        {
            WorksheetName = worksheetName;
        }

        public Dictionary<string, RowModification> ExistingRowMods { get; set; } = new Dictionary<string, RowModification>();

        /// <summary>
        /// Keyed by the name of the row each added row follows, not by the added row's own name;
        /// when two additions follow the same row, AddAddedRowName chains them.
        /// </summary>
        public Dictionary<string, AddedRowMod> AddedRows { get; set; } = new Dictionary<string, AddedRowMod>();

        public List<string> DeletedRows { get; set; } = new List<string>();

        public SortedDictionary<Period, IRange> AddedAnnualColumns { get; set; } = new SortedDictionary<Period, IRange>();

        public SortedDictionary<Period, IRange> AddedSubYearHistoricalColumns { get; set; } = new SortedDictionary<Period, IRange>();

        public SortedDictionary<Period, IRange> AddedSubYearForecastedColumns { get; set; } = new SortedDictionary<Period, IRange>();

        public Dictionary<string, List<ScratchworkCell>> ScratchworkColumns { get; set; } = new Dictionary<string, List<ScratchworkCell>>(); 

        /// <summary>
        /// Each added column maps to its header range and the column whose number is one less, i.e.
        /// the column to its left; that second item is the default value when no header sits there.
        /// </summary>
        public Dictionary<Column, (IRange, Column)> AddedCustomColumns { get; set; } = new Dictionary<Column, (IRange, Column)>();

        public string WorksheetName { get; }
    }
}
