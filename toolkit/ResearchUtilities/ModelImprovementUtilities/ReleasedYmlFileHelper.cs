using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.Construct;
using ResearchUtilities.ModelModifications.RowInsertionAndModification;
using ModelModification.ModelDefinitions;
using ResearchUtilities.ModelModifications.Serialization;
using ModelModification.Serialization;
using ResearchUtilities.Operations.Constructs;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using QuavaNix.ColumnManagement.Constants;
using Castle.Core.Internal;
using ModelModification.RowDefinitions;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using XlInterface;

namespace ResearchUtilities.ModelImprovementUtilities;

/// <summary>
/// This class generates all row modifications from the Released yml files and add it to the sheet
/// </summary>
public static class ReleasedYmlFileHelper
{
    private static List<string> GetYmlFiles(string resourceName, Assembly assembly)
    {
        var ymlFiles = new List<string>();
        if (resourceName.EndsWith("yml"))
        {
            var words = resourceName.Split('.');
            var second_last = words[words.Length - 2];
            var last = words[words.Length - 1];

            var s = second_last + '.' + last;
            ymlFiles.Add(Path.GetFileName(s));
            return ymlFiles;
        }

        if (resourceName.EndsWith("json"))
        {
            using var stream = assembly.GetManifestResourceStream(resourceName) ??
                               throw new System.NullReferenceException(
                                   "The referenced resource doesn't exist in the assembly");
            using var reader = new StreamReader(stream);
            var result = reader.ReadToEnd();
            var output = JsonSerializer.Deserialize<YmlFilesOrder>(result);
            ymlFiles = output.Order.ToList();
            return ymlFiles;
        }

        throw new System.NotSupportedException("We only accept resources of .json and .yml format");
    }

    /// <summary>
    /// Applying the yml modification from a json that define the order of files to process or a single yml file
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="nameSpace"></param>
    /// <param name="assembly"></param>
    /// <param name="standardWorksheet"></param>
    /// <returns></returns>
    /// <exception cref="NullReferenceException"></exception>
    public static OpResult Apply(string fileName, string nameSpace, Assembly assembly,StandardWorksheet standardWorksheet)
    {
        var res = new OpResult();

        var ymlFiles = GetYmlFiles(nameSpace + '.' + fileName, assembly);
        
        foreach (var file in ymlFiles)
        {
           
            var modWrapper =
                ModelModificationSerializer.DeserializeModelModsFromEmbeddedYaml(nameSpace + '.' + file, assembly,
                    standardWorksheet.LanvoraWorkbook);

            var blocksOfRowAdder = new BlockOfRowsAdder(standardWorksheet, modWrapper.RowModifications, null);
            res.AddOpResult(blocksOfRowAdder.Apply(false, false));
        }

        res.SetOperationComplete();

        return res;
    }
    
    
    /// <summary>
    /// Applying the yml modification from a json that define the order of files to process or a single yml file with specific replacements.
    /// Replacement is defined by using the Tuple where the first item of the tuple is the original words of the yml file and the second item of the tuple is the replacement words
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="nameSpace"></param>
    /// <param name="assembly"></param>
    /// <param name="standardWorksheet"></param>
    /// <param name="variableAndReplacement"> Tuple where the first item of the tuple is the original words of the yml file and the second item of the tuple is the replacement words</param>
    /// <returns></returns>
    /// <exception cref="NullReferenceException"></exception>
    public static OpResult Apply(string fileName, string nameSpace, Assembly assembly,
        StandardWorksheet standardWorksheet,
        List<(string originalText, string replacementText)> variableAndReplacement)
    {
        var res = new OpResult();

        var ymlFiles = GetYmlFiles(nameSpace + '.' + fileName, assembly);
        
        foreach (var file in ymlFiles)
        {
            using var stream = assembly.GetManifestResourceStream(nameSpace + '.' + file) ??
                         throw new System.IO.FileNotFoundException($"Resource: {nameSpace + '.' + file} is not found in Assembly (${assembly.ManifestModule.Name})");

            using var reader = new StreamReader(stream);
            var result = reader.ReadToEnd();

            foreach (var (originalText, replacementText) in variableAndReplacement)
            {
                // foreach variable in file is replaced with given text
                result = result.Replace(originalText, replacementText);
            }

            var modWrapper =
                ModelModificationSerializer.DeserializeModelModsFromYmlContent(result,
                    standardWorksheet.LanvoraWorkbook);

            var blocksOfRowAdder = new BlockOfRowsAdder(standardWorksheet, modWrapper.RowModifications, null);
            res.AddOpResult(blocksOfRowAdder.Apply(false, false));
        }

        res.SetOperationComplete();

        return res;
    }

    /// <summary>
    /// Get a list of ModificationRows from all yml file defined in the json order file.
    /// The yml file assembly are included as tuple list as first item and the namespace of the assembly is included as the second item.
    ///
    /// Second input is a list of variable to replace in the yml file as tuple of string, where the first item is the original text and the second item is the replacement text
    ///
    /// </summary>
    /// <param name="ymlFiles"></param>
    /// <param name="replacements"></param>
    /// <param name="assembly"></param>
    /// <param name="filterBasedOnApplicablePeriodLayout"> Set to true to exclude rows that are not applicable for current period layout</param>
    /// <returns></returns>
    public static List<ModelModificationRow> GetModelModificationRows(LanvoraWorkbook lanvoraWorkbook,
        List<(string fileName, string nameSpace)> ymlFiles,
        List<(string originalText, string replacementText)>? replacements,
        Assembly assembly, bool filterBasedOnApplicablePeriodLayout = true)
    {
        var rowMods = new List<ModelModificationRow>();
        foreach (var ymlFile in ymlFiles)
        {
            rowMods.AddRange(GetModelModificationRows(lanvoraWorkbook, ymlFile, replacements, assembly,
                filterBasedOnApplicablePeriodLayout));
        }

        return rowMods;
    }

    /// <summary>
    /// Get a list of ModificationRows from a single yml file defined in the tuple and the second item of the tuple is the namespace of the file.
    ///
    /// Second input is a list of variable to replace in the yml file as tuple of string, where the first item is the original text and the second item is the replacement text
    /// </summary>
    /// <param name="lanvoraWorkbook"></param>
    /// <param name="ymlFile"></param>
    /// <param name="replacements"></param>
    /// <param name="assembly"></param>
    /// <param name="filterBasedOnApplicablePeriodLayout"> Set to true to exclude rows that are not applicable for current period layout</param>
    /// <returns></returns>
    private static List<ModelModificationRow> GetModelModificationRows(LanvoraWorkbook lanvoraWorkbook,
        (string fileName, string nameSpace) ymlFile, List<(string originalText, string replacementText)>? replacements,
        Assembly assembly, bool filterBasedOnApplicablePeriodLayout = true)
    {
        var rowMods = new List<ModelModificationRow>();
        try
        {
            rowMods = GetModelModificationWrapper(lanvoraWorkbook, ymlFile.fileName, ymlFile.nameSpace,
                    replacements, assembly)
                .RowModifications;

            if (filterBasedOnApplicablePeriodLayout)
            {
                var lanvoraWs = lanvoraWorkbook.Model;
                var periodLayout = lanvoraWs!.ColumnManager.PeriodLayout;

                rowMods = FilterRowModsBasedOnPeriodLayout(rowMods, periodLayout).ToList();
            }
        }
        catch (Exception e)
        {
            throw new InvalidDataException($"The row modifications of {ymlFile.nameSpace}.{ymlFile.fileName} could not be loaded: {e.Message}", e);
        }

        return rowMods;
    }

    private static IEnumerable<ModelModificationRow> FilterRowModsBasedOnPeriodLayout(
        List<ModelModificationRow> rowMods, PeriodLayout periodLayout)
    {
        return rowMods.Where(r =>
                r.RowExistenceCriteria is null || r.RowExistenceCriteria.ApplicablePeriodLayout.IsNullOrEmpty()
                || (r.RowExistenceCriteria.ApplicablePeriodLayout!.Contains(periodLayout)));
    }

    private static ModelModificationWrapper GetModelModificationWrapper(LanvoraWorkbook lanvoraWorkbook,
        string fileName, string nameSpace, List<(string originalText, string replacementText)>? replacements,
        Assembly assembly)
    {
        var filePath = nameSpace + '.' + fileName;

        using var stream = assembly.GetManifestResourceStream(filePath) ?? throw new System.IO.FileNotFoundException($"Resource: {filePath} is not found in Assembly ({assembly.ManifestModule.Name})");
        using var reader = new StreamReader(stream);
        var result = new StringBuilder(reader.ReadToEndAsync().GetAwaiter().GetResult());
        
        
        foreach (var (originalText, replacementText) in replacements ?? new List<(string originalText, string replacementText)>())
        {
            // foreach variable in file is replaced with given text
            result.Replace(originalText, replacementText);
        }
        return ModelModificationSerializer.DeserializeModelModsFromYmlContent(result.ToString(), lanvoraWorkbook);
    }

    /// <summary>
    /// Apply topLogic to get sorted row mods that can be then apply to model
    /// </summary>
    /// <param name="lanvoraWorkbook"></param>
    /// <param name="ymlFiles"></param>
    /// <param name="replacements"></param>
    /// <param name="assembly"></param>
    /// <returns></returns>
    public static List<ModelModificationRow> GetSortedRowMods(LanvoraWorkbook lanvoraWorkbook,
        List<(string fileName, string nameSpace)> ymlFiles,
        List<(string originalText, string replacementText)>? replacements, Assembly assembly)
    {
        var sortedRowMods = new List<ModelModificationRow>();

        foreach (var ymlFile in ymlFiles)
        {
            var unSortedMod = GetModelModificationRows(lanvoraWorkbook, ymlFile, replacements, assembly);
            Sort(unSortedMod, sortedRowMods);
        }

        return sortedRowMods;
    }

    internal static void Sort(List<ModelModificationRow> unsortedRowMods,
        List<ModelModificationRow> sortedRowMods)
    {
        var identifiers = unsortedRowMods.Select(r => r.Identifier.RowName).ToList();
        identifiers.AddRange(sortedRowMods.Select(r => r.Identifier.RowName));


        while (unsortedRowMods.Count > 0)
        {
            // Add any row/block that has existing anchor, and order 
            var existingItems = unsortedRowMods
                .Where(rm => !identifiers.Contains(rm.RowPlacementPosition.AnchorRowName))
                .GroupBy(rm => rm.RowPlacementPosition.AnchorRowName).ToList();

            if (existingItems.Count > 1)
            {
                // we will run into issue when there are multiple anchor name are needed
                throw new NotImplementedException(
                    "There are more than 1 anchor row that needs to exist before yml file is applied. Please handle the logic of which one is added first.");
            }

            foreach (var ex in existingItems)
            {
                var orderedItems = ex.OrderBy(rm => rm.RowPlacementPosition.InsertionOrder);
                sortedRowMods.AddRange(orderedItems);
            }

            RemoveOrderedItemsFromRowMods(unsortedRowMods, sortedRowMods);

            var anchorGroupedReferencedItems = unsortedRowMods.GroupBy(rm => rm.RowPlacementPosition.AnchorRowName)
                .ToList();

            foreach (var mods in anchorGroupedReferencedItems)
            {
                var orderedItems = mods.OrderBy(rm => rm.RowPlacementPosition.InsertionOrder);
                foreach (var row in orderedItems)
                {
                    var anchorRowName = row.RowPlacementPosition.AnchorRowName;
                    var anchorRowIndex = sortedRowMods.FindIndex(x => x.Identifier.RowName == anchorRowName);
                    if (anchorRowIndex == -1) continue;

                    switch (row.RowPlacementPosition.AnchorLocation)
                    {
                        case AnchorType.Above:
                            {
                                sortedRowMods.Insert(anchorRowIndex, row);
                                break;
                            }
                        case AnchorType.Below:
                            {
                                sortedRowMods.Insert(anchorRowIndex + 1, row);
                                break;
                            }
                        default:
                            throw new System.NotSupportedException();
                    }
                }
            }

            RemoveOrderedItemsFromRowMods(unsortedRowMods, sortedRowMods);
        }
    }

    private static void RemoveOrderedItemsFromRowMods(List<ModelModificationRow> unsortedRowMods, List<ModelModificationRow> sortedRowMods)
    {
        foreach (var tempName in sortedRowMods.Select(x => x.Identifier.RowName))
        {
            unsortedRowMods.RemoveAll(x => x.Identifier.RowName == tempName);
        }
    }

    /// <summary>
    /// Applying temp name when adding row from yml file. Assuming sort already happened on the yml file. Some logic to prevent refs error
    /// </summary>
    public static void AddBackTempNames(List<IRange> rowsInModel, List<ModelModificationRow> sortedRowMods)
    {
        // it's a new sheet
        if (rowsInModel.IsNullOrEmpty() || sortedRowMods.IsNullOrEmpty()) return;

        AddTempNamesToNonBlankRows(rowsInModel, sortedRowMods);

        AddTempNamesToBlankRows(rowsInModel, sortedRowMods);
    }

    //  add back the temp name when the one of the duplicate row is visable. This method does not work for blank rows.
    private static void AddTempNamesToNonBlankRows(List<IRange> rowsInModel, List<ModelModificationRow> sortedRowMods)
    {
        var nonblankRows = rowsInModel.Where(r => r.GetColADescription() != null)
            .GroupBy(r => r.GetColADescription())
            .Where(g => g.Count() == 1)
            .Select(g => g.Single()).OrderBy(g => g.Row);

        foreach (var r in nonblankRows)
        {
            var colAText = r.GetColADescription();
            var existingMod = sortedRowMods.SingleOrDefault(rm => rm.RowPropertiesDefinition?.RowFormatDefinition?
                .PreWorkingRangeColumnToText?.GetValueOrDefault(1) == colAText);

            if (existingMod != null)
            {
                r.EntireRow.AddNameToWorkbookScope(existingMod.Identifier.RowName, true);
            }
        }
        
    }

    private static void AddTempNamesToBlankRows(List<IRange> rowsInModel, List<ModelModificationRow> sortedRowMods)
    {
        var blankModMods = sortedRowMods.Where(rm =>
            rm.RowPropertiesDefinition?.RowFormatDefinition?.PreWorkingRangeColumnToText?.TryGetValue(1, out _) ==
            false).ToList();
        foreach (var r in rowsInModel)
        {
            if (r.GetColADescription() != null)
            {
                continue;
            }

            var rowOutlineLevel = r.ChangeColumns(1).RowOutlineLevel;

            var rowMods = blankModMods.Where(rm =>
                rm.RowPropertiesDefinition?.RowFormatDefinition?.RowOutlineLevel == rowOutlineLevel);
            var existingRowName = r.GetRowAbove(1).GetTempRowNames().SingleOrDefault();
            var existingRowBelowName = r.GetRowBelow(1).GetTempRowNames().SingleOrDefault();

            ModelModificationRow? tempMod = null;
            foreach (var rm in rowMods)
            {
                var rowAbove = false;
                var rowBelow = false;
                var i = sortedRowMods.IndexOf(rm);

                switch (rm.RowPlacementPosition?.AnchorLocation)
                {
                    case AnchorType.Above:
                        rowAbove = rm.RowPlacementPosition.AnchorRowName == existingRowBelowName;
                        rowBelow = i > 0 && sortedRowMods[i - 1].Identifier.RowName == existingRowName;
                        break;
                    case AnchorType.Below:
                        rowAbove = rm.RowPlacementPosition.AnchorRowName == existingRowName;
                        rowBelow = i + 1 < sortedRowMods.Count && sortedRowMods[i + 1].Identifier.RowName == existingRowBelowName;
                        break;
                    default:
                        break;
                }

                if (rowAbove || rowBelow)
                {
                    tempMod = rm;
                }
            }

            if (tempMod != null)
            {
                r.EntireRow.AddNameToWorkbookScope(tempMod.Identifier.RowName, true);
                blankModMods.Remove(tempMod);
            }
        }
    }
}
