using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix.MiscUtilities;
using XlInterface;

namespace QuavaNix.NamesManagement
{
    /// <summary>
    /// Class that tracks and manages names that identify rows in Lanvora's standardized financial models
    /// </summary>
    public class WorksheetNamesManager
    {
        /// <summary>
        /// Keyed by NameIdentifier, which holds both the identifier and the sheet scope.
        /// </summary>
        public virtual Dictionary<NameIdentifier,IName> AllNames { get; }

        /// <summary>
        /// Keyed by row number. Only names that refer to an entire row on this worksheet are
        /// tracked here.
        /// </summary>
        public virtual Dictionary<int, RowNames> RowNames { get; }

        public virtual NamesManager NamesManger { get; }

        public virtual IWorksheet Worksheet { get; }

        public WorksheetNamesManager(NamesManager namesManager, IWorksheet worksheet)
        {
            NamesManger = namesManager;
            Worksheet = worksheet;
            AllNames = new Dictionary<NameIdentifier, IName>();
            RowNames = new Dictionary<int, RowNames>();
        }

        public virtual IName GetName(string identifier, string worksheetName = null)
        {
            var nameIdentifier = new NameIdentifier(identifier, worksheetName);
            // Returns null, not an exception, when the name is unknown.
            if (AllNames.ContainsKey(nameIdentifier))
            {
                return AllNames[nameIdentifier];
            }
            return null;
        }

        public virtual void AddName(IName name, IRange refersToRange)
        {
            // The first name registered under an identifier wins; later duplicates are ignored and
            // never reach RowNames.
            if (!AllNames.ContainsKey(name.NameIdentifier))
            {
                AllNames.Add(name.NameIdentifier, name);
                // Sheets are matched by Name only. A null range keeps the name in AllNames but not
                // in RowNames.
                if (refersToRange != null &&
                    refersToRange.Worksheet.Name == Worksheet.Name &&
                    ExcelRangeParser.CheckRangeIsEntireRow(refersToRange.GetAddress(false, false, false, false)))
                {
                    HandleAddingRowName(name, refersToRange);
                }
            }
        }

        public virtual RowNames GetRowNamesByRow(int rowNumber)
        {
            return RowNames.ContainsKey(rowNumber) ? RowNames[rowNumber] : null;
        }

        public virtual RowNames GetRowNamesByRowName(string rowName)
        {
            var workbookNameRange = NamesManger.Workbook.GetRangeByName(rowName);
            // Returns null if the workbook cannot resolve the name or it points to another sheet.
            // The sheet-name match is case-sensitive.
            return (workbookNameRange?.Worksheet.Name.Equals(Worksheet.Name) ?? false) 
                ? GetRowNamesByRow(workbookNameRange.Row) : null;
        }

        /// <summary>
        /// Returns a list of all Names that refer to the given row
        /// </summary>
        /// <param name="rowNumber"></param>
        /// <returns></returns>
        public List<IName> GetAllNamesByRow(int rowNumber)
        {
            List<IName> returnList = new List<IName>();
            RowNames rowNames = GetRowNamesByRow(rowNumber);
            if (rowNames != null)
            {
                // CompanySpecific comes first in the list, then OtherNames. An untracked row gives
                // an empty list.
                if (rowNames.CompanySpecific != null) returnList.Add(rowNames.CompanySpecific);
                returnList.AddRange(rowNames.OtherNames);
            }
            return returnList;
        }

        /// <summary>
        /// Checks if there is a valid ID Name for the row given the rowNumber
        /// </summary>
        /// <param name="rowNumber"></param>
        /// <returns></returns>
        public bool RowHasRowIdName(int rowNumber)
        {
            return GetAllNamesByRow(rowNumber).Any(n => IsRowIdName(n));
        }

        /// <summary>
        /// Checks if a given Row has a z Name
        /// </summary>
        /// <param name="rowNumber"></param>
        /// <returns></returns>
        public bool RowHasZName(int rowNumber)
        {
            // Only "z_" counts here; "a_" names do not. Names sitting in OtherNames are checked
            // too.
            return GetAllNamesByRow(rowNumber).Any(n => IsZName(n));
        }

        /// <summary>
        /// Checks if a given Row has a Company-specific Name
        /// </summary>
        /// <param name="rowNumber"></param>
        /// <returns></returns>
        public bool RowHasCompanySpecificName(int rowNumber)
        {
            //If no name is returned, then there is no CompanySpecificName
            return GetRowNamesByRow(rowNumber)?.CompanySpecific != null;
        }

        /// <summary>
        /// Puts new name into appropriate RowName, with right attributing
        /// </summary>
        private void HandleAddingRowName(IName name, IRange refersToRange)
        {
            int rowNumber = refersToRange.Row;
            // The slot is ranked y_ first, then z_/a_, then everything else goes to OtherNames.
            if (RowNames.ContainsKey(rowNumber)) //First handle existing rownames
            {
                var rowName = RowNames[rowNumber];
                if (IsRowIdName(name))
                {
                    //There is an incoming row ID name
                    if (rowName.CompanySpecific != null) rowName.OtherNames.Add(rowName.CompanySpecific); //Move old one into Other Names if necessary
                    rowName.CompanySpecific = name;
                }
                else if (IsZOrCustomName(name) && rowName.CompanySpecific == null) 
                {
                    //If this is a z-name and there is no rowID name there, put the z-name there
                    rowName.CompanySpecific = name;
                }
                else //Put Other names in there
                {
                    // A second z_/a_ name lands here once the slot is filled.
                    rowName.OtherNames.Add(name);
                }
            }
            else  //Then if there is no RowName already associated with the row, add a new one 
            {
                // A fresh row gets whichever company-specific name arrives first, so a later y_
                // name can still replace it.
                bool isCompanySpecificName = IsZOrCustomName(name) || IsRowIdName(name);
                var newRowName = new RowNames(isCompanySpecificName ? name : null);
                if (!isCompanySpecificName) newRowName.OtherNames.Add(name);
                RowNames.Add(rowNumber, newRowName);
            }
        }

        private bool IsRowIdName(IName name)
        {
            // Sheet-scoped names with a y_ prefix never count as row IDs.
            return name.IsWorkbookScoped && name.Identifier.StartsWith("y_");
        }

        private bool IsZName(IName name)
        {
            return name.IsWorkbookScoped && name.Identifier.StartsWith("z_");
        }

        private bool IsZOrCustomName(IName name)
        {
            return name.IsWorkbookScoped && CheckNameStartsWithDesiredString(name.Identifier);
        }

        private string[] desiredStarts = { "z_", "a_" };
        private bool CheckNameStartsWithDesiredString(string name)
        {
            foreach (var desiredStart in desiredStarts)
            {
                // The length check keeps Substring from throwing on identifiers shorter than the
                // prefix.
                if (name.Length >= desiredStart.Length && name.Substring(0, desiredStart.Length) == desiredStart) return true;
            }
            return false;
        }
    }
}
