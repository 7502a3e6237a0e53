/*
 * Shared helpers for matching source-file values against workbook cells across periods. Some
 * helpers locate the relative or previous period cell for a worksheet cell. Others check that
 * cells hold numbers and detect likely scale changes between values or tables, either from
 * declared table scales or from upper-quartile magnitudes. Still others pick the rows of a
 * current-period table that match a prior-period row by description and then by subheader. The
 * results feed the construction of potential generated values, each carrying a scale factor and a
 * sign flip.
 */
using GardaNia;
using static GardaNia.LanvoraNames;
using QuavaNix.ColumnManagement.Constants;
using FunctionsMapperCore.DebuggingTools;
using FunctionsMapperCore.Enums;
using MathNet.Numerics.Statistics;
using SourceFileManagement.Helpers;
using SourceFileManagement.ModelContextConstructs;
using SourceFileManagement.SourceFiles;
using SourceFileManagement.TableGenerator.Constructs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using XlInterface;

namespace FunctionsMapperCore.CheckingFilters
{
  public class Utilities
  {
    /// <summary>
    /// Used to strip every digit from subheader text before it is compared.
    /// </summary>
    private static Regex DigitRegex = new Regex(@"\d", RegexOptions.Compiled);
    /// <summary>
    /// Sections in this list take their relative period one fiscal year back instead of using the
    /// current relative period.
    /// </summary>
    public static readonly List<SectionHeader> DefaultSectionsWithPastAnnualRelativePeriods = new List<SectionHeader>()
    {
      SectionHeaders.BalanceSheet
    };
    /// <summary>
    /// Zip stops at the shorter vector, but each magnitude is taken over the whole of its own list.
    /// If either vector is all zeros, the denominator is zero.
    /// </summary>
    public static double CalculateCosineSimilarity(List<double> vectorA, List<double> vectorB)
    {
      var dotProduct = vectorA.Zip(vectorB, (a, b) => a * b).Sum();
      var magnitudeA = Math.Sqrt(vectorA.Sum(a => a * a));
      var magnitudeB = Math.Sqrt(vectorB.Sum(b => b * b));
      return dotProduct / (magnitudeA * magnitudeB);
    }
    /// <summary>
    /// Counts the pairs of list1 items that keep their order in list2 and the pairs that do not,
    /// then maps the tau-like score from -1..1 onto 0..1. Items missing from list2 get IndexOf -1
    /// and so sort first.
    /// </summary>
    public static double CalculateOrderSimilarity(List<string> list1, List<string> list2)
    {
      int concordant = 0;
      int discordant = 0;
      for (int i = 0; i < list1.Count; i++)
      {
        for (int j = i + 1; j < list1.Count; j++)
        {
          int index1 = list2.IndexOf(list1[i]);
          int index2 = list2.IndexOf(list1[j]);
          // Inside the loop j is always greater than i, so a pair counts as concordant exactly
          // when list2 places list1[i] before list1[j].
          if ((i < j && index1 < index2) || (i > j && index1 > index2))
          {
            concordant++;
          }
          else
          {
            discordant++;
          }
        }
      }
      int n = list1.Count;
      // Example: list1 [A,B,C] against list2 [A,C,B] gives 2 concordant and 1 discordant pair, so
      // ((2-1)/3+1)/2 ≈ 0.667. With fewer than two items the denominator is zero.
      return ((concordant - discordant) / (0.5 * n * (n - 1)) + 1) / 2;
    }
    /// <summary>
    /// Returns null when the cell's worksheet or its column period cannot be resolved.
    /// </summary>
    public static QuavaNix.ColumnManagement.Construct.Period GetSameLineInFilingRelativePeriod(IModelContext modelContext, IRange cell)
    {
      // assuming that the currentcells are in the latest period of already present column
      var standardWorksheet = modelContext.LanvoraWorkbook.GetStandardWorksheetByRange(cell);
      var period = standardWorksheet?.ColumnManager.GetPeriodByColumnNumber(cell.Column);
      if(standardWorksheet is null || period is null) return null;

      // Lines in sections with past annual relative periods (e.g. BalanceSheet) use the period one fiscal year before
      // All other lines use the current relative period
      if (DefaultSectionsWithPastAnnualRelativePeriods.Contains(modelContext.GetSectionHeader(cell.Worksheet.Name, cell.Row)))
      {
        // A balance-sheet line compares with the same period one fiscal year earlier.
        return standardWorksheet.ColumnManager.GetRelativePeriod(period, -1, QuavaNix.ColumnManagement.Construct.PeriodTypeRelations.FiscalYear.PeriodTypeString);
      }

      return standardWorksheet.ColumnManager.GetRelativePeriod(PeriodRelation.Current, period);
    }
    /// <summary>
    /// Resolves the relative period and then takes that period's cell on the same row; the result
    /// is null if no period was found.
    /// </summary>
    public static IRange GetSameLineInFilingRelativePeriodCell(IModelContext modelContext, IRange cell)
    {
      return GetSameLineInFilingRelativePeriod(modelContext, cell)?.GetRowCell(cell.Row);
    }
    public static IRange GetPreviousPeriodCell(IModelContext modelContext, IRange cell)
    {
      // assuming that the currentcells are in the latest period of already present column
      var standardWorksheet = modelContext.LanvoraWorkbook.GetStandardWorksheetByRange(cell);
      var period = standardWorksheet?.ColumnManager.GetPeriodByColumnNumber(cell.Column);
      // Steps back one period at the period's own nesting level; any null along the chain yields
      // null.
      var previousPeriod = period?.GetPreviousPeriod(period.NestedLevel);
      return previousPeriod?.GetRowCell(cell.Row);
    }
    /// <summary>
    /// Returns the line values equal to any scaled form of the given cells' numbers. Null cells are
    /// dropped and duplicate cells are counted once. The match uses exact equality.
    /// </summary>
    public static List<SourceFileTableValue> GetValuesInLineThatMatchValuesInPeriod(SourceFileLine sourceFileLine, params IRange[] periodCell)
    {
      var scaledValues = periodCell
        .Where(c => c is not null)
        .Distinct()
        .SelectMany(c => new Constant(c).GetScaledNumbers().Values);
      return sourceFileLine
        .Values
        .Where(v => scaledValues.Any(relativePeriodValue => v.Value == relativePeriodValue))
        .ToList();
    }
    /// <summary>
    /// Checks run in order: missing cell, empty value, unparseable text, then zero. The first
    /// failure's message, with the cell type named, is returned, and success carries a null reason.
    /// </summary>
    public static (bool success, string failReason) ValidateCellValueIsNonZeroNumeric(
      IRange cell,
      string cellType)
    {
      if(cell is null)
      {
        return (false, $"The {cellType} does not exist.");
      }
      if(cell.Value is null)
      {
        return (false, $"The {cellType} did not contain any value.");
      }
      if(!double.TryParse(cell.Value.ToString(), out var result))
      {
        return (false, $"The {cellType}'s value {cell.Value?.ToString()} was non-numeric.");
      }
      if(result == 0)
      {
        return (false, $"The {cellType}'s value is 0.");
      }
      return (true, null);
    }
    /// <summary>
    /// Same checks as the non-zero validator, but a value of 0 passes.
    /// </summary>
    public static (bool success, string failReason) ValidateCellValueIsNumeric(
      IRange cell,
      string cellType)
    {
      if(cell is null)
      {
        return (false, $"The {cellType} does not exist.");
      }
      if(cell.Value is null)
      {
        return (false, $"The {cellType} did not contain any value.");
      }
      if(!double.TryParse(cell.Value.ToString(), out _))
      {
        return (false, $"The {cellType}'s value {cell.Value?.ToString()} was non-numeric.");
      }
      return (true, null);
    }
    /// <summary>
    /// The threshold is used in both directions. With 30, a ratio first/second of 40 or of 0.02
    /// (below 1/30 ≈ 0.033) counts as a likely scale change, while 2 does not.
    /// </summary>
    public static bool ScalesHaveLikelyChanged(SourceFileTableValue first, SourceFileTableValue second, double magnitudeChangeThreshold)
    {
      // Thresholds need to be less and greater than just 1000x magnitude because this will also be impacted by precision values.
      var upperThreshold = magnitudeChangeThreshold;
      var lowerThreshold = 1 / magnitudeChangeThreshold;
      double min, max, ratio = first.Value / second.Value;
      (min, max) = (upperThreshold, lowerThreshold);
      // min holds the upper threshold and max holds the lower one, so this is true outside the
      // band (1/threshold, threshold).
      return ratio >= min || ratio <= max;
    }
    /// <summary>
    /// Returns the factor between two tables' scales: 1 for no change, null when it cannot be
    /// judged.
    /// </summary>
    public static double? CompareScalesAndProvideScaleChange(TableShape first, TableShape second)
    {
      if (first.TableScales.Any())
      {
        // Equal declared scale sets end the check here, with no need to inspect values.
        if (first.TableScales.SetEquals(second.TableScales))
        {
          // Check the period scales of the tables
          // If they are the same, exit the function because no need to consider scale changes
          return 1;
        }
        // Example: scales {1000} and {1} give 1/1000 = 0.001.
        if (first.TableScales.Count == 1 && second.TableScales.Count == 1)
        {
          // If both include a single scale and they differ, use the scale change between them
          return second.TableScales.Single() / (double)first.TableScales.Single();
        }
      }
      // Falls back to comparing the upper quartile of absolute first-mapped values, taken from
      // columns after index 1 that have a mapped value.
      double _firstMedianMostRecentPeriodAbsoluteValue = Statistics.UpperQuartile(first.TableBlock.CellBlocks
        .Where(c => c.ColumnIndex > 1 && c.MappedSourceFileValues.Any()) // skip row descriptions
        .Select(c => Math.Abs(c.MappedSourceFileValues.First().Value)));
      double _secondMedianMostRecentPeriodAbsoluteValue = Statistics.UpperQuartile(second.TableBlock.CellBlocks
        .Where(c => c.ColumnIndex > 1 && c.MappedSourceFileValues.Any()) // skip row descriptions
        .Select(c => Math.Abs(c.MappedSourceFileValues.First().Value)));
      // A zero quartile for the second table would make the ratio undefined, so null is returned.
      if (_secondMedianMostRecentPeriodAbsoluteValue == 0) return null; // No need to look for value when the output will be impacted.
      double mag_Check = _firstMedianMostRecentPeriodAbsoluteValue / _secondMedianMostRecentPeriodAbsoluteValue;
      // Ratios within 0.05..500 count as the same scale. Ratios in (500, 10000) or (0.0001, 0.05)
      // map to 1000 or 0.001; for example, 2,000,000 against 2,000 gives 1000. Anything further
      // out is null.
      if (mag_Check <= 500 && mag_Check >= 0.05) return 1;
      if (mag_Check > 500 && mag_Check < 10000) return 1000;
      if (mag_Check < 0.05 && mag_Check > 0.0001) return 0.001;
      return null;
    }
    /// <summary>
    /// Narrows the current table's rows in three steps: fuzzy-match the description, then, if
    /// several remain, fuzzy-match the subheaders. If no subheader matches, it falls back to every
    /// description match.
    /// </summary>
    public static List<int> TryGetRowWithSameDescriptionAndSubheaders(IModelContext modelContext, TableBlock currentPeriodFileTable, CellBlock priorPeriodValueCell, string priorPeriodValueDescription)
    {
      var examplePeriodTableRowIndices = currentPeriodFileTable.GetTableShape().CleanRowDescriptions
        .Where(kvp => FuzzyMatchingHelper.ArePreviousRowAndCurrentRowSimilar(kvp.Value, priorPeriodValueDescription))
        .Select(kvp => kvp.Key).ToList();
      // An empty result is also recorded as a table comparison of the NoMatchingRowDescriptions
      // kind before returning.
      if (!examplePeriodTableRowIndices.Any())
      {
        // There was likely a tag change for the table and we need to show what yielded no row matches for the review or potentially add them to a rules refinement.
        HtmlTableComparisonStore.AddComparison(
          new HtmlTableComparison(
            priorTable: priorPeriodValueCell.ParentTable,
            currentTable: currentPeriodFileTable,
            priorPeriodValueDescription: priorPeriodValueDescription,
            priorPeriodCellRowIndex: priorPeriodValueCell.RowIndex,
            rowDescriptionRows: examplePeriodTableRowIndices,
            modelName: modelContext?.LanvoraWorkbook.Meta.CompanyName ?? "Unavailable",
            tableComparisonScenario: TableComparisonScenario.NoMatchingRowDescriptions));
        return new List<int>();
      }
      if (examplePeriodTableRowIndices.Count == 1)
      {
        return examplePeriodTableRowIndices;
      }
      // Without prior-period subheader text there is nothing to narrow by, so all description
      // matches are kept.
      var priorPeriodSubHeaderText = GetCleanSubHeaderText(priorPeriodValueCell.ParentTable, priorPeriodValueCell.RowIndex);
      if (string.IsNullOrEmpty(priorPeriodSubHeaderText))
      {
        return examplePeriodTableRowIndices;
      }
      var rowIndicesWithMatchingSubHeadersSimalirToPriorPeriodValue = new List<int>();
      foreach (var exampleRowIndex in examplePeriodTableRowIndices)
      {
        var currentSubHeaderText = GetCleanSubHeaderText(currentPeriodFileTable, exampleRowIndex);
        // A candidate row without subheader text cannot match and is skipped.
        if (string.IsNullOrEmpty(currentSubHeaderText))
        {
          continue;
        }
        if (FuzzyMatchingHelper.ArePreviousRowAndCurrentRowSimilar(priorPeriodSubHeaderText, currentSubHeaderText))
        {
          rowIndicesWithMatchingSubHeadersSimalirToPriorPeriodValue.Add(exampleRowIndex);
        }
      } 
      if (rowIndicesWithMatchingSubHeadersSimalirToPriorPeriodValue.Any())
      {
        return rowIndicesWithMatchingSubHeadersSimalirToPriorPeriodValue;
      }
      // No subheader matched, so the broader description matches are returned instead of an empty
      // list.
      return examplePeriodTableRowIndices;
    }
    /// <summary>
    /// Returns null when the row has no nearest adjacent subheaders.
    /// </summary>
    private static string GetCleanSubHeaderText(TableBlock tableBlock, int rowIndex)
    {
      var examplePriorPeriodValueSubHeaderRowIndices = tableBlock.GetNearestAdjacentSubHeaderRowsAssociatedWithRow(rowIndex);
      if (!examplePriorPeriodValueSubHeaderRowIndices.Any())
      {
        return null;
      }
      // Account for subheaders that may have numbers that are removed in the upfront data prep, like region sizes (0.033km, etc.)
      var combinedDescriptions = string.Join("::", examplePriorPeriodValueSubHeaderRowIndices.Select(r => tableBlock.GetTableShape().CleanRowDescriptions[r]));
      // Example: "Region 12::North 3" becomes "Region ::North ".
      return DigitRegex.Replace(combinedDescriptions, string.Empty);
    }
    /// <summary>
    /// Builds one potential value per source-file value, each with a scaling factor and a sign
    /// flip. When autoHardcoding is off, the table scale factor is fixed at 1, so no value is
    /// skipped and each scalar is 1.
    /// </summary>
    public static List<PotentialGeneratedValue> GetPotentialValuesFromSourceFileValues(
      List<SourceFileTableValue> sourceFileValues,
      TableShape priorPeriodTableShape,
      TableShape currentPeriodTableShape,
      SourceFileTableValue priorPeriodValue,
      Dictionary<ScaleTransformationFactorsEnum, double> priorPeriodScaledValues,
      bool referencePeriodValueIsNegative,
      bool autoHardcoding,
      string generatedDetail,
      IValuesGenerator generator)
    {
      var potentialValues = new List<PotentialGeneratedValue>();
      // Check to see if there could be a scale change - the below Rules model scale changes are limited to 1000x for a row
      var scalesHaveChanged = autoHardcoding ? CompareScalesAndProvideScaleChange(priorPeriodTableShape, currentPeriodTableShape) : 1;
      foreach (var example in sourceFileValues)
      {
        // An undeterminable table scale change rejects every candidate under autoHardcoding.
        if(autoHardcoding && !scalesHaveChanged.HasValue)
        {
          continue;
        }
        // When the tables agree on scale, a candidate more than 30x away from the prior value
        // either way is rejected.
        if(autoHardcoding && scalesHaveChanged == 1 && ScalesHaveLikelyChanged(priorPeriodValue, example, 30))
        {
          continue;
        }
        // The table's scale factor is applied only when this pair of values also differs by more
        // than 10x either way; otherwise the scalar stays 1.
        var possiblePastPeriodValueScalar =  scalesHaveChanged != 1 && ScalesHaveLikelyChanged(priorPeriodValue, example, 10) ? scalesHaveChanged.Value : 1;
        // The scale key is the first entry whose value equals the prior-period value, and First
        // throws if there is none. The negation flag is true when the reference sign and the
        // parsed sign disagree.
        potentialValues.Add(new PotentialGeneratedValue(generator, example, generatedDetail, new NumberRepresentationFactor(priorPeriodScaledValues.First(scaledValue => scaledValue.Value == priorPeriodValue.Value).Key, referencePeriodValueIsNegative != priorPeriodValue.ParsedAsNegative, possiblePastPeriodValueScalar)));
      }

      return potentialValues;
    }
  }
}
