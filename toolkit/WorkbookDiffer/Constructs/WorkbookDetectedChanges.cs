/*
 * Gathers the results of a workbook comparison: per-worksheet changes keyed by worksheet name, the
 * worksheets that were added, and a running list of the standard worksheets that were compared.
 */
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.NamesManagement;
using WorkbookDiffer.Constructs.Mods;
using WorkbookDiffer.Exceptions;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using XlInterface;
using System.Diagnostics.CodeAnalysis;

namespace WorkbookDiffer.Constructs
{
    public class WorkbookDetectedChanges
    {
        private List<string> standardWorksheetsDiffed = new List<string>();

        public virtual Dictionary<string, WorksheetDetectedChanges> WorksheetDetectedChanges { get; } = new Dictionary<string, WorksheetDetectedChanges>();

        public List<AddedWorksheet> CustomWorksheets { get; } = new List<AddedWorksheet>();

        public IEnumerable<string> StandardWorksheetsDiffed => standardWorksheetsDiffed;

        public void RecordStandardWorksheetsDiffed(IEnumerable<string> standardWorksheetsDiffed)
        {
            // Union drops duplicates and keeps first-seen order, so calls with ["A","B"] and then
            // ["B","C"] leave ["A","B","C"]. A new list replaces the field each time.
            this.standardWorksheetsDiffed = this.standardWorksheetsDiffed.Union(standardWorksheetsDiffed).ToList();
        }
    }
}
