/*
 * Renames worksheets between the standard names the toolkit works with and the names a user has
 * given them. It keeps one static dictionary keyed by standard name, whose value is the sheet's
 * current custom name. MapToCustomWorksheetNames resets that dictionary and fills it from each
 * sheet's worksheet-scoped identifier name. ChangeToOriginalWorksheetNames and
 * ChangeToCustomWorksheetNames read whatever the dictionary last held.
 * ChangeToOriginalWorksheetNames renames sheets back to standard names, with date-suffix handling
 * for Drivers and Guidance, and ChangeToCustomWorksheetNames reverses it. The dictionary is shared
 * by all callers, and the rename methods can add entries to it.
 */
using QuavaNix.NamesManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolkitUtilities.Helpers;
using XlInterface;

namespace ToolkitUtilities
{
    public class WorksheetNameMapper
    {
        /// <summary>
        /// Starts as an identity map of seven standard sheets. RePopulateWorksheetNamesDictionary
        /// restores exactly this content.
        /// </summary>
        private static Dictionary<string, string> standardSheetNamesToCustomSheetNames = new Dictionary<string, string>()
        {
            { "Front Page", "Front Page" },
            { "Model", "Model" },
            { "Drivers", "Drivers" },
            { "Guidance", "Guidance" },
            { "Summary Page", "Summary Page" },
            { "Update Log", "Update Log" },
            { "IPO", "IPO" },
        };

        /// <summary>
        /// For each sheet, the scoped identifier is looked up first under the bare sheet name and
        /// then under the quoted form. When found, its stored text is treated as the standard name
        /// and mapped to the sheet's current name. Sheets without an identifier are added as
        /// identity entries unless their name is already a key.
        /// </summary>
        public static void MapToCustomWorksheetNames(IWorkbook workbook)
        {
            RePopulateWorksheetNamesDictionary();
            NamesManager customNamesManager = new NamesManager(workbook, true);

            IEnumerable<IWorksheet> worksheets = workbook.GetWorksheets();
            foreach (IWorksheet worksheet in worksheets)
            {
                var customSheetName = worksheet.Name;
                // simple worksheet name range
                var worksheetRange = $"{customSheetName}!WS.LanvoraName";
                var worksheetIdentifier = customNamesManager.GetName(worksheetRange, null);
                if (worksheetIdentifier != null)
                {
                    // RefersToValue is cast to string, so the identifier must hold text. For
                    // example, a sheet named My Model whose identifier holds Model sets the entry
                    // Model to My Model.
                    UpdateSheetNamesMap((string)worksheetIdentifier.RefersToValue, customSheetName);
                    continue;
                }

                // worksheet name with spaces will need to be wrapped inside single quotes
                var wrappedCustomSheetName = WorksheetNameHelper.WrapInSingleQuotesIfRequired(customSheetName);
                worksheetRange = $"{wrappedCustomSheetName}!WS.LanvoraName";
                worksheetIdentifier = customNamesManager.GetName(worksheetRange, null);
                if (worksheetIdentifier == null)
                {
                    if (!standardSheetNamesToCustomSheetNames.ContainsKey(customSheetName))
                    {
                        // user added their own custom ws, add it to the dictionary
                        standardSheetNamesToCustomSheetNames.Add(customSheetName, customSheetName);
                    }
                   
                    continue;
                }
                // Reached only when the quoted form matched, which is the case for names that need
                // quoting, such as names with spaces.
                UpdateSheetNamesMap((string)worksheetIdentifier.RefersToValue, customSheetName);


            }
        }


        /// <summary>
        /// IMPORTANT! Drivers and Guidance have dates appended to them.
        /// This method has some hard-coded Worksheet names. If Lanvora changes them in
        /// labs, they'll need to change here as well (since they are not using the LanvoraName)
        /// </summary>
        public static void ChangeToOriginalWorksheetNames(IWorkbook workbook)
        {
            // if Lanvora changes the Worksheet names, this system will break. Until we do something with the driver and guidance sheetnames
            // Drivers and Guidance worksheets don't have the LanvoraName ws scoped name since the names keep changing
            NamesManager customNamesManager = new NamesManager(workbook, true);
            // The Drivers identifier is looked up only under the literal sheet name Drivers. When
            // it exists, the dated renaming of Drivers below is skipped.
            var lanvoraDriverName = "Drivers!WS.LanvoraName";
            var driverWorksheetIdentifier = customNamesManager.GetName(lanvoraDriverName, null);

            // A composite format string with escaped braces; formatting DateTime.Now with it gives
            // a yyyy-MM-dd local date. todayDateString is therefore Drivers_ followed by that
            // date.
            var date = $"{{0:yyyy}}-{{0:MM}}-{{0:dd}}";
            var todayDateString = $"Drivers_{string.Format(date, DateTime.Now)}";
            var guidanceDateString = $"Guidance_{string.Format(date, DateTime.Now)}";
            var names = workbook.GetNames();
            bool hasDriversWithoutRefErrors = false;
            bool hasGuidanceSheet = false;
            
            // One pass over the workbook names. A GD name whose formula points into a sheet called
            // guidance sets hasGuidanceSheet. A DW name with no #REF in its formula sets
            // hasDriversWithoutRefErrors. The loop stops as soon as both flags are set.
            foreach (var name in names)
            {
                if (name.Identifier.StartsWith("GD") && name.RefersTo.ToLower().Contains("=guidance!"))
                {
                    hasGuidanceSheet = true;
                }

                if (name.Identifier.StartsWith("DW") && !name.RefersTo.Contains("#REF"))
                {
                    hasDriversWithoutRefErrors = true;
                }

                if(hasDriversWithoutRefErrors && hasGuidanceSheet)
                {
                    break;
                }
            }

            var worksheets = workbook.GetWorksheets();
            foreach (var worksheet in worksheets)
            {
                // Matching here is case-insensitive. Drivers becomes Drivers_<date> only when no
                // DW name is intact and there is no Drivers identifier; otherwise it falls through
                // to the map. Guidance is renamed to Guidance when a GD name points at it, and to
                // Guidance_<date> otherwise.
                if (!hasDriversWithoutRefErrors &&
                    driverWorksheetIdentifier == null &&
                    worksheet.Name.ToLower().Equals("drivers"))
                {
                    worksheet.Name = todayDateString;
                    continue;
                }
                else if (worksheet.Name.ToLower().Equals("guidance"))
                {
                    worksheet.Name = hasGuidanceSheet ? "Guidance" : guidanceDateString;
                    continue;
                }

                // Sheets whose name is not a current value in the map are left untouched.
                if(!standardSheetNamesToCustomSheetNames.ContainsValue(worksheet.Name))
                {
                    continue;
                }
                var sheetName = GetOriginalWorksheetName(worksheet.Name);
                try
                {
                    worksheet.Name = sheetName;
                }
                catch (Exception exception)
                {
                    // The clash is recognised only from the exception message text. The sheet
                    // holding the standard name is moved to <name>_<date> and recorded in the map
                    // under that key with the standard name as value, which lets the custom pass
                    // rename it back. The rename is then tried once more.
                    if (exception.Message.Contains("The same worksheet name already exists"))
                    {
                        var worksheetWithSameName = workbook.GetWorksheet(sheetName);
                        string newWorkbookName = $"{sheetName}_{string.Format(date, DateTime.Now)}";
                        worksheetWithSameName.Name = newWorkbookName;
                        standardSheetNamesToCustomSheetNames.Add(newWorkbookName, sheetName);
                        worksheet.Name = sheetName;
                        continue;
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// IMPORTANT! Drivers and Guidance have dates appended to them.
        /// This method has some hard-coded Worksheet names. If Lanvora changes them in
        /// labs, they'll need to change here as well (since they are not using the LanvoraName)
        /// </summary>
        public static void ChangeToCustomWorksheetNames(IWorkbook workbook)
        {
            // Reverses ChangeToOriginalWorksheetNames only when run on the same date, since the
            // dated names must match exactly and case-sensitively. Those dated sheets are restored
            // first. Every other sheet whose name is a key in the map gets its mapped value.
            NamesManager customNamesManager = new NamesManager(workbook, true);
            var lanvoraDriverName = "Drivers!WS.LanvoraName";
            var driverWorksheetIdentifier = customNamesManager.GetName(lanvoraDriverName, null);
            var date = $"{{0:yyyy}}-{{0:MM}}-{{0:dd}}";
            var todayDateString = $"Drivers_{string.Format(date, DateTime.Now)}";
            var guidanceDateString = $"Guidance_{string.Format(date, DateTime.Now)}";
            // Checked once before any renaming. If a sheet is already named Guidance, the dated
            // Guidance sheet is not renamed back.
            var hasGuidanceSheet = workbook.GetWorksheets().Where(x => x.Name == "Guidance").Any();

            foreach (var worksheet in workbook.GetWorksheets())
            {
                
                if (driverWorksheetIdentifier == null && worksheet.Name.Equals(todayDateString))
                {
                    worksheet.Name = "Drivers";
                    continue;
                }
                else if (!hasGuidanceSheet && worksheet.Name.Equals(guidanceDateString))
                {
                    worksheet.Name = "Guidance";
                    continue;
                }

                // Keys are standard names, so a sheet currently under a standard name is given its
                // custom name. Sheets whose names are not keys return null and are skipped.
                var customSheetName = GetCustomWorksheetName(worksheet.Name);
                if (customSheetName is null)
                {
                    continue;
                }
                try
                {
                    worksheet.Name = customSheetName;
                }
                catch(Exception exception)
                {
                    // On a name clash, the sheet in the way is moved to its own mapped name. When
                    // it has none, or maps to itself, it is moved to <name>_<date> instead. The
                    // rename is then tried once more, and a second failure propagates.
                    if (exception.Message.Contains("The same worksheet name already exists"))
                    {
                        
                        var worksheetWithSameName = workbook.GetWorksheet(customSheetName);
                        var conflictingSheetName = GetCustomWorksheetName(customSheetName);
                        if (conflictingSheetName is null || conflictingSheetName.Equals(customSheetName))
                        {
                            conflictingSheetName = $"{customSheetName}_{string.Format(date, DateTime.Now)}";
                        }
                        worksheetWithSameName.Name = conflictingSheetName;
                        worksheet.Name = customSheetName;
                        continue;
                    }

                    throw;
                }
            }
        }
        

        /// <summary>
        /// Reverse lookup by value. It returns null when no entry holds that value, since the
        /// default pair's key is null.
        /// </summary>
        public static string GetOriginalWorksheetName(string worksheetName)
        {
            return standardSheetNamesToCustomSheetNames.FirstOrDefault(c => c.Value.Equals(worksheetName)).Key;
        }

        /// <summary>
        /// Forward lookup from standard name to custom name. It returns null when the name is not a
        /// key.
        /// </summary>
        public static string GetCustomWorksheetName(string worksheetName)
        {
            string customSheetName = null;
            standardSheetNamesToCustomSheetNames.TryGetValue(worksheetName, out customSheetName);
            return customSheetName;
        }

        /// <summary>
        /// Also discards the user-sheet and dated entries that earlier runs added.
        /// </summary>
        public static void RePopulateWorksheetNamesDictionary()
        {
            standardSheetNamesToCustomSheetNames.Clear();
            standardSheetNamesToCustomSheetNames.Add("Front Page", "Front Page");
            standardSheetNamesToCustomSheetNames.Add("Model", "Model");
            standardSheetNamesToCustomSheetNames.Add("Drivers", "Drivers");
            standardSheetNamesToCustomSheetNames.Add("Guidance", "Guidance");
            standardSheetNamesToCustomSheetNames.Add("Summary Page", "Summary Page");
            standardSheetNamesToCustomSheetNames.Add("Update Log", "Update Log");
            standardSheetNamesToCustomSheetNames.Add("IPO", "IPO");
        }

        /// <summary>
        /// Adds or overwrites the entry for this standard name. If two sheets carry the same
        /// identifier text, the one handled later wins.
        /// </summary>
        private static void UpdateSheetNamesMap(string lanvoraWorksheetName, string worksheetName)
        {
            if (standardSheetNamesToCustomSheetNames.ContainsKey(lanvoraWorksheetName))
            {
                standardSheetNamesToCustomSheetNames[lanvoraWorksheetName] = worksheetName;
                return;
            }
            
            standardSheetNamesToCustomSheetNames.Add(lanvoraWorksheetName, worksheetName);
        }
    }
}
