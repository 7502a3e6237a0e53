using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using QuavaNix.Construct;
using QuavaNix.ExtensionMethods;

using ModelModification.Exceptions;
using ModelModification.ModelDefinitions;
using ModelModification.RowDefinitions;
using ModelModification.Serialization;

using XlInterface;
using XlInterface.Exceptions;

namespace ModelModification.Extraction
{
    public class ModelModificationExtractor
    {
        /// <summary>
        /// Matches whole words that start with "y_" or "z_". It is run over the serialized YAML, so
        /// any text in the YAML that matches counts as a row name.
        /// </summary>
        private Regex rowNameRegex = new Regex(@"\b(y|z)_\w+");

        /// <summary>
        /// Rows whose identifier starts with this prefix are marked temporary by GetIdentifier.
        /// </summary>
        internal const string TempNamePrefix = "temp_";
        public const string ZRowNameInput = "ZRowNameInput";
        public Regex GetRowNameRegEx() { return rowNameRegex; }

        /// <summary>
        /// Extracts a list of <see cref="ModelModificationRow"/> from <see cref="standardWorksheet"/> whose data rows specified by <see cref="rows"/>. Then serialize the list to a YAML string
        /// </summary>
        /// <param name="standardWorksheet">Standard Worksheet in which the data rows should be extracted.</param>
        /// <param name="rows">The data rows (row number as in Excel) to be extracted.</param>
        /// <returns>A YAML string that represents a list of <see cref="ModelModificationRow"/> from <see cref="standardWorksheet"/> whose data rows specified by <see cref="rows"/>.</returns>
        public string ExtractAndSerialize(StandardWorksheet standardWorksheet, List<int> rows)
        {
            // extract the data rows and serialize them into `ModelModificationRow` objects as a list
            var modelModRows = ExtractWithoutSerialize(standardWorksheet, rows);
            // group them by section name and serialize them into YAML
            return GetYamlWithZNameGrouping(standardWorksheet, modelModRows);
        }

        /// <summary>
        /// Extracts a list of <see cref="ModelModificationRow"/> from <see cref="standardWorksheet"/> whose data rows specified by <see cref="rows"/>.
        /// </summary>
        /// <param name="standardWorksheet">Standard Worksheet in which the data rows should be extracted.</param>
        /// <param name="rows">The data rows (row number as in Excel) to be extracted.</param>
        /// <returns>A list of <see cref="ModelModificationRow"/> from <see cref="standardWorksheet"/> whose data rows specified by <see cref="rows"/>.</returns>
        /// <exception cref="Exception">Thrown when a data row in <see cref="standardWorksheet"/> has no name.</exception>
        /// <exception cref="AnchorRowHasNoNameException">Thrown when an anchor row in <see cref="standardWorksheet"/> has no name.</exception>
        public List<ModelModificationRow> ExtractWithoutSerialize(StandardWorksheet standardWorksheet, List<int> rows)
        {
            // Check if all data rows have names
            var dataRowsWithNoName = rows.Where(row => !standardWorksheet.Worksheet.GetCell(row, 1).GetAllRowNames().Any()).ToList();
            // Names are checked first because anchors, identifiers and positions all depend on row
            // names.
            if (dataRowsWithNoName.Any())
            {
                throw new Exception(
                    $"Please make sure all rows have a name. The following rows do not have a name:\n" +
                    $"{String.Join("\n", dataRowsWithNoName.Select(number => $"{standardWorksheet.Worksheet.Name}: {number}"))}");
            }

            // Find anchor row for each data row
            var rowPlacementAnchorMap = rows.ToDictionary(r => r, r => r.GetAnchor(standardWorksheet));

            // If an anchor does not have a name, we cannot reference it.
            if (AnchorRowHasNoName(rowPlacementAnchorMap, out var anchorRowNumbersWithNoNames))
            {
                throw new AnchorRowHasNoNameException(BuildErrorMessage(anchorRowNumbersWithNoNames, standardWorksheet));
            }

            // Group by rows with the same anchor
            var commonAnchorMap = rowPlacementAnchorMap
                .GroupBy(kvp => kvp.Value)
                .Where(grp => grp.Count() > 1)
                .ToDictionary(grp => grp.Key, grp => grp.Select(kvp => kvp.Key).ToList());

            // Return the list of ModelModificationRow
            return rows.Select(row => new ModelModificationRow(
                    identifier: row.GetIdentifier(standardWorksheet),
                    rowExistenceCriteria: null,
                    rowPlacementPosition: row.GetPosition(standardWorksheet, rowPlacementAnchorMap[row], commonAnchorMap),
                    rowPropertiesDefinition: row.GetRowProperties(standardWorksheet)))
                .ToList();
        }

        /// <summary>
        /// Build error message when an row is not given a name.
        /// </summary>
        /// <param name="anchorRowNumbersWithNoNames">row number of anchor row that has no name.</param>
        /// <param name="standardWorksheet">Standard worksheet in which <see cref="anchorRowNumbersWithNoNames"/> is located.</param>
        /// <returns>An error message listing all anchor rows that have no names. Error message also includes what in Col A of that row.</returns>
        private string BuildErrorMessage(List<int> anchorRowNumbersWithNoNames, StandardWorksheet standardWorksheet)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("Anchor rows are required to have a name. However, the following anchor rows do not have a name (row number: Col A description)");
            foreach (var anchorRowNumber in anchorRowNumbersWithNoNames)
            {
                var colADescription = standardWorksheet.Worksheet.GetCell(anchorRowNumber, 1).GetColADescription();
                stringBuilder.AppendLine($"{anchorRowNumber}: {colADescription}");
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Checks if the anchor for a particular row has a name.
        /// </summary>
        /// <param name="rowPlacementAnchorMap">A dictionary that maps a row in Excel to their anchor (<see cref="RowPlacementAnchor"/>).</param>
        /// <param name="anchorRowNumbersWithNoNames">A list of anchor rows (row number in Excel) that have no names.</param>
        /// <returns><see langword="true"/> if at least one anchor has no name; otherwise, <see langword="false"/>.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <see cref="AnchorType"/> is not defined.</exception>
        private bool AnchorRowHasNoName(Dictionary<int, RowPlacementAnchor> rowPlacementAnchorMap,
            out List<int> anchorRowNumbersWithNoNames)
        {
            anchorRowNumbersWithNoNames = new List<int>();

            foreach (var kvp in rowPlacementAnchorMap)
            {
                var row = kvp.Key;
                var anchor = kvp.Value;

                if (anchor.AnchorName == null)
                {
                    // The anchor row number is reported relative to the anchor type: the row below
                    // for Above, the row above for Below.
                    int anchorRowNumber = anchor.AnchorType switch
                    {
                        AnchorType.Above => row + 1,
                        AnchorType.Below => row - 1,
                        _ => throw new ArgumentOutOfRangeException()
                    };
                        
                    anchorRowNumbersWithNoNames.Add(anchorRowNumber);
                }
            }
           
            return anchorRowNumbersWithNoNames.Any();
        }

        /// <summary>
        /// Group rows under the same "Z Section" description.
        /// </summary>
        /// <param name="standardWorksheet">The worksheet in which these rows are located.</param>
        /// <param name="modelModificationRows">The list of <see cref="ModelModificationRow"/>.</param>
        /// <returns>A YAML string that represents a <see cref="ModelModificationWrapper"/>.</returns>
        private string GetYamlWithZNameGrouping(StandardWorksheet standardWorksheet, List<ModelModificationRow> modelModificationRows)
        {
            // Get a list of all Z name and row number for group definitions
            var sectionList = standardWorksheet.WorksheetNamesManager.AllNames
            .Where(pair =>
            {
                if (pair.Value.RefersToRange != null)
                {
                    if (pair.Key.ToString().ToLower().Contains("_section_"))
                    {
                        return !pair.Key.ToString().ToLower().Contains("z_");
                    }
                }
                return false;
            })
            .Select(pair =>
            {
                string zName = pair.Key.ToString();
                string description = pair.Value.RefersToRange.ChangeColumns(1).Value?.ToString();
                return (row: pair.Value.RefersToRange.Row, name: zName, description: description);
            })
            .OrderBy(tuple => tuple.row)
            .Distinct()
            .ToList();

            var rowNames = new HashSet<string>();
            var rowNamePropertiesByRowName = new Dictionary<string, RowNameProperties>();
            // Check for all row names in row definition (all y_row and z_row)
            string ymlSerializedResult = YmlSerializer.SerializeToYaml(modelModificationRows);
            foreach (var match in rowNameRegex.Matches(ymlSerializedResult))
            {
                // Make sure row name is added only one per row even if there are duplicates
                var name = match.ToString();
                if (!rowNames.Contains(name))
                {
                    rowNames.Add(name);
                    // Keys are numbered by first appearance in the YAML, so ZRowNameInput0 is the
                    // first distinct row name found.
                    var inputKey = $"{ZRowNameInput}{rowNamePropertiesByRowName.Count}";
                    // If duplicate is removed, add info to rowNameProperties dictionary
                    var rowNameProperties = GetRowNameProperties(sectionList, standardWorksheet.LanvoraWorkbook.Workbook, name);
                    rowNamePropertiesByRowName.Add(inputKey, rowNameProperties);
                }
            }

            // Replace instances of row names with input variables in Python
            var stringBuilder = new StringBuilder(ymlSerializedResult);
            foreach (var row in rowNamePropertiesByRowName)
            {
                // $(ZRowNameInput0.RowName)
                stringBuilder = new StringBuilder(Regex.Replace(stringBuilder.ToString(), $@"\b{Regex.Escape(row.Value.RowName)}\b", m => $"$({row.Key}.{nameof(row.Value.RowName)})"));
            }
            // Create row name input list with name, description, and text
            return YmlSerializer.SerializeToYaml(
                new ModelModificationWrapper(rowNamePropertiesByRowName, YmlSerializer.DeserializeFromYaml<List<ModelModificationRow>>(stringBuilder.ToString())));
        }

        /// <summary>
        /// Create row name, description, and text for Python input
        /// </summary>
        /// <param name="sectionList">The list of section rows (row number, name, description).</param>
        /// <param name="workbook">The Workbook object representing the current workbook.</param>
        /// <param name="targetRowName">The name of the target row we wish to update.</param>
        /// <returns>A <see cref="RowNameProperties"/> object.</returns>
        private RowNameProperties GetRowNameProperties(List<(int row, string name, string description)> sectionList, IWorkbook workbook, string targetRowName)
        {
            // Find the row the target row name we wish to update is in
            var rowRange = workbook.GetRangeByName(targetRowName);
            var rowDescription = rowRange.ChangeColumns(1).Value?.ToString();
            var sheetName = rowRange.Worksheet.Name;

            // Use the description row that immediately precedes and not below the row containing the target row
            var section = sectionList.LastOrDefault(s => s.row <= rowRange.Row);

            // Get the already obtained "Z Section" row's info since it shouldn't change, or set to empty string
            string section_name = section.name ?? string.Empty;
            string section_text = section.description ?? string.Empty;

            return new RowNameProperties(targetRowName, rowDescription, section_name, section_text, sheetName);
        }
    }
}
