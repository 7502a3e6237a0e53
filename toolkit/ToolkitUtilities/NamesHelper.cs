/*
 * Tidies a workbook's defined names. One path removes worksheet-scoped copies of workbook-scoped
 * names whose reference contains a bracketed part. The other path runs when two worksheets'
 * structure names share a value. It then removes the structure-name entries of every worksheet
 * that carries common row names or "z_" names. Both paths gather the names to delete first and
 * pass them to RemoveNames in a single call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ToolkitUtilities.Helpers;
using XlInterface;

namespace ToolkitUtilities
{
    public static class NamesHelper
    {
        /// <summary>
        /// Searches for and deletes worksheet-scoped names that duplicate
        /// a workbook-scoped name in the input workbook.
        /// </summary>
        /// <param name="workbook">Workbook to inspect and modify.</param>
        public static void DeleteDuplicateWorksheetScopedNames(IWorkbook workbook)
        {
            // Find worksheet-scoped names that share an identifier with a workbook-scoped
            // name and whose reference matches the pattern, and delete them. Preserve the
            // workbook-scoped names with the same identifier.
            var names = workbook.GetNames().ToList();

            // An identifier qualifies only if it occurs more than once and at least one occurrence
            // is workbook-scoped; two sheet-scoped copies on their own are left alone.
            var duplicateNames = names.GroupBy(n => n.Identifier)
                                      .Where(g => g.Count() > 1 && names.Any(n => n.Identifier == g.Key && n.IsWorkbookScoped))
                                      .Select(g => g.Key)
                                      .ToList();

            // Matches one or more "[" followed by the shortest run up to "]", so a reference such
            // as "[Book1]Sheet1!$A$1" qualifies while "Sheet1!$A$1" does not.
            string regex = "(\\[+.*?\\])";
            var worksheetScopedNameIdentifiers =
                names.Where(n => duplicateNames.Contains(n.Identifier) &&
                                 !n.IsWorkbookScoped && n.RefersTo != null &&
                                 Regex.Match(n.RefersTo?.ToString(), regex).Success)
                     .Select(n => n.NameIdentifier.ToString())
                     .ToArray();

            workbook.RemoveNames(worksheetScopedNameIdentifiers);
        }

        public static void RemoveDuplicateWsNames(IWorkbook workbook)
        {
            // Deletion here is keyed by FullIdentifier, while DeleteDuplicateWorksheetScopedNames
            // uses the string form of NameIdentifier.
            var worksheetNamesToDelete = GetWorksheetNamesToDelete(workbook).Select(x => x.NameIdentifier.FullIdentifier).ToArray();
            workbook.RemoveNames(worksheetNamesToDelete);
        }

        public static List<IName> GetWorksheetNamesToDelete(IWorkbook workbook)
        {
            // Map each worksheet's name key to the name's refers-to value
            var duplicateNames = GetDuplicateWSNamesToWorksheetRefersToValue(workbook);
            var duplicateWorksheetNames = new HashSet<string>();
            var namesToDelete = new List<IName>();

            // if there are duplicate names
            if (duplicateNames.GroupBy(x => x.Value).Where(x => x.Count() > 1).Count() >= 1)
            {
                // Identify duplicates if nonworkbook scope
                var nonworkbookScopedNames = workbook.GetNames().Where(x => !x.IsWorkbookScoped);
                foreach (var name in nonworkbookScopedNames)
                {
                    // These are substring checks: any sheet-scoped name containing a common
                    // row-name identifier or "z_" marks its whole worksheet.
                    if (CommonRowNames.CommonNames.Any(cn => name.Identifier.Contains(cn)) || name.Identifier.Contains("z_"))
                    {
                        duplicateWorksheetNames.Add(name.NameIdentifier.WorksheetName);
                    }
                }

                foreach (var name in workbook.GetNames())
                {
                    // Names containing either structure identifier are collected from every marked
                    // worksheet, including sheets whose values did not collide.
                    if (name.Identifier.Contains(GardaNia.LanvoraNames.WorksheetStructure.LanvoraName)
                        || name.Identifier.Contains(GardaNia.LanvoraNames.WorksheetStructure.WorksheetType))
                    {
                        if (duplicateWorksheetNames.Contains(name.NameIdentifier.WorksheetName))
                        {
                            namesToDelete.Add(name);
                        }
                    }
                }
            }

            return namesToDelete;
        }

        private static Dictionary<string, string> GetDuplicateWSNamesToWorksheetRefersToValue(IWorkbook workbook)
        {
            var duplicateWSNamesToFormula = new Dictionary<string, string>();
            foreach (var name in workbook.GetNames())
            {
                if (name.Identifier.Contains(GardaNia.LanvoraNames.WorksheetStructure.LanvoraName))
                {
                    // The key is built from the sheet name, quoted if needed, plus a fixed suffix.
                    // Later names from the same sheet therefore overwrite earlier ones through the
                    // indexer instead of throwing.
                    var workbookScopedKeyId = WorksheetNameHelper.WrapInSingleQuotesIfRequired(name.NameIdentifier.WorksheetName) + "!WS.LanvoraName";
                    duplicateWSNamesToFormula[workbookScopedKeyId] = name.RefersToValue.ToString();
                }
            }

            return duplicateWSNamesToFormula;
        }
    }
}
