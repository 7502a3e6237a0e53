using QuavaNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using QuavaNix.Construct;
using QuavaNix.NamesManagement;
using GardaNia.Constants;
using ToolkitUtilities;
using WorkbookDiffer.Constructs;
using WorkbookDiffer.Constructs.Mods;
using WorkbookDiffer.Exceptions;
using XlInterface;


namespace WorkbookDiffer
{
    /// <summary>
    /// Diffs a modified workbook against its origin. Subclasses decide where added worksheets go
    /// and how added rows are handled.
    /// </summary>
    public abstract class WorkbookDiffer
    {
        private const string VarianceReportWorksheetName = "Variance Report";

        public WorkbookDifferProperties Properties { get; set; }
        // Modified Names manager
        protected NamesManager ModifiedNamesManager { get; set; }
        // Dictionary to map a range to diffProperties
        private Dictionary<string, WorksheetDifferProperties> RangeToDiffDict { get; }
        // Constructor for WorkbookDiffer Object
        public WorkbookDiffer(LanvoraWorkbook origin, LanvoraWorkbook modified, WorkbookDiffingOptions options)
        {
            Properties = new WorkbookDifferProperties(origin, modified, options);
            ModifiedNamesManager = Properties.ModifiedWorkbook.NamesManager;
            // Filled only during Diff and never cleared.
            RangeToDiffDict = new Dictionary<string, WorksheetDifferProperties>();
        }

        /// <summary>
        /// Looks for changes to the standard worksheets and their dimension rows
        /// </summary>
        /// <returns>Returns a WorkbookChanges object to represent all the changes to the workbook</returns>
        public virtual WorkbookDetectedChanges Diff()
        {
            
            // Subclasses may seed this through InitializeDetectedChanges. Keys seeded there must
            // not match a diffed worksheet name, because the loop below uses Add.
            var customChanges = InitializeDetectedChanges();

            foreach (KeyValuePair<string, WorksheetDifferProperties> propKVP in Properties.WorksheetsToDiffProperties)
            {
                // Add throws on a second Diff call on the same instance, since the dictionary
                // keeps the earlier keys.
                RangeToDiffDict.Add(propKVP.Key, propKVP.Value);
                var worksheetDifferSheetName = propKVP.Key;
                // The key comes from WorksheetsToDiffProperties, so the base lookup never returns
                // null here.
                var worksheetDiffer = GetWorksheetDiffer(worksheetDifferSheetName);
                customChanges.WorksheetDetectedChanges.Add(worksheetDifferSheetName, worksheetDiffer.Diff());
            }
            // Runs after every worksheet has been diffed, so added worksheets are always appended
            // after the worksheet results.
            if (Properties.Options.DetectCustomWorksheets)
            {
                DetectCustomWorksheets(customChanges, Properties.OriginWorkbook, Properties.ModifiedWorkbook);
            }

            return customChanges;
        }

        /// <summary>
        /// Do anything to the WorkbookDetectedChanges before diffing begins
        /// </summary>
        public virtual WorkbookDetectedChanges InitializeDetectedChanges()
        {
            return new WorkbookDetectedChanges();
        }

        /// <summary>
        /// Gets the differ for the worksheet, or null if the worksheet is not diffed
        /// </summary>
        /// <param name="worksheetName"> Name of the worksheet </param>
        public virtual WorksheetDiffer GetWorksheetDiffer(string worksheetName)
        {
            // Returns a new differ on each call.
            if (Properties.WorksheetsToDiffProperties.TryGetValue(worksheetName, out var worksheetDifferProperties))
            {
                return new WorksheetDiffer(worksheetDifferProperties, this);
            }

            return null;
        }

        /// <summary>
        /// Detects which worksheets have been added in the modified workbook compared to the original
        /// </summary>
        /// <param name="customChanges">the WorkbookDetectedChanges object to add to</param>
        /// <param name="origin">the original workbook</param>
        /// <param name="modified">the modified workbook</param>
        private void DetectCustomWorksheets(WorkbookDetectedChanges customChanges, LanvoraWorkbook origin, LanvoraWorkbook modified)
        {
            string modifiedWorksheetName = null;
            foreach (var sheetName in modified.WorksheetNames)
            {
                // Maps a sheet name back to its origin name. Null means the name is used as it is.
                modifiedWorksheetName = WorksheetNameMapper.GetOriginalWorksheetName(sheetName);
                if (modifiedWorksheetName == null)
                {
                    modifiedWorksheetName = sheetName;
                }

                // if the worksheet is not in the original workbook then it has been added by the analyst
                if (!origin.WorksheetNames.Contains(modifiedWorksheetName) || sheetName == VarianceReportWorksheetName)
                {
                    // Looked up by the modified sheet name, not by the mapped name.
                    var (previousWorksheet, lastCustomOrOriginWorksheetIdx) = GetLastOriginWorksheet(sheetName);
                    customChanges.CustomWorksheets.Add(new AddedWorksheet(modified.Workbook.GetWorksheet(sheetName),
                    previousWorksheet, lastCustomOrOriginWorksheetIdx));
                }
            }
        }

        /// <summary>
        /// Finds the name and index of the first worksheet before sheetName that exists in the origin workbook or was added as a AddedWorksheet in Custom Changes
        /// Needs to be implemented sepecifically by each workbook diff type
        /// </summary>
        /// <param name="sheetName">The name of the custom worksheet that was added by the Analyst</param>
        /// <returns>A tuple containing the name of the worksheet and the index. 
        /// If no origin worksheet was found then it returns a tuple containing null and -1</returns>
        public abstract (string, int) GetLastOriginWorksheet(string sheetName);
        /// <summary>
        /// The names list is passed by ref, so an implementation may replace it as well as add to
        /// it.
        /// </summary>
        public abstract IWorkbookDifferModification HandleAddedRow(IRange workingRowCustomWb, ref List<string> seenCompanySpecificNames);
    }
}
