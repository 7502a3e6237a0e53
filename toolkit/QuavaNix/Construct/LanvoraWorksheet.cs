/*
 * Base for a workbook sheet with a known role, located either from an IWorksheet or by a name. A
 * name is first matched against each sheet's sheet-scoped WS.LanvoraName value, so a sheet with a
 * different tab name is still found. Only when no sheet carries that value is the name used as the
 * literal sheet name. Loading a sheet sets Worksheet, Name and Metadata together. A missing sheet
 * leaves Worksheet and Metadata null, unless the subclass reports Required, in which case
 * construction throws. The names manager is looked up by Name on each access rather than stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GardaNia;
using QuavaNix.Constructs;
using QuavaNix.Exceptions;
using QuavaNix.NamesManagement;
using XlInterface;

namespace QuavaNix.Construct
{
    public abstract class LanvoraWorksheet
    {
        public LanvoraWorkbook LanvoraWorkbook { get; }
        public string Name { get; private set; }
        public virtual IWorksheet Worksheet { get; private set; }
        public LanvoraWorksheetMetadata Metadata { get; private set; }
        public virtual WorksheetNamesManager WorksheetNamesManager {
            get
            {
                // Returns null when the workbook's names manager has no entry under this sheet
                // name.
                return LanvoraWorkbook.NamesManager.WorksheetNamesManagers.ContainsKey(Name) ? LanvoraWorkbook.NamesManager.WorksheetNamesManagers[Name] : null;
            }
        }

        public abstract bool Required { get; }
        public abstract string RowNameStartConvention { get;  }

        public LanvoraWorksheet(LanvoraWorkbook lanvoraWorkbook, string worksheetName)
        {
            if (lanvoraWorkbook == null)
            {
                throw new ArgumentNullException(nameof(lanvoraWorkbook));
            }
            if (worksheetName == null)
            {
                throw new ArgumentNullException(nameof(worksheetName));
            }
            if (lanvoraWorkbook.Workbook == null)
            {
                throw new NotLanvoraWorkbookException("The supplied lanvoraWorkbook had a null Workbook attached.");
            }
            LanvoraWorkbook = lanvoraWorkbook;
            // Load is virtual and runs inside this base constructor, so a subclass override
            // executes before that subclass's constructor body has run.
            var worksheetByName = AttemptToGetWorksheetByWsName(worksheetName);
            if (worksheetByName == null)
            {
                // No sheet claimed the name through WS.LanvoraName, so it is treated as the
                // sheet's actual name.
                Name = worksheetName;
                Load();
                return;
            }
            Load(worksheetByName);
        }

        public LanvoraWorksheet(LanvoraWorkbook lanvoraWorkbook, IWorksheet worksheet)
        {
            if (lanvoraWorkbook == null)
            {
                throw new ArgumentNullException(nameof (lanvoraWorkbook));
            }
            if (worksheet == null)
            {
                throw new ArgumentNullException(nameof(worksheet));
            }
            if (lanvoraWorkbook.Workbook == null)
            {
                throw new NotLanvoraWorkbookException("The supplied lanvoraWorkbook had a null Workbook attached.");
            }
            LanvoraWorkbook = lanvoraWorkbook;
            Load(worksheet);
        }

        /// <summary>
        /// Requires Name to be set. If the sheet is absent and not Required, it returns with
        /// Worksheet and Metadata still unset.
        /// </summary>
        public virtual void Load()
        {
            if (Name == null)
            {
                throw new ArgumentException($"The property {nameof(Name)} must already be set if the parameterless Load function is called.");
            }
            if (!LanvoraWorkbook.Workbook.CheckWorksheetExists(Name))
            {
                if (Required)
                {
                    throw new NotLanvoraWorkbookException("3.1.0", "Missing Required Worksheets", "Error: One or more required worksheets are missing from the model. Do not remove the Model, Front Page, and Update Log worksheets from the workbook.", "Solution: Support can help you fix this issue. Please send your model for assistance.", null, "Missing worksheet : " + Name);
                }
                return;
            }
            Load(LanvoraWorkbook.Workbook.GetWorksheet(Name));
        }

        private IWorksheet AttemptToGetWorksheetByWsName(string worksheetNameSpecifiedInWsLanvoraName)
        {
            // Pairs every sheet with its sheet-scoped WS.LanvoraName named item and keeps those
            // whose value text equals the requested name; sheets without the item drop out.
            List<(IWorksheet worksheet, IName wsLanvoraName)> source = (from n in (from w in LanvoraWorkbook.Workbook.GetWorksheets()
                                                                                    select (worksheet: w, wsLanvoraName: w.Workbook.GetNamedItem(new NameIdentifier(LanvoraNames.WorksheetStructure.LanvoraName, w.Name).FullIdentifier, null)))
                                                                         where n.wsLanvoraName != null && n.wsLanvoraName.RefersToValue?.ToString() == worksheetNameSpecifiedInWsLanvoraName
                                                                         select n).ToList();
            if (source.Count == 0)
            {
                return null;
            }
            if (source.Count == 1)
            {
                return source.Single().worksheet;
            }
            // Two or more matches are ambiguous, so the error lists every matching sheet name.
            throw new NotLanvoraWorkbookException("Multiple worksheets had the WS.LanvoraName equal to " + worksheetNameSpecifiedInWsLanvoraName + ": " + string.Join(", ", from w in source
                                                                                                                                                                            select w.worksheet.Name));
        }

        protected virtual void Load(IWorksheet worksheet)
        {
            Worksheet = worksheet;
            // Name takes the real sheet name, which differs from the constructor argument when
            // that argument matched a WS.LanvoraName value.
            Name = worksheet.Name;
            Metadata = new LanvoraWorksheetMetadata(worksheet);
        }

        public virtual bool Exists()
        {
            // Also confirms the workbook still has a sheet of that name, so a sheet deleted or
            // renamed since loading reports false.
            return Worksheet != null && LanvoraWorkbook.Workbook.CheckWorksheetExists(Worksheet.Name);
        }

        public bool IsWorksheetType(string worksheetType)
        {
            // Needs a loaded sheet, because Metadata stays null when none was found. The match is
            // exact and case-sensitive against the comma-split types.
            return Metadata.WorksheetTypes.Contains(worksheetType);
        }
    }
}
