/*
 * Turns selected worksheet rows into model-modification records and serialises them to YAML, with
 * their y_/z_ row names replaced by numbered placeholders. ExtractWithoutSerialize checks that
 * each row, and each anchor a row is placed against, has a name. It then builds one
 * ModelModificationRow per row and passes the shared-anchor groups to the position lookup.
 * GetYamlWithZNameGrouping serialises those rows and gives each distinct name a ZRowNameInputN key
 * holding its description, sheet and enclosing section. It then rewrites the YAML to refer to
 * those keys and wraps rows and keys into one document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using QuavaNix.Construct;
using ResearchUtilities.ModelModifications.Exceptions;
using ResearchUtilities.ModelModifications.RowInsertionAndModification;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using ResearchUtilities.Serialization;
using XlInterface;

namespace ResearchUtilities.ModelModifications.Extraction
{
    public class ModelModificationExtractor
    {
        /// <summary>
        /// Matches names beginning y_ or z_ at a word boundary, case-sensitively; \w+ is greedy, so
        /// y_cost and y_cost2 are separate names.
        /// </summary>
        internal Regex RowNameRegex = new Regex(@"\b(y|z)_\w+");
        internal const string TempNamePrefix = "temp_";
        public const string ZRowNameInput = "ZRowNameInput";

        public string ExtractAndSerialize(StandardWorksheet standardWorksheet, List<int> rows)
        {
            var allRows = ExtractWithoutSerialize(standardWorksheet, rows);

            var zNameGroupingYaml = GetYamlWithZNameGrouping(standardWorksheet, allRows);
            return zNameGroupingYaml;
        }

        public List<ModelModificationRow> ExtractWithoutSerialize(StandardWorksheet standardWorksheet, List<int> rows)
        {
            // Column 1 of each row must carry at least one name. Every failing row is collected
            // first, so one exception lists them all as "sheet: row".
            var invalidRows = rows
                .Where(row => !((LanvoraWorksheet) standardWorksheet).Worksheet.GetCell(row, 1).GetAllRowNames().Any()).ToList();

            if (invalidRows.Any())
            {
                throw new Exception("Please make sure all rows have a name. The following rows do not have a name:\n" + 
                    string.Join("\n", invalidRows.Select(number => $"{((LanvoraWorksheet)standardWorksheet).Worksheet.Name}: {number}")));
            }

            // ToDictionary throws ArgumentException if the same row number is passed twice.
            var rowPlacementAnchorMap = rows.ToDictionary(r => r, r => r.GetAnchor(standardWorksheet));

            List<int> anchorRowNumbersWithNoNames;
            if (AnchorRowHasNoName(rowPlacementAnchorMap, out anchorRowNumbersWithNoNames))
            {
                throw new AnchorRowHasNoNameException(BuildErrorMessage(anchorRowNumbersWithNoNames, standardWorksheet));
            }

            // Anchors shared by two or more selected rows, grouped by the anchor's own equality
            // and mapped to those rows in input order; anchors used by only one row are left out.
            var commonAnchorMap = rowPlacementAnchorMap.GroupBy(kvp => kvp.Value)
                .Where(grp => grp.Count() > 1).ToDictionary(grp => grp.Key ,grp => grp.Select(kvp => kvp.Key).ToList());

            var allRows = rows.Select(
                row => new ModelModificationRow(
                    row.GetIdentifier(standardWorksheet),
                    null,
                    row.GetPosition(standardWorksheet, rowPlacementAnchorMap[row], commonAnchorMap),
                    row.GetRowProperties(standardWorksheet)
                )).ToList();
            return allRows;
        }

        private string BuildErrorMessage(List<int> anchorRowNumbersWithNoNames, StandardWorksheet standardWorksheet)
        {
            var errorMessages = new StringBuilder();
            errorMessages.AppendLine($"Anchor rows are required to have a name. However, the following anchor rows do not have a name (row number: Col A description)");
            foreach (var number in anchorRowNumbersWithNoNames)
            {
                var colA = ((LanvoraWorksheet)standardWorksheet).Worksheet.GetCell(number, 1).GetColADescription();
                errorMessages.AppendLine($"{number}: {colA}");
            }

            return errorMessages.ToString();
        }

        private bool AnchorRowHasNoName(Dictionary<int, RowPlacementAnchor> rowPlacementAnchorMap, out List<int> anchorRowNumbersWithNoNames)
        {
            anchorRowNumbersWithNoNames = new List<int>();
            foreach (var kvp in rowPlacementAnchorMap)
            {
                int rowNumber = kvp.Key;
                RowPlacementAnchor anchor = kvp.Value;
                if (anchor.AnchorName == null)
                {
                    // An unnamed anchor is reported by the row it stands for: the next row for
                    // Above, the previous row for Below. For example, row 10 placed Above an
                    // unnamed anchor reports row 11. Other anchor types throw only when the name
                    // is missing.
                    var anchorRowNumber = anchor.AnchorType switch
                    {
                        AnchorType.Above => rowNumber + 1,
                        AnchorType.Below => rowNumber - 1,
                        _ => throw new ArgumentOutOfRangeException()
                    };
                    
                    anchorRowNumbersWithNoNames.Add(anchorRowNumber);
                }
            }

            return anchorRowNumbersWithNoNames.Any();
        }

        private string GetYamlWithZNameGrouping(StandardWorksheet standardWorksheet, List<ModelModificationRow> modelModificationRows)
        {
            //have to get this from all names, for worksheets like Financial Statements, they have named rows
            //underneath its sections
            List<(int RowNumber, string SectionName, string SectionDescription)> sectionList = ((LanvoraWorksheet)standardWorksheet).
                WorksheetNamesManager.AllNames
                .Where(pair =>
                {
                    if (pair.Value.RefersToRange == null) return false;
                    // Case-insensitive: keeps names containing "_section_" anywhere, and drops any
                    // that also contain "z_" anywhere, so "abz_section_1" is dropped too.
                    if (pair.Key.ToString().ToLower().Contains("_section_"))
                    {
                        if (pair.Key.ToString().ToLower().Contains("z_"))
                        {
                            return false;
                        }
                        return true;
                    }
                    return false;
                })
                .Select(pair =>
                {
                    string sectionName = pair.Key.ToString();
                    string sectionDescription = (pair.Value.RefersToRange.ChangeColumns(1).Value)?.ToString();
                    return (pair.Value.RefersToRange.Row, sectionName, sectionDescription);
                })
                .OrderBy(tuple => tuple.Row).Distinct().ToList();

            var namesHashSet = new HashSet<string>();
            var rowNamePropertiesMap = new Dictionary<string, RowNameProperties>();
            // Names are found in the serialised text rather than in the row objects, so any y_/z_
            // token anywhere in the YAML counts.
            string beforeGrouping = YmlSerializer.SerializeToYaml(modelModificationRows);
            foreach (var name in RowNameRegex.Matches(beforeGrouping))
            {
                var rowName = name.ToString();
                if (namesHashSet.Contains(rowName))
                {
                    continue;
                }
                namesHashSet.Add(rowName);
                // Numbering follows first appearance and starts at 0, because Count is read before
                // Add: the first name gets ZRowNameInput0.
                var zRowName = $"{ZRowNameInput}{rowNamePropertiesMap.Count}";
                var rowNameProperties = GetRowNameProperties(sectionList, ((LanvoraWorksheet)standardWorksheet).LanvoraWorkbook.Workbook, rowName, ((LanvoraWorksheet)standardWorksheet).Worksheet.Name);
                rowNamePropertiesMap.Add(zRowName, rowNameProperties);
            }

            var afterGrouping = new StringBuilder(beforeGrouping);
            foreach (var kvp in rowNamePropertiesMap)
            {
                // \b stops y_a from rewriting part of y_ab; the MatchEvaluator returns its text
                // verbatim, so no $ substitution rules apply to it.
                afterGrouping = new StringBuilder(Regex.Replace(afterGrouping.ToString(),
                    @"\b" + Regex.Escape(kvp.Value.RowName) + @"\b", m => "$(" + kvp.Key + ".RowName)"));
            }

            // The rewritten YAML is read back into rows, so the placeholders end up in the rows'
            // fields before the whole wrapper is serialised again.
            var wrapper = new ModelModificationWrapper(rowNamePropertiesMap,
                YmlSerializer.DeserializeFromYaml<List<ModelModificationRow>>(afterGrouping.ToString()));

            return YmlSerializer.SerializeToYaml(wrapper);
        }

        private RowNameProperties GetRowNameProperties(List<(int RowNumber, string SectionName, string SectionDescription)> sectionList, IWorkbook workbook, string targetRowName, string sectionsWorksheetName)
        {
            var rowRange = workbook.GetRangeByName(targetRowName);
            var rowDescription = (rowRange.ChangeColumns(1).Value)?.ToString();
            string sheetName = rowRange.Worksheet.Name;
            // Sections are only looked up on the worksheet being extracted; with sections at rows
            // 5 and 20, a name at row 12 gets the row-5 section. On another sheet, or with no
            // section at or above the row, default leaves both parts null, and they become empty
            // strings below.
            var section = sheetName == sectionsWorksheetName ? sectionList.LastOrDefault(s => s.RowNumber <= rowRange.Row) : default;
            string sectionName = section.SectionName ?? string.Empty;
            string sectionDescription = section.SectionDescription ?? string.Empty;
            return new RowNameProperties(targetRowName, rowDescription, sectionName, sectionDescription, sheetName);
        }
    }
}
