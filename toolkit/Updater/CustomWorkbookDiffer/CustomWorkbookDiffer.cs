/*
 * Extends the base workbook differ to compare the original workbook (origin) with the custom
 * workbook (modified), then adds custom-only detail to the base result. Diff runs the base diff,
 * copies each sheet's changes into the subtype's typed dictionary, computes the outdated period
 * columns, and diffs two extra sets of rows by name: period-metadata rows outside the working
 * range and the model checks section. Rows found in these extra passes are merged in only when
 * their key is not already present. Rows with no counterpart become AddedRowMods that are named
 * through CustomRowNamer and placed after the last seen name that still exists in the result
 * workbook.
 */
using GardaNia;
using System;
using XlInterface;
using WorkbookDiffer;
using WorkbookDiffer.Constructs;
using WorkbookDiffer.Constructs.Mods;
using QuavaNix.ColumnManagement.Construct;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.Construct;

namespace Updater.CustomWorkbookDiffer
{
    public class CustomWorkbookDiffer : WorkbookDiffer.WorkbookDiffer
    {
        /// <summary>
        /// Identifiers of every name in ModifiedNamesManager, captured once in the constructor;
        /// NameRow passes them to ApplyCompanySpecificRowName.
        /// </summary>
        private List<string> AllCustomNamesCache { get; set; } = new List<string>();
        /// <summary>
        /// Worksheet names of the result workbook, read by GetLastOriginWorksheet to find the
        /// nearest preceding sheet that the result also has.
        /// </summary>
        private List<string> ResultWorksheetNames { get; set; } = new List<string>();
        private readonly UpdaterWorkbookContainer workbookContainer;
        /// <summary>
        /// Pairs of a sheet name and the identifiers of rows outside the working range that Diff
        /// compares separately. The list starts with two fixed sheets, and the constructor appends
        /// one pair for each standard supplemental worksheet of the custom workbook. Identifiers
        /// can be null; AddNonWorkingRangeRows skips those.
        /// </summary>
        private List<(string, List<string>)> NonWorkingRangeNamesBySheet { get; } = new List<(string, List<string>)>()
        {
            ("Model", new List<string>()
            {
                "MO_Common_FPDays",
                "MO_Common_QEndDate"
            }),
            ("Drivers", new List<string>()
            {
                "DW_Common_FPDays",
                "DW_Common_QEndDate"
            }),
        };

        /// <summary>
        /// The base differ is given the original workbook as origin and the custom workbook as the
        /// modified side; the container is kept so the new and result workbooks are also available.
        /// </summary>
        public CustomWorkbookDiffer(
            UpdaterWorkbookContainer workbookContainer,
            WorkbookDiffingOptions options) : base(
                workbookContainer.OriginalWorkbook,
                workbookContainer.CustomWorkbook,
                options)
        {
            this.workbookContainer = workbookContainer;

            // Fills the name cache before any row naming happens, so NameRow sees the full set of
            // names.
            AllCustomNamesCache = ModifiedNamesManager
                .AllNames
                .Keys
                .Select(n => n.Identifier)
                .ToList();
            ResultWorksheetNames = workbookContainer.ResultWorkbook.WorksheetNames;

            // Add workbook specific general rows which may not be company specific, like qEnd/FpDays
            foreach (string customWorksheetName in workbookContainer.CustomWorkbook.StandardSupplementalWorksheets.Keys)
            {
                // These names may not exist. 
                // But if they do, lets try diff them periodically.
                var fpDayNameObj = workbookContainer.CustomWorkbook.NamesManager.GetName(
                    LanvoraNames.WorksheetStructure.WorkingRange.PeriodMetadata.PeriodDays,
                    customWorksheetName);
                // The null-conditional access turns a name that is missing on this sheet into a
                // null entry rather than an exception.
                var qEndDateNameObj = workbookContainer.CustomWorkbook.NamesManager.GetName(
                    LanvoraNames.WorksheetStructure.WorkingRange.PeriodMetadata.PeriodEndDate,
                    customWorksheetName);
                NonWorkingRangeNamesBySheet.Add(
                    (customWorksheetName, new List<string>()
                    {
                        fpDayNameObj?.NameIdentifier.FullIdentifier,
                        qEndDateNameObj?.NameIdentifier.FullIdentifier
                    })
                );
            }
        }

        /// <summary>
        /// Returns the custom subtype so that the as-cast in Diff produces a usable object; with
        /// any other type that cast would give null.
        /// </summary>
        public override WorkbookDetectedChanges InitializeDetectedChanges()
        {
            return new CustomWorkbookDetectedChanges();
        }

        public override WorkbookDetectedChanges Diff()
        {
            // The base diff fills the base-typed per-sheet dictionary; the rest of this method
            // builds on that result.
            var customChanges = base.Diff() as CustomWorkbookDetectedChanges;

            // The cast to the base type reaches the base dictionary, which this subtype hides with
            // a property of the same name. Each value is copied into the typed dictionary with an
            // as-cast.
            foreach (KeyValuePair<string, WorksheetDetectedChanges> kvp in ((WorkbookDetectedChanges)customChanges).WorksheetDetectedChanges)
            {
                customChanges.WorksheetDetectedChanges.Add(kvp.Key, kvp.Value as CustomWorksheetDetectedChanges);
            }

            // Outdated columns are computed from the period headers in the workbooks, not from the
            // detected row changes.
            customChanges.OutdatedPeriods = DetectOutdatedColumns();

            foreach ((string worksheetName, List<string> rangeNames) in NonWorkingRangeNamesBySheet)
            {
                // Returns null when none of the sheet's names exist in all three workbooks, so
                // that sheet is skipped.
                WorksheetDetectedChanges standardChanges = AddNonWorkingRangeRows(worksheetName, rangeNames);

                if (standardChanges is null) continue;

                if (standardChanges.ExistingRowMods.Any())
                {
                    foreach (var kvp in standardChanges.ExistingRowMods)
                    {
                        // Row mods already found by the main diff take precedence; only keys that
                        // are not yet present are added.
                        if (!customChanges.WorksheetDetectedChanges[worksheetName].ExistingRowMods.ContainsKey(kvp.Key))
                        {
                            customChanges.WorksheetDetectedChanges[worksheetName]
                                .ExistingRowMods.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }

            // Runs after the sheet merge above, so model-check rows also add only keys that are
            // not already in "Model".
            DiffModelChecksAndTables(customChanges);

            // Records every sheet key in the typed dictionary as diffed.
            customChanges.RecordStandardWorksheetsDiffed(customChanges.WorksheetDetectedChanges.Keys);

            return customChanges;
        }

        /// <summary>
        /// Walks backwards from sheetName's position in the modified workbook and returns the first
        /// sheet that the result also has, together with sheetName's index. Example: with the order
        /// [A, X, B] where the result has A and B, X has index 1; the loop checks X, then A, and
        /// returns ("A", 1). A sheet that exists in the result returns itself. Index 0 returns an
        /// empty name. If the name is not found, IndexOf gives -1, the loop does not run, and the
        /// first sheet is returned with -1.
        /// </summary>
        public override (string, int) GetLastOriginWorksheet(string sheetName)
        {
            int idx = Properties.ModifiedWorkbook.WorksheetNames.IndexOf(sheetName);
            if (idx == 0) return (string.Empty, idx);

            for (int i = idx; i >= 0; i--)
            {
                if (ResultWorksheetNames.Contains(Properties.ModifiedWorkbook.WorksheetNames[i]))
                    return (Properties.ModifiedWorkbook.WorksheetNames[i], idx);
            }

            // This last bit is legacy, idk if we can ever get here but fails backwards.
            if (idx > 0) return (Properties.ModifiedWorkbook.WorksheetNames[idx - 1], idx);
            return (Properties.ModifiedWorkbook.WorksheetNames[0], idx);
        }

        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "SortedDict cannot be null")]
        public override WorksheetDiffer GetWorksheetDiffer(string worksheetName)
        {
            // A new CustomWorksheetDiffer is built on each call, from that sheet's diff
            // properties, this differ and the new workbook.
            return new Updater.Constructs.CustomWorkbookDiffer.CustomWorksheetDiffer(Properties.WorksheetsToDiffProperties[worksheetName], this, workbookContainer.NewWorkbook);
        }

        /// <summary>
        /// Every added row is routed to HandleCustomRow. Because the list is passed by ref, names
        /// appended for one row are visible when later rows are handled.
        /// </summary>
        public override IWorkbookDifferModification HandleAddedRow(IRange workingRowCustomWb, ref List<string> seenCompanySpecificNames)
        {
            return HandleCustomRow(workingRowCustomWb, ref seenCompanySpecificNames);
        }

        /// <summary>
        /// Collects the result-workbook columns that lie after the original MRQ, up to and
        /// including the result MRQ. For an annual-grouped custom workbook it also adds the annual
        /// range and, when the result is hybrid, the half-year range. The list is sorted before it
        /// is returned.
        /// </summary>
        internal List<Column> DetectOutdatedColumns()
        {
            List<Column> outdatedPeriods = new List<Column>();

            UpdaterWorkbook resultWb = workbookContainer.ResultWorkbook;
            UpdaterWorkbook originalWb = workbookContainer.OriginalWorkbook;
            UpdaterWorkbook customWb = workbookContainer.CustomWorkbook;

            bool customIsAnnualGrouped = customWb.IsAnnualGrouped;

            (Period originalMrqSubyear, Period resultMrqSubyear) = (originalWb.MrqPeriod, resultWb.MrqPeriod);

            // will add the mrq annual to the list if the target is hybrid and the custom wb is annualGrouped 
            if (customIsAnnualGrouped)
            {
                // The annual MRQ range runs from the original annual MRQ (exclusive) to the result
                // annual MRQ (inclusive), measured by column number in the result model.
                AddOutdatedColumnsByColumnNumberRange(
                    ((Model)resultWb.Model).ColumnManager.ColumnHeaders[(Column)originalWb.AnnualMrqPeriod].Column,
                    ((Model)resultWb.Model).ColumnManager.ColumnHeaders[(Column)resultWb.AnnualMrqPeriod].Column, outdatedPeriods, resultWb);

                // Do the same handling for getting the most recent subyear
                if (resultWb.PeriodLayout == PeriodLayout.Hybrid)
                {
                    // Get the correct Period depending on workbook period type
                    Period targetMrqSubyear;
                    // The two helper calls overwrite resultMrqSubyear and originalMrqSubyear with
                    // their subyear parts, so the final range below uses those values. Their
                    // half-year parts bound the range added here.
                    Period newMrqSubyear;
                    (resultMrqSubyear, targetMrqSubyear) = GetMostRecentSubyearsForHybrids(resultWb);
                    (originalMrqSubyear, newMrqSubyear) = GetMostRecentSubyearsForHybrids(originalWb);

                    AddOutdatedColumnsByColumnNumberRange(
                        ((Model)resultWb.Model).ColumnManager.ColumnHeaders[(Column)newMrqSubyear].Column,
                        ((Model)resultWb.Model).ColumnManager.ColumnHeaders[(Column)targetMrqSubyear].Column,
                        outdatedPeriods,
                        resultWb);
                }
            }

            int originalMrqColumn;
            // The original MRQ must appear among the result's column headers; if it does not, an
            // exception is thrown because no start column exists.
            if (((Model)resultWb.Model).ColumnManager.ColumnHeaders.ContainsKey((Column)originalMrqSubyear))
            {
                originalMrqColumn = ((Model)resultWb.Model).ColumnManager.ColumnHeaders[(Column)originalMrqSubyear].Column;
            } else
            {
                // This can occur if the custom mrq is Apr-2022, and the model was pull down from current period,
                // and updated to a March MRQ, which means that Apr-2022 is not in the original model. Unlikely,
                // but this edge case can be handled if it occurs.
                throw new System.Exception("The result model does not contain the original MRQ period. Please " +
                    "check the periods of the original and the result workbook.");
            }

            // The result MRQ is looked up without a presence check.
            int modMrqColumn = ((Model)resultWb.Model)
                .ColumnManager.ColumnHeaders[(Column)resultMrqSubyear].Column;

            AddOutdatedColumnsByColumnNumberRange(originalMrqColumn, modMrqColumn, outdatedPeriods, resultWb);

            // The ranges can be added in any order, so sorting gives callers the columns in period
            // order.
            outdatedPeriods.Sort();
            return outdatedPeriods;
        }

        /// <summary>
        /// startCol is exclusive and endCol is inclusive. Example: with start 10 and end 13, the
        /// columns for 11, 12 and 13 are added. An end at or before the start adds nothing.
        /// </summary>
        private static void AddOutdatedColumnsByColumnNumberRange(int startCol, int endCol, List<Column> outdatedPeriods, UpdaterWorkbook workbook)
        {
            for (int col = startCol + 1; col < endCol + 1; col++)
            {
                outdatedPeriods.Add((Column)((Model)workbook.Model).ColumnManager.GetPeriodByColumnNumber(col));
            }
        }

        /// <summary>
        /// Returns a pair of (most recent subyear, half-year). For an "H" MRQ this is its last
        /// contained period and the MRQ itself, or the MRQ twice when it has no subperiods.
        /// Otherwise it is the MRQ and the most recent half-year that the workbook derives from it.
        /// </summary>
        private static (Period, Period) GetMostRecentSubyearsForHybrids(UpdaterWorkbook workbook)
        {
            if (workbook.MrqPeriod.PeriodType == "H")
            {
                if (workbook.MrqPeriod.HasSubPeriods)
                    return (workbook.MrqPeriod.ContainedPeriods.Last(), workbook.MrqPeriod);
                else
                    return (workbook.MrqPeriod, workbook.MrqPeriod);
            }
            else
            {
                return (workbook.MrqPeriod, workbook.GetMostRecentHalfyearForAnnualGroupedHybrid(workbook.MrqPeriod));
            }
        }

        /// <summary>
        /// Handle a row that has no representation in the FSG result. This could be a custom row of various types.
        /// 
        /// It could also be a previously defined eadj/custom EST row in a new quarter. We need to be careful with 
        /// that. Those rows appear just like the user added rows.
        /// </summary>
        /// <param name="workingRowCustomWb">The added row from the custom workbook</param>
        /// <param name="lastSeenCompanySpecificNames">The company specific names seen so far</param>
        /// <returns>An applicable added row</returns>
        private AddedRowMod HandleCustomRow(
            IRange workingRowCustomWb,
            ref List<string> lastSeenCompanySpecificNames)
        {
            // Define a cache with the original company specific names. I'm going to use this as my nameCache.
            // As a result I'll get a company specific name as the nameCache in the ExistingRowMod.
            string worksheetName = workingRowCustomWb.Worksheet.Name;
            // Looks up the row's company-specific name in the custom workbook's standard
            // worksheet. The result is null if the row has no names or no company-specific name.
            var foundName = ((LanvoraWorksheet)workbookContainer.CustomWorkbook
                .GetStandardWorksheet(workingRowCustomWb.Worksheet.Name))
                .WorksheetNamesManager.GetRowNamesByRow(workingRowCustomWb.Row)?.CompanySpecific;
            string companySpecificName = foundName?.Identifier;

            // The anchor is taken from the names seen before this row, so the row is placed after
            // the last earlier row that still exists in the result.
            string nameCache = GetLastApplicableCompanySpecificName(lastSeenCompanySpecificNames, worksheetName);

            /* 
             * We are doing this to handle unknown hardcoded eadj and other company specific rows. we need to make 
             * sure that we apply them in the correct order.
             */
            if (foundName is null
                || !foundName.Identifier.Contains("a_"))
            {
                // A row that has no name, or whose identifier lacks "a_", gets a fresh name. That
                // name is appended to the shared list so later added rows can anchor to it. Rows
                // that keep an "a_" name are not appended.
                companySpecificName = NameRow(workingRowCustomWb);
                lastSeenCompanySpecificNames.Add(companySpecificName);
            }

            // The same anchor name is given to both the mod and the AddedRow it wraps.
            return new AddedRowMod(companySpecificName, nameCache, new AddedRow(workingRowCustomWb, nameCache));
        }

        /// <summary>
        /// Walks the seen names from newest to oldest and returns the first one that exists in the
        /// result workbook and refers to a range. Example: for [n1, n2, n3] where n3 is missing, n2
        /// is returned. If none qualify, the sheet's column header name is used; a sheet that is
        /// not standard throws.
        /// </summary>
        private string GetLastApplicableCompanySpecificName(List<string> lastSeenCompanySpecificNames, string worksheetName)
        {
            var namesManager = workbookContainer.ResultWorkbook.NamesManager;
            foreach (string companySpecificName in lastSeenCompanySpecificNames.Reverse<string>())
            {
                // All the names should exist in the result wb
                if (
                    workbookContainer.ResultWorkbook.NamesManager.NamedRangeExists(companySpecificName)
                    && namesManager.GetName(companySpecificName, null).RefersToRange != null
                )
                {
                    return companySpecificName;
                }
            }

            if (workbookContainer.ResultWorkbook.GetLanvoraWorksheetByWorksheetName(worksheetName) is StandardWorksheet std)
            {
                return std.ColumnHeaderName;
            }
            else throw new ArgumentOutOfRangeException($"Sheet '{worksheetName}' not supported.");
        }

        /// <summary>
        /// Builds the base name structure for the row, then turns it into a company-specific name,
        /// passing in the cache of all custom names.
        /// </summary>
        private string NameRow(IRange row)
        {
            var rowNamer = new CustomRowNamer(
                row,
                Properties.ModifiedWorkbook.Meta.Csin,
                Properties.ModifiedWorkbook.GetStandardWorksheetByRange(row).WorksheetNamesManager.RowNames
            );

            string newRowName = rowNamer.CreateRowNameStructure(Properties.ModifiedWorkbook);
            newRowName = rowNamer.ApplyCompanySpecificRowName(AllCustomNamesCache, Properties.ModifiedWorkbook, newRowName);
            return newRowName;
        }

        /// <summary>
        /// Maps each name to the company-specific identifier of its row in the result workbook.
        /// Only identifiers defined in the result, original and custom workbooks are kept. Returns
        /// null when none are kept.
        /// </summary>
        private WorksheetDetectedChanges AddNonWorkingRangeRows(string sheetName, List<string> rangeNames)
        {
            List<string> formattedNames = new List<string>();

            foreach (string rangeName in rangeNames)
            {
                if (rangeName is null) continue;

                var equivName = GetCompanySpecificEquivalentName(rangeName);

                bool namesExistInAllModels = workbookContainer.ResultWorkbook.NamesManager.NamedRangeExists(equivName)
                    && workbookContainer.OriginalWorkbook.NamesManager.NamedRangeExists(equivName)
                    && workbookContainer.CustomWorkbook.NamesManager.NamedRangeExists(equivName);

                if (namesExistInAllModels) formattedNames.Add(equivName);
            }

            if (formattedNames.Any())
            {
                return GetWorksheetDiffer(sheetName).DiffKnownRows(formattedNames);
            }

            return null;
        }

        private void DiffModelChecksAndTables(CustomWorkbookDetectedChanges customChanges)
        {
            List<string> companyNames = new List<string>();
            Model model = workbookContainer.CustomWorkbook.Model;
            // The rows from the model-checks section start down to the model's expected last row
            // are diffed by name.
            int checksStartingRow = workbookContainer.CustomWorkbook.Workbook.GetRangeByName("MO_Section_ModelChecks").Row;

            foreach (var row in model.GetEntireWorkingRange(false)
                .ChangeRows(checksStartingRow, model.GetExpectedLastRow().Row).EnumerableRows)
            {
                var name = model.WorksheetNamesManager.GetRowNamesByRow(row.Row);
                // Rows without a company-specific name add a null entry. So the list is non-empty
                // whenever the range has at least one row.
                companyNames.Add(name?.CompanySpecific?.Identifier);
            }

            if (companyNames.Any())
            {
                WorksheetDetectedChanges changes = GetWorksheetDiffer(model.Name)
                    .DiffKnownRows(companyNames);
                if (changes != null && changes.ExistingRowMods.Any())
                {
                    foreach (var kvp in changes.ExistingRowMods)
                    {
                        // As with the period-metadata rows, keys already found for "Model" are
                        // kept and only new keys are added.
                        if (!customChanges.WorksheetDetectedChanges["Model"].ExistingRowMods.ContainsKey(kvp.Key))
                        {
                            customChanges.WorksheetDetectedChanges["Model"].ExistingRowMods.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the name to its range in the result workbook and returns the company-specific
        /// identifier of that row. The result is null if the name is missing, the range is null, or
        /// the row has no company-specific name.
        /// </summary>
        private string GetCompanySpecificEquivalentName(string rowName)
        {
            if (workbookContainer.ResultWorkbook.NamesManager.CheckNameExists(rowName))
            {
                IRange range = workbookContainer.ResultWorkbook.Workbook.GetRangeByName(rowName);
                if (range != null)
                {
                    return workbookContainer.ResultWorkbook.GetNamesManager(range)
                        ?.GetRowNamesByRow(range.Row)?.CompanySpecific?.Identifier;
                }
            }

            return null;
        }
    }
}
