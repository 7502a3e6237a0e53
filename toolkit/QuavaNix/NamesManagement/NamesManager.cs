using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix.ColumnManagement;
using XlInterface;

namespace QuavaNix.NamesManagement
{
    /// <summary>
    /// Wrapper class for XlInterface's <see cref="IWorkbook"/> to handle unique operations related to NamesManager.
    /// </summary>
    public class NamesManager
    {
        /// <summary>
        /// When false, NamedRangeExists caches every answer it gives; when true, it never reads or
        /// writes the cache.
        /// </summary>
        private bool workbookMightChange;

        /// <summary>
        /// NamedRangeExists treats a name whose RefersTo is exactly this text as not existing. The
        /// comparison is ordinal and case-sensitive.
        /// </summary>
        private const string DeletedString = "=\"Deleted\"";

        /// <summary>
        /// The Dictionary of all range and meta names inside the workbook keyed by their full identifiers (optional worksheet!name).
        /// </summary>
        public virtual Dictionary<NameIdentifier, IName> AllNames { get; private set; }

        /// <summary>
        /// The Dictionary of all meta names inside the workbook keyed by their full identifiers (optional worksheet!name).
        /// </summary>
        public virtual Dictionary<NameIdentifier, IName> MetaNames { get; private set; }

        /// <summary>
        /// The Dictionary of all worsheet names managers.
        /// </summary>
        /// <remarks>
        /// This dictionary refences workbook scope range names by worksheet based on what worksheet they are referring to, 
        /// while a name's identifualty will always contain which worksheet it is specific to as well
        /// </remarks>
        public virtual Dictionary<string, WorksheetNamesManager> WorksheetNamesManagers { get; private set; }

        /// <summary>
        /// Easy access to just the FrontPage worksheet names manager.
        /// </summary>
        public virtual WorksheetNamesManager FrontPageNamesManager { get { return GetWorksheetNamesManager("Front Page"); } }

        /// <summary>
        /// Easy access to just the Model worksheet names manager.
        /// </summary>
        public virtual WorksheetNamesManager ModelNamesManager { get { return GetWorksheetNamesManager("Model"); } }

        /// <summary>
        /// Easy access to just the SummaryPage worksheet names manager.
        /// </summary>
        public virtual WorksheetNamesManager SummaryPageNamesManager { get { return GetWorksheetNamesManager("Summary Page"); } }

        /// <summary>
        /// Easy access to just the Guidance worksheet names manager.
        /// </summary>
        public virtual WorksheetNamesManager GuidanceNamesManager { get { return GetWorksheetNamesManager("Guidance"); } }

        /// <summary>
        /// Easy access to just the UpdateLog worksheet names manager.
        /// </summary>
        public virtual WorksheetNamesManager UpdateLogNamesManager { get { return GetWorksheetNamesManager("Update Log"); } }

        /// <summary>
        /// Gets the <see cref="IWorkbook"/> that this class wraps around.
        /// </summary>
        public IWorkbook Workbook { get; }

        /// <summary>
        /// Easy access to the already split out RowNames from the Model.
        /// </summary>
        public virtual Dictionary<int, RowNames> ModelRowNames { get { return ModelNamesManager.RowNames; } }

        /// <summary>
        /// Easy access to the already split out RowNames from the SummaryPage.
        /// </summary>
        public virtual Dictionary<int, RowNames> SummaryPageRowNames { get { return SummaryPageNamesManager.RowNames; } }

        /// <summary>
        /// Entries are written only when workbookMightChange is false. A key is added at most once,
        /// because a cached key returns before any Add is reached.
        /// </summary>
        Dictionary<string, bool> rangeNameExistsCache = new Dictionary<string, bool>();

        /// <summary>
        /// Creates a NamesManager for the given <see cref="IWorkbook"/>.
        /// </summary>
        /// <param name="workbook">The <see cref="IWorkbook"/> to wrap around and perform NamesManager operations on.</param>
        /// <param name="workbookMightChange">Whether the workbook givenis able to be changed (e.g. validation workbooks) or is completely known.</param>
        public NamesManager(IWorkbook workbook, bool workbookMightChange = true)
        {
            // Workbook must be assigned before Reload runs, because Reload reads it.
            Workbook = workbook;
            this.workbookMightChange = workbookMightChange;
            Reload();
        }

        /// <summary>
        /// Gets the actual <see cref="IName"/> object from the name structure by the name identifier
        /// </summary>
        /// <param name="identifier">The name of the name we're wanting, example: Opex</param>
        /// <param name="worksheetName">Optional worksheet name associated with the name.</param>
        /// <returns>The <see cref="IName"/> if it exists within the workbook, otherwise null.</returns>
        public virtual IName GetName(string identifier, string worksheetName = null)
        {
            NameIdentifier nameIdentifier = new NameIdentifier(identifier, worksheetName);
            if (AllNames.ContainsKey(nameIdentifier))
            {
                return AllNames[nameIdentifier];
            }
            return null;
        }

        /// <summary>
        /// Gets the <see cref="RowNames"/> object from teh rowNum parameter.
        /// </summary>
        /// <param name="rowNumber">The row number to get the set of row names for.</param>
        /// <returns>The <see cref="RowNames"/> if it exists within the workbook, otherwise null.</returns>
        public virtual RowNames GetModelRowNamesByRow(int rowNumber)
        {
            if (ModelRowNames.ContainsKey(rowNumber))
            {
                return ModelRowNames[rowNumber];
            }

            return null;
        }

        /// <summary>
        /// Gets the <see cref="RowNames"/> from the SummaryPage object from teh rowNum parameter.
        /// </summary>
        /// <param name="rowNumber">The row number to get the set of row names for.</param>
        /// <returns>The <see cref="RowNames"/> if it exists within the SummaryPage worksheet, otherwise null.</returns>
        public virtual RowNames GetSummaryPageRowNames(int rowNumber)
        {
            if (SummaryPageRowNames.ContainsKey(rowNumber))
            {
                return SummaryPageRowNames[rowNumber];
            }

            return null;
        }

        /// <summary>
        /// Reloads the NamesManager's dictionaries held within, based on the current state of the workbook given.
        /// </summary>
        public virtual void Reload()
        {
            // Fresh dictionaries are created rather than cleared, so a caller holding a dictionary
            // from before the reload keeps seeing the old contents.
            AllNames = new Dictionary<NameIdentifier, IName>();
            MetaNames = new Dictionary<NameIdentifier, IName>();
            WorksheetNamesManagers = new Dictionary<string, WorksheetNamesManager>();

            // Worksheet managers must exist before names are added.
            // AddNameToWorksheetNamesManagers silently skips any worksheet with no manager.
            LoadWorksheetNamesManagers();

            //Need to go through twice to get worksheet names in WorksheetNamesManagers populated before moving onto making sure WorkbookScope names are also associated to their respective worksheets.
            foreach (IName iName in Workbook.GetNames())
            {
                AddName(iName);
            }
        }

        /// <summary>
        /// Adds a name to all of NameManager's dictionaries
        /// </summary>
        /// <param name="name">The Lanvora RangeName to add to the reference collections.</param>
        public virtual void AddName(IName name)
        {
            // Names the workbook reports as nonexistent are skipped entirely. A repeated
            // NameIdentifier makes Dictionary.Add throw ArgumentException.
            if (Workbook.CheckNameExists(name.NameIdentifier.FullIdentifier))
            {
                AllNames.Add(name.NameIdentifier, name);
                // A null range marks a meta name. It stays in AllNames as well as going into
                // MetaNames.
                IRange range = name.RefersToRange;
                if (range == null)
                {
                    //Was a meta name
                    MetaNames.Add(name.NameIdentifier, name);
                }
                // Workbook-scoped meta names reach no worksheet manager. Worksheet-scoped meta
                // names still do, with a null range.
                if (!name.IsWorkbookScoped || range != null)
                {
                    AddNameToWorksheetNamesManagers(name, range);
                }
            }
        }

        /// <summary>
        /// Checks if the name exists.
        /// </summary>
        /// <param name="identifier">The name of the name we're wanting, example: Opex</param>
        /// <param name="worksheetName">Optional worksheet name, if given recommended.</param>
        /// <returns>True if the name exists inside the workbook.</returns>
        public bool CheckNameExists(string identifier, string worksheetName = null)
        {
            // This answers from the dictionaries built at Reload or AddName, not from the live
            // workbook.
            return GetName(identifier, worksheetName) != null; //If not null, it exists
        }

        /// <summary>
        /// Gets the shared company specific defined name.
        /// </summary>
        /// <param name="rowNames">The row names object.</param>
        /// <param name="csin">The csin.</param>
        /// <returns>The identifier of the existing shared name, otherwise null.</returns>
        public string GetSharedCompanySpecificName(RowNames rowNames, string csin)
        {
            // A null rowNames returns null without looking at csin.
            if (rowNames != null)
            {
                // Check the `a_` tag first.
                var aNameId = rowNames.CompanySpecific?.Identifier;
                // The company-specific name wins over any z_ name. It only counts if it refers to
                // a live, non-deleted range.
                if (aNameId != null && this.NamedRangeExists(aNameId)) 
                {
                    return aNameId;
                }

                // Then, check the `z_` tags.
                var desiredStart = "z_" + csin;
                foreach (var sharedCompanySpecifcName in rowNames.OtherNames.Where(n => n.Identifier.StartsWith(desiredStart)))
                {
                    // The first existing match in OtherNames order is returned.
                    if (NamedRangeExists(sharedCompanySpecifcName.Identifier))
                    {
                        return sharedCompanySpecifcName.Identifier;
                    }
                }
            }
            return null; 
        }

        /// <summary>
        /// Looks up the referred to range name. It will try to retrieve the 
        /// it from the cache, but if it fails, it will create an entry in the
        /// cache.
        /// </summary>
        /// <param name="rangeName">The range name being looked up.</param>
        /// <returns>
        /// True if the range name exists, otherwise false.
        /// </returns>
        public bool NamedRangeExists(string rangeName)
        {
            // Null or empty input returns false and is never cached.
            if (string.IsNullOrEmpty(rangeName))
            {
                return false;
            }

            if(!this.workbookMightChange && this.rangeNameExistsCache.ContainsKey(rangeName))
            {
                return this.rangeNameExistsCache[rangeName];
            }

            if (CheckNameExists(rangeName, null))
            {
                IName name = GetName(rangeName, null);
                // Exists here means all three: found with no worksheet name, not marked deleted,
                // and referring to a range. Meta names therefore return false.
                if ((name != null) && (!name.RefersTo.Equals(DeletedString)) && name.RefersToRange != null)
                {
                    if (!this.workbookMightChange)
                    {
                        this.rangeNameExistsCache.Add(rangeName, true);
                    }

                    return true;
                }
            }

            // Misses are cached too. Once the workbook is fixed, a name added later still reports
            // false for that key.
            if (!this.workbookMightChange)
            {
                this.rangeNameExistsCache.Add(rangeName, false);
            }

            return false;
        }

        private void AddNameToWorksheetNamesManagers(IName name, IRange refersToRange)
        {
            // A name is registered under the worksheet in its identifier and also under the
            // worksheet its range sits on. The second registration happens only when the two
            // differ.
            string jsonWorksheetName = name.NameIdentifier.WorksheetName;
            // With a null range, only the worksheet in the identifier is used.
            string refersToWorksheetName = refersToRange?.Worksheet.Name;
            if (!string.IsNullOrEmpty(jsonWorksheetName) && WorksheetNamesManagers.ContainsKey(jsonWorksheetName))
            {
                WorksheetNamesManagers[jsonWorksheetName].AddName(name, refersToRange);
            }
            // string.Equals is ordinal and case-sensitive. A workbook-scoped name with a null
            // identifier worksheet compares unequal, so it goes to its range's worksheet.
            if (!string.IsNullOrEmpty(refersToWorksheetName) && WorksheetNamesManagers.ContainsKey(refersToWorksheetName) && !refersToWorksheetName.Equals(jsonWorksheetName))
            {
                //Also associate it to the worksheet it actually refers to for the worksheet focus operation
                WorksheetNamesManagers[refersToWorksheetName].AddName(name, refersToRange);
            }
        }

        private void LoadWorksheetNamesManagers()
        {
            foreach (IWorksheet worksheet in Workbook.GetWorksheets())
            {
                var worksheetName = worksheet.Name;
                // Managers are keyed by the exact worksheet name, so the fixed-name properties
                // only find a sheet whose name matches exactly. A duplicate name makes Add throw.
                WorksheetNamesManagers.Add(worksheetName, new WorksheetNamesManager(this, Workbook.GetWorksheet(worksheetName)));
            }
        }

        private WorksheetNamesManager GetWorksheetNamesManager(string worksheetName)
        {
            // A missing worksheet yields null. The page properties then return null, and
            // ModelRowNames or SummaryPageRowNames throw NullReferenceException.
            if (!WorksheetNamesManagers.ContainsKey(worksheetName))
            {
                return null;
            }

            return WorksheetNamesManagers[worksheetName];
        }
    }
}
