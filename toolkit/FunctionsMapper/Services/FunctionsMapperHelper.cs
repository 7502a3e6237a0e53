/*
 * Maps rows of a custom worksheet table to rows of a model workbook and builds worksheet formulas
 * that fetch those values. TryIdentifyPeriodRow and LoadLanvoraPeriodToColumnMap find the period
 * header. GetBestValidMappingForCustomWorksheetRows then runs the generator rules on each backtest
 * column through GetMappedFunctionResultsForPeriod and GetMappedFunctionResults, groups the
 * matches by custom row, and asks AssessValidMatchesAndIdentifyBestMatch to choose one model row.
 * GetScaleToUseForFunction, ConstructDravovoFunction and GetDravovoFunctionResult turn a chosen
 * mapping into formula text or a fetched value. IdentifyMrp and its helpers find the most recent
 * reported period from where constants sit in each column, and
 * ConstructFormulaForSamePeriodNextYearCell rewrites formula references when a column rolls
 * forward, using a column cache that the caller owns.
 */
using FunctionsMapperCore;
using FunctionsMapperCore.CheckingGenerators;
using FunctionsMapperCore.CheckingFilters;

using FunctionsMapper.Constants;
using FunctionsMapper.Constructs;
using FunctionsMapper.Contexts;
using FunctionsMapper.Helpers;
using Serilog;
using SourceFileManagement;
using SourceFileManagement.ModelContextConstructs;
using SourceFileManagement.PeriodIdentification;
using SourceFileManagement.SourceFiles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ToolkitUtilities.MDS;
using XlInterface;

namespace FunctionsMapper.Services
{
    static class FunctionsMapperHelper
    {
        /// <summary>
        /// In ColumnsHaveSimilarConstantsLocationsAndFormats, both the count of overlapping
        /// constant rows and the count of matching formats must exceed this share of the larger
        /// column's constant count. For example, with 10 and 8 constants, more than 5 rows must
        /// overlap.
        /// </summary>
        private const double CONSTANTS_SIMILAR_LOCATION_RATIO = 0.5;
        /// <summary>
        /// In ChooseFromMultipleMrpCandidates, a candidate wins outright when this share of its
        /// evidence count still exceeds the next candidate's count. For example, 30 against 14 wins
        /// because 15 &gt; 14, while 30 against 15 does not.
        /// </summary>
        private const double CONSTANTS_DIFFERENCE_RATIO = 0.5;


        /// <summary>
        /// Convert a lanvora ticker (e.g. 'RY_CN') to its original ticker in non lanvora form (e.g. 'RY CN')
        /// </summary>
        public static string ConvertLanvoraTickerToNonLanvoraTicker(string lanvoraTicker)
        {
            // The input must contain an underscore, since split[1] is read as the exchange part;
            // any pieces after the second are ignored.
            var split = lanvoraTicker.Split('_').ToList();

            // The suffix is translated through the TickerCodes lookup, and an unknown suffix makes
            // the whole conversion return null.
            var exchangeCode = TickerCodes.GetCodesDictionaryValueByKey(split[1].Trim());
            if (exchangeCode == null)
            {
                return null;
            }

            // The result is the trimmed root and the looked-up code joined by a single space.
            return split[0].Trim() + " " + exchangeCode;
        }

        /// <summary>
        /// Chooses among candidate header rows. Rows with more than two Lanvora-format periods are
        /// preferred, and a single such row wins directly. Otherwise the candidates are ranked by
        /// their number of distinct periods, with ties going to the smaller row number. Both
        /// callers pass at least two rows.
        /// </summary>
        static int? TryIdentifyPeriodRowPreferingLanvoraFormatPeriodThenMorePeriods(IEnumerable<KeyValuePair<int, List<FullIdentifiedPeriod>>> rowPeriods)
        {
            // prefer row having more than 2 numbers in LanvoraFormatPeriod value
            var preferredPeriodRowKvp = rowPeriods.Where(kvp => kvp.Value.Where(v => v.IsLanvoraFormatPeriod).Count() > 2);
            if (preferredPeriodRowKvp.Count() > 0)
            {
                if (preferredPeriodRowKvp.Count() == 1)
                {
                    return preferredPeriodRowKvp.Select(kvp => kvp.Key).Single();
                }
                else
                {
                    // For example, rows 2 and 3 that both hold 5 distinct periods resolve to row
                    // 2, and a row with 6 distinct periods would beat both. Distinct() uses the
                    // equality that FullIdentifiedPeriod defines.
                    var periodRowKvp = preferredPeriodRowKvp.OrderByDescending(kvp => kvp.Value.Distinct().Count()).ThenBy(kvp => kvp.Key).Select(kvp => kvp.Key);


                    if (periodRowKvp != null)
                    {
                        return periodRowKvp.First();
                    }
                }
            }
            else
            {
                // Without any Lanvora-rich row, the same ranking by distinct periods and then by
                // row number applies to every candidate.
                var periodRowKvp = rowPeriods.OrderByDescending(kvp => kvp.Value.Distinct().Count()).ThenBy(kvp => kvp.Key).Select(kvp => kvp.Key);

                if (periodRowKvp != null)
                {
                    return periodRowKvp.First();
                }
            }

            return null;
        }


        /// <summary>
        /// Returns the worksheet row number of the period header, or null. Each of the first ten
        /// rows that ValidationHelper accepts as a header row becomes a candidate. When there are
        /// two or more, rows holding both the current and the previous year are preferred, with a
        /// fallback to the previous year and the year before that. A single survivor is returned as
        /// it is, and a tie goes to the ranking helper.
        /// </summary>
        public static int? TryIdentifyPeriodRow(IWorksheet worksheet)
        {
            // Only rows 1 to 10 are scanned, across every column up to the last data cell.
            var rows = worksheet.GetRange(1, 1, 10, worksheet.GetLastDataCell().Column).EnumerableRows;

            Dictionary<int, List<FullIdentifiedPeriod>> rowPeriods = new Dictionary<int, List<FullIdentifiedPeriod>>();
            foreach (var row in rows)
            {
                var (ok, periods) = ValidationHelper.CheckIfRowIsPeriodHeaderRow(row);

                if (ok)
                {
                    rowPeriods.Add(row.Row, periods);
                }
            }

            if (rowPeriods.Count == 0)
            {
                return null;
            }
            else if (rowPeriods.Count == 1)
            {
                return rowPeriods.Keys.Single();
            }

            // The year comes from the local clock, so the same sheet can give a different header
            // row when it is run in a different year.
            int currentYear = DateTime.Now.Year;

            // For example, in 2025 a row that has both a 2025 and a 2024 period qualifies, while a
            // row with only 2023 and 2024 periods qualifies only through the fallback below.
            var currentYearRowPeriodKvps = rowPeriods.Where(kvp => kvp.Value.Any(p => p.Year == currentYear) && kvp.Value.Any(p => p.Year == currentYear - 1));

            if (currentYearRowPeriodKvps.Count() == 0)
            {
                // The fallback shifts the window one year back, for headers whose newest period
                // has not reached the current year.
                currentYearRowPeriodKvps = rowPeriods.Where(kvp => kvp.Value.Any(p => p.Year == (currentYear - 1)) && kvp.Value.Any(p => p.Year == (currentYear - 2)));
            }

            if (currentYearRowPeriodKvps.Count() > 0)
            {
                if (currentYearRowPeriodKvps.Count() == 1)
                {
                    return currentYearRowPeriodKvps.Select(kvp => kvp.Key).Single();
                }

                // Several rows match the year window, so the ranking helper breaks the tie among
                // those rows only.
                var bestCandidatePeriodRow = TryIdentifyPeriodRowPreferingLanvoraFormatPeriodThenMorePeriods(currentYearRowPeriodKvps);

                if (bestCandidatePeriodRow != null)
                {
                    return bestCandidatePeriodRow;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // No row matched either year window, so every header candidate is ranked.
                var bestCandidatePeriodRow = TryIdentifyPeriodRowPreferingLanvoraFormatPeriodThenMorePeriods(rowPeriods);

                if (bestCandidatePeriodRow != null)
                {
                    return bestCandidatePeriodRow;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns a strict majority of the backtested periods. An even count n gives n/2 + 1, and
        /// an odd count gives the ceiling of n/2. For example, 4 gives 3, 5 gives 3 and 6 gives 4.
        /// </summary>
        public static int GetDefaultRequiredNumberOfPeriodAgreementForCreatingFunction(int defaultNumberOfPeriodsToBacktest)
        {
            if (defaultNumberOfPeriodsToBacktest % 2 == 0)
            {
                return (defaultNumberOfPeriodsToBacktest / 2) + 1;
            }
            else
            {
                return (int)Math.Ceiling((double)defaultNumberOfPeriodsToBacktest / 2);
            }
        }


        /// <summary>
        /// Maps one custom-worksheet column to its Lanvora-format period, resolves that to the
        /// model workbook's period object, and returns no results when either step fails. For each
        /// model index cell of that period, the shared generator rules run, and every match that
        /// passes the filters becomes a MappedFunctionResult.
        /// </summary>
        public static List<MappedFunctionResult> GetMappedFunctionResultsForPeriod(int periodColumn, CustomModelTable table, QuavaNix.LanvoraWorkbook lanvoraWorkbook, FunctionsMapperModelContext modelContext, CustomWorksheetSourceFileManager sourceFileManager)
        {
            var lanvoraFormatPeriod = table.ColumnManager.GetPeriodByColumn(periodColumn)?.LanvoraFormatPeriod;

            if (string.IsNullOrEmpty(lanvoraFormatPeriod))
            {
                return new List<MappedFunctionResult>();
            }

            var lanvoraPeriodObj = lanvoraWorkbook.Model.ColumnManager.GetPeriodByIdentifierString(lanvoraFormatPeriod);

            if (lanvoraPeriodObj == null)
            {
                return new List<MappedFunctionResult>();
            }

            var indexCellsToMap = modelContext.GetIndexCellsToMapByPeriod(lanvoraPeriodObj);

            // One rule list is built per call and shared by every index cell of this period.
            var generatorRules = GetGeneratorRules(modelContext, sourceFileManager);

            // This query is lazy, so each MappedGeneratedValue is created only as the loop below
            // reaches it.
            var generationResults = indexCellsToMap.Select(c => new MappedGeneratedValue(modelContext, sourceFileManager, generatorRules, c));

            List<MappedFunctionResult> res = new List<MappedFunctionResult>();
            foreach (var generationResult in generationResults)
            {
                // Generate must run before GetMappedFunctionResults reads
                // GeneratedValuesThatPassFilters.
                generationResult.Generate();

                var results = GetMappedFunctionResults(generationResult, periodColumn, lanvoraWorkbook);

                res.AddRange(results);
            }

            return res;
        }

        /// <summary>
        /// A lazy iterator that yields one result per generated match that passed the filters. Each
        /// result pairs the source value with the tested model cell, its period identifier, the
        /// custom column, the model value as text, the row name, the standard worksheet and the
        /// number representation factor. Nothing is read until the caller enumerates it.
        /// </summary>
        public static IEnumerable<MappedFunctionResult> GetMappedFunctionResults(MappedGeneratedValue generatorCell, int customWorksheetColumn, QuavaNix.LanvoraWorkbook lanvoraWorkbook)
        {
            var generatingResults = generatorCell.GeneratedValuesThatPassFilters;

            foreach(SourceFileValueMatch generator in generatingResults)
            {
                yield return new MappedFunctionResult
                {
                    SourceFileValueMatch = generator,
                    TestedPeriod = generatorCell.Cell.Period.Identifier,
                    TestedPeriodColumn = customWorksheetColumn,
                    LanvoraModelValue = generatorCell.Cell.Cell.Value?.ToString(),
                    LanvoraModelCell = generatorCell.Cell.Cell,
                    RowName = generatorCell.Cell.RowName,
                    StandardWorksheet = lanvoraWorkbook.GetStandardWorksheetByRange(generatorCell.Cell.Cell),
                    Nrf = generator.NumberRepresentationFactor,
                };
            }
        }


        /// <summary>
        /// Returns a dictionary from custom row to the chosen mapping, or null as soon as
        /// cancellation is seen. Matches are gathered over the requested columns and any extra
        /// columns listed per row, then narrowed per row to the model row names with the most
        /// matches, and finally judged by AssessValidMatchesAndIdentifyBestMatch. A row whose
        /// assessment fails still appears as a key with a null value.
        /// </summary>
        public static Dictionary<int, IntermediateMappingForRow> GetBestValidMappingForCustomWorksheetRows(List<int> columnsToBackTestMapping, int requirdNumberOfBacktestingAgreementToCreateFunction, CustomModelTable tableToUse, QuavaNix.LanvoraWorkbook lanvoraWorkbook, FunctionsMapperModelContext modelContext, List<int> mappedCustomWorksheetRows, CancellationToken cancellationToken = default)
        {
            // One source manager over the table block serves every period column.
            var sourceMgr = new CustomWorksheetSourceFileManager(tableToUse.TableBlock);

            Dictionary<int, List<MappedFunctionResult>> mappingsByRow = new Dictionary<int, List<MappedFunctionResult>>();



            IEnumerable<int> orderedPeriodColumns = columnsToBackTestMapping;
            // Each entry pairs a custom row with extra period columns that only that row is
            // backtested on.
            foreach ((int x, List<int> rowColumns) in tableToUse.RowsThatRequireAdditionalBacktesting)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                if (rowColumns.Count > 0)
                {
                    orderedPeriodColumns = orderedPeriodColumns.Concat(rowColumns);
                }
            }

            // For example, requested columns [5, 3] with extra columns [7, 3] give the processing
            // order 3, 5, 7.
            orderedPeriodColumns = orderedPeriodColumns.Distinct().OrderBy(x => x);

            foreach (var group in orderedPeriodColumns)
            {
                var period = group;

                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                var functionGeneratorResults = GetMappedFunctionResultsForPeriod(period, tableToUse, lanvoraWorkbook, modelContext, sourceMgr);


                foreach (var res in functionGeneratorResults)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }

                    // Only matches whose source is a table cell can be tied back to a custom row,
                    // so other source kinds are skipped.
                    if (res.SourceFileValueMatch.SourceFileValue is SourceFileTableValue t)
                    {
                        int customRowId = tableToUse.GetCustomWorksheetRow(t.TableCell);



                        // A match counts when its column was requested for every row, or when this
                        // particular row lists the column as extra. For example, if column 7 is
                        // extra only for row 12, a match on row 12 in column 7 is kept, while a
                        // match on row 9 in column 7 is dropped.
                        if (columnsToBackTestMapping.Contains(period) || tableToUse.RowsThatRequireAdditionalBacktesting.Any(r => r.rowToCheck == customRowId && r.periodColumns.Contains(period)))
                        {
                            // Rows that the caller has already mapped are skipped, and the
                            // caller's list is only read here.
                            if (!mappedCustomWorksheetRows.Contains(customRowId))
                            {
                                if (!mappingsByRow.ContainsKey(customRowId))
                                {
                                    mappingsByRow.Add(customRowId, new List<MappedFunctionResult>());
                                }

                                mappingsByRow[customRowId].Add(res);
                            }
                        }
                    }
                }
            }

            var results = new Dictionary<int, List<MappedFunctionResult>>();

            foreach ((var row, var results_) in mappingsByRow.Select(kvp => (kvp.Key, kvp.Value)))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                // Keeps every model row name tied for the highest match count. For example, Sales
                // with 4 matches, Revenue with 4 and Other with 2 leave the 8 Sales and Revenue
                // results. Max is safe because each listed row holds at least one result.
                var groupedResults = results_.GroupBy(result => result.RowName);

                var maxGroupResultCount = groupedResults.Max(group => group.Count());

                var finalDistinctMatches = groupedResults.Where(
                        group => group.Count() >= maxGroupResultCount
                    )
                    .SelectMany(
                        group => group
                    ).ToList();

                results[row] = finalDistinctMatches;
            }

            // The assessment receives the same token, so cancellation inside it yields a null
            // value for that row rather than a null dictionary.
            return results.ToDictionary(
                    kvp => kvp.Key,
                    kvp => AssessValidMatchesAndIdentifyBestMatch(kvp.Value, requirdNumberOfBacktestingAgreementToCreateFunction, cancellationToken)
                );

        }





        public static Dictionary<int, IntermediateMappingForRow> GetBestValidMappingForCustomWorksheetRows(FunctionsMapperParams functionsMapperParams, CustomModelTable tableToUse, QuavaNix.LanvoraWorkbook lanvoraWorkbook, FunctionsMapperModelContext modelContext, List<int> mappedCustomWorksheetRows, CancellationToken cancellationToken)
        {
            // Unpacks the backtest columns and the required agreement count from the parameters
            // object.
            return GetBestValidMappingForCustomWorksheetRows(functionsMapperParams.PeriodsToBackTestMapping, functionsMapperParams.RequiredNumberOfBacktestingAgreementToCreateFunction, tableToUse, lanvoraWorkbook, modelContext, mappedCustomWorksheetRows, cancellationToken);
        }

        /// <summary>
        /// Returns null when no model row qualifies or when the choice stays ambiguous. Results are
        /// first reduced to distinct (row name, model cell address, factor) triples, so repeated
        /// hits on one cell count once. Only row names with at least the required number of
        /// distinct cells remain. For example, with a requirement of 3, Sales hit on two cells, one
        /// of them twice, has 2 and is dropped.
        /// </summary>
        public static IntermediateMappingForRow AssessValidMatchesAndIdentifyBestMatch(List<MappedFunctionResult> mappedFunctionResults, int requiredDistinctCellsInSameRowMappedForMappingToBeValid, CancellationToken cancellationToken = default)
        {
            var allValidMatches = mappedFunctionResults.GroupBy(r => (r.RowName, r.LanvoraModelCell.GetAddress(false, false, false, true), r.Nrf))
                                            .Select(g => g.First())
                                            .GroupBy(r => r.RowName).ToList()
                                            .Where(g => g.Count() >= requiredDistinctCellsInSameRowMappedForMappingToBeValid).ToList();

            if (allValidMatches.Count == 0)
            {
                return null;
            }








            // The model workbook is taken from the first surviving result, so that candidate rows
            // can be read by name when checking whether they are duplicates.
            var lanvoraModelWorkbook = allValidMatches.First().First().LanvoraModelCell.Workbook;



            // This threshold is compared with the average match weight per result in the winning
            // group.
            int minRequiredValidPeriodMatchResults = 4;


            // Only the groups sharing the highest total weight survive.
            var highestTotalWeight = allValidMatches.Max(grp => grp.Sum(mfr => mfr.SourceFileValueMatch.Weight));
            allValidMatches = allValidMatches.Where(grp => grp.Sum(mfr => mfr.SourceFileValueMatch.Weight) == highestTotalWeight).ToList();

            // The label test applies when a tie remains or when the winner's average weight is
            // below 4. A group then needs more than half of its matches with similar labels;
            // through integer division, a group of 5 needs at least 3. For example, a total weight
            // of 9 over 3 results averages 3 and triggers the test.
            if (allValidMatches.Count > 1 || (highestTotalWeight / allValidMatches.First().Count() < minRequiredValidPeriodMatchResults))
            {
                allValidMatches = allValidMatches.Where(grp => grp.Count(mfr => mfr.SourceFileValueMatch.Detail.SimilarityInfo?.LabelsAreSimilar == true) > grp.Count() / 2).ToList();
            }

            if (allValidMatches.Count == 0)
            {
                return null;
            }

            // Several rows still tied are accepted only when they carry the same values in every
            // mapped column, so that whichever one is chosen gives the same numbers.
            if (allValidMatches.Count > 1)
            {
                if (!AreValidMatchingRowsDuplicate(allValidMatches, lanvoraModelWorkbook))
                {
                    return null;
                }
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }



            // Each surviving group is paired with its library-wide name, which is null when there
            // is none or when the name is on the avoid list.
            var allValidMatchesWithIdentifiedRows = allValidMatches.Select(grp => (rowName: grp.Key, companySpecficName: GetLibraryWideNameAssociatedWithCompanySpecificName(grp.Key, grp.First().StandardWorksheet), associatedResults: grp.ToList()));

            // Preferred groups are those whose library-wide name is contained in the preference
            // constant.
            var allValidMatchesWithBatterRows = allValidMatchesWithIdentifiedRows.Where(r => r.companySpecficName != null && FunctionsMapperConstants.LibraryWideNamesStartWithToPreferInFunctionConstruction.Contains(r.companySpecficName)).ToList();



            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            (string rowName, string companySpecficName, List<MappedFunctionResult> associatedResults) selectedRow = allValidMatchesWithBatterRows.Any() ? allValidMatchesWithBatterRows.First() : allValidMatchesWithIdentifiedRows.OrderByDescending(r => r.associatedResults[0].SourceFileValueMatch.Detail.SimilarityInfo?.OrderingSimilarityRatio + r.associatedResults[0].SourceFileValueMatch.Detail.SimilarityInfo?.AverageLabelSimilarity).ThenByDescending(r => r.companySpecficName != null).ThenBy(r => r.rowName).First();


            // The row chosen above is the first preferred group if there is one. Otherwise it is
            // the group with the highest ordering-similarity plus average-label-similarity of its
            // first result, then a group having a library-wide name, then the alphabetically first
            // row name. The result keeps every input result alongside the chosen group's results.
            return new IntermediateMappingForRow(selectedRow.rowName, selectedRow.companySpecficName, mappedFunctionResults, selectedRow.associatedResults);
        }

        /// <summary>
        /// Reads each candidate row through the workbook name equal to its row name, in every
        /// column that any candidate matched. Where that row's match in a column inverts the sign,
        /// the negated value is used. It returns false as soon as any row's values differ from the
        /// first row's, and true otherwise.
        /// </summary>
        static bool AreValidMatchingRowsDuplicate(List<IGrouping<string, MappedFunctionResult>> allValid, IWorkbook lanvoraWorkbook)
        {
            // This is the union of the mapped columns across all candidates, so every row is
            // compared over the same columns in the same order.
            var columnsMappedInAllValid = allValid.SelectMany(grp => grp.Select(r => r.LanvoraModelCell.Column)).Distinct().ToList();
            var firstRow = allValid.First();

            var firstRowValues = columnsMappedInAllValid.Select(c =>
                {
                    var cell = lanvoraWorkbook.GetRangeByName(firstRow.Key).ChangeColumns(c);
                    var matchingRows = firstRow.Where(r => r.LanvoraModelCell.Column == c);


                    // When this row had no match in the column, the raw cell value is compared.
                    if (!matchingRows.Any())
                    {
                        return cell.Value?.ToString();
                    }

                    var matchingRow = matchingRows.First();

                    // Only the first match in the column decides whether the sign is inverted.
                    if (matchingRow.Nrf.InvertPosNegSign == true)
                    {
                        return ResearchUtilities.MiscUtilities.ExtensionMethods.ValueExtensions.GetNegative((object)cell.Value);
                    }
                    else
                    {
                        return cell.Value?.ToString();
                    }
                }).ToList();

            foreach (var rowNameGroup in allValid.Skip(1))
            {
                var thisRowCandidateValues = columnsMappedInAllValid.Select(c =>
                {
                    var cell = lanvoraWorkbook.GetRangeByName(rowNameGroup.Key).ChangeColumns(c);
                    var matchingRows = rowNameGroup.Where(r => r.LanvoraModelCell.Column == c);

                    if (!matchingRows.Any())
                    {
                        return cell.Value?.ToString();
                    }

                    var matchingRow = matchingRows.First();

                    if (matchingRow.Nrf.InvertPosNegSign == true)
                    {
                        return ResearchUtilities.MiscUtilities.ExtensionMethods.ValueExtensions.GetNegative((object)cell.Value);
                    }
                    else
                    {
                        return cell.Value?.ToString();
                    }
                }).ToList();


                // SequenceEqual compares position by position, which works because both lists were
                // built from columnsMappedInAllValid in the same order.
                if (!firstRowValues.SequenceEqual(thisRowCandidateValues))
                {
                    return false;
                }
            }

            return true;
        }



        /// <summary>
        /// Define the factor so we divide the result used in the function by the factor used so that the scale in the function is represented as scale 1, 1000 or 1000000
        /// </summary>
        public static decimal GetScaleToUseForFunction(IRange cellFromMappedRowInLanvoraWorkbook, QuavaNix.Construct.StandardWorksheet standardWorksheet, ResearchUtilities.TimeSeriesUnitsTool.Constructs.ITimeSeriesUnitsFinder unitsFinder, NumberRepresentationFactor numberRepresentationFactorForMappedRow)
        {
            // Divides the row's unit scale by the factor of the mapped row's number
            // representation. A missing unit scale counts as 1, and so does a missing factor. For
            // example, a scale of 1000 with a factor of 1000 gives 1, which leaves out the scale
            // argument, and a scale of 1 with a factor of 1000 gives 0.001.
            var unitData = unitsFinder.GetUnitDataForRow(cellFromMappedRowInLanvoraWorkbook, standardWorksheet.WorksheetNamesManager.GetRowNamesByRow(cellFromMappedRowInLanvoraWorkbook.Row));

            var unitScale = Convert.ToDecimal(unitData?.unitMetadata?.Scale ?? 1);

            var nrfValue = numberRepresentationFactorForMappedRow?.GetFactorValue() ?? decimal.One;


            return unitScale / nrfValue;
        }





        public static string GetLibraryWideNameAssociatedWithCompanySpecificName(string companySpecificName, QuavaNix.Construct.StandardWorksheet standardWorksheet)
        {
            // Takes the identifier of the first other name listed for the company-specific row,
            // which is null when there are no other names.
            var associatedName = standardWorksheet.WorksheetNamesManager.GetRowNamesByRowName(companySpecificName).OtherNames?.FirstOrDefault()?.Identifier;

            // Names on the avoid list are treated the same as having no library-wide name.
            if (associatedName == null || FunctionsMapperConstants.LibraryWideNamesToAvoidInFunctionConstruction.Contains(associatedName))
            {
                return null;
            }
            else
            {
                return associatedName;
            }
        }

        /// <summary>
        /// Each argument becomes the address of the given cell when there is one, or else the
        /// literal text wrapped in double quotes. This lets the formula follow a row-name or period
        /// cell in the sheet.
        /// </summary>
        public static string ConstructDravovoFunction(string lanvoraTicker, string rowName, IRange cellWithRowName, string periodIdentifier, IRange cellWithPeriodIdentifier, decimal divideByScale)
        {
            string rowNameReferenceArg = cellWithRowName != null ? cellWithRowName.GetAddress(false, true, false, false) : $"\"{rowName}\"";
            string periodReferenceArg = cellWithPeriodIdentifier != null ? cellWithPeriodIdentifier.GetAddress(true, false, false, false) : $"\"{periodIdentifier}\"";

            return ConstructDravovoFunction(lanvoraTicker, rowNameReferenceArg, periodReferenceArg, divideByScale);
        }

        /// <summary>
        /// Construct the actual function
        /// </summary>
        public static string ConstructDravovoFunction(string lanvoraTicker, string rowNameReferenceArg, string periodReferenceArg, decimal divideByScale)
        {
            // A divisor of exactly 1 adds no argument. Any other divisor is appended after an
            // empty argument slot, as in ",, 1000".
            string scaleArg = divideByScale == 1 ? "" : $",, {divideByScale}";

            // For example, ticker T, row cell A5, literal period FY2024 and divisor 1000 give
            // =_xldudf_DRAVOVO_CD("T", A5, "FY2024",, 1000).
            return $"=_xldudf_DRAVOVO_CD(\"{lanvoraTicker}\", " + rowNameReferenceArg + ", " + periodReferenceArg + scaleArg + ")";
        }

        /// <summary>
        /// Returns the formatted value of the named row for one period from the latest model
        /// version of the series, or null. Null is returned for a missing series, an empty
        /// successful response, or no point whose period name equals the period exactly. A failed
        /// call logs a warning with the request URI and status code and also returns null.
        /// </summary>
        public static string GetDravovoFunctionResult(EquityModelSeries equityModelSeries, string rowName, string period, decimal scale, IMDSClient mdsClient, ILogger logger)
        {
            if (equityModelSeries == null)
            {
                return null;
            }

            var modelCsin = equityModelSeries.Csin;
            var modelVersion = equityModelSeries.LatestEquityModel.ModelVersion.Name;

            var response = mdsClient.GetHistoricalDataPoints(modelCsin, modelVersion, rowName);

            string dravovoResult = null;

            if (response.IsSuccessful && response.Result.Results.Count > 0)
            {
                // The period name must match exactly, and only the first matching point is used.
                HistoricalDataPoint dataPoint = response.Result.Results.FirstOrDefault(obj => obj.Period.PeriodName == period);

                if (dataPoint != null)
                {
                    dravovoResult = FormatDataPoint(dataPoint, scale);
                }
            }
            else if (!response.IsSuccessful)
            {
                string warningMessage = $"Trying to fetch historical data points encountered error.\n" + $"API: {response.Response.ResponseUri}\n" + $"Response code: {response.Response.StatusCode}";
                logger.Warning(warningMessage);
            }

            return dravovoResult;
        }

        /// <summary>
        /// A missing value gives "0". Otherwise the text is parsed as a decimal, which throws
        /// FormatException for non-numeric text. It is divided by the scale when the scale is not
        /// 1, or divided by 100 when the unit type is "percentage". For example, "2500000" with
        /// scale 1000 gives 2500, and "12.5" as a percentage with scale 1 gives 0.125.
        /// </summary>
        public static string FormatDataPoint(HistoricalDataPoint dataPoint, decimal scale)
        {
            if (dataPoint.Value == null)
            {
                return "0";
            }

            decimal modelAutoUpdatesDatapoint = decimal.Parse(dataPoint.Value);

            if (scale != decimal.One)
            {
                modelAutoUpdatesDatapoint /= scale;
            }
            else if (dataPoint.TimeSeries.Unit.UnitType == "percentage")
            {
                modelAutoUpdatesDatapoint = modelAutoUpdatesDatapoint / 100;
            }

            return modelAutoUpdatesDatapoint.ToString();
        }


        /// <summary>
        /// Returns the column of the earliest period after the most recent reported period, taking
        /// the lowest column number on ties. It returns null when no such period is found or when
        /// none follows it. The period ordering comes from FullIdentifiedPeriod's comparison
        /// operators.
        /// </summary>
        public static int? IdentifyDefaultColumnToUpdate(CustomModelColumnManager columnManager, IWorksheet worksheet)
        {
            var mrp = IdentifyMrp(columnManager, worksheet);



            if (mrp == null)
            {
                return null;
            }

            var subsequentPeriods = columnManager.ColumnToPeriodMap.Where(kvp => kvp.Value > mrp).OrderBy(kvp => kvp.Value).ThenBy(kvp => kvp.Key);
            if (!subsequentPeriods.Any())
            {
                return null;
            }

            return subsequentPeriods.First().Key;
        }

        /// <summary>
        /// Maps each requested Lanvora-format period to the first column listed for it, or to null
        /// when the sheet lacks it. The periods must not repeat a Lanvora-format value, because
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        public static Dictionary<string, int?> IdentifyDefaultColumnsToUpdate(CustomModelColumnManager columnManager, IWorksheet worksheet, List<FullIdentifiedPeriod> periodsInRange)
        {
            Dictionary<string, int?> res = new Dictionary<string, int?>();

            foreach (var period in periodsInRange)
            {
                res.Add(period.LanvoraFormatPeriod, null);

                if (columnManager.LanvoraFormatPeriodToColumnsMap.ContainsKey(period.LanvoraFormatPeriod))
                {
                    var lowestColumnWithPeriod = columnManager.LanvoraFormatPeriodToColumnsMap[period.LanvoraFormatPeriod].First();
                    res[period.LanvoraFormatPeriod] = lowestColumnWithPeriod;
                }
            }

            return res;
        }

        /// <summary>
        /// A single entry is returned as it is. With several columns for one period, the column
        /// with the most constant cells in the used range wins, and on a tie the earlier entry wins
        /// because the descending sort is stable. An empty group throws.
        /// </summary>
        public static (int column, string lanvoraFormatPeriod) GetDefaultBacktestColumnFromPeriodGroup(IGrouping<string, KeyValuePair<int, FullIdentifiedPeriod>> backtestPeriodGroup, IWorksheet worksheet)
        {
            if (backtestPeriodGroup.Count() == 1)
            {
                return (backtestPeriodGroup.Single().Key, backtestPeriodGroup.Single().Value.LanvoraFormatPeriod);
            }

            if (backtestPeriodGroup.Count() > 1)
            {
                var mostPopulatedPeriodForGroup = backtestPeriodGroup.OrderByDescending(kvp => worksheet.UsedRange.ChangeColumns(kvp.Key).GetEnumerableConstantCells().Count()).First();

                return (mostPopulatedPeriodForGroup.Key, mostPopulatedPeriodForGroup.Value.LanvoraFormatPeriod);
            }

            throw new ArgumentException("Expected backtestPeriodGroup to contain at least 1 element.");
        }

        /// <summary>
        /// Considers columns up to FY of next year, newest first, grouped by period type. Within
        /// each type, adjacent periods are compared, and the first time an older column's constants
        /// differ in location or format from the newer one, the older period becomes that type's
        /// candidate. Otherwise the type's newest period is the candidate. Its constant count is
        /// kept as evidence for choosing between types.
        /// </summary>
        public static FullIdentifiedPeriod IdentifyMrp(CustomModelColumnManager columnManager, IWorksheet worksheet)
        {
            // For example, in 2025 the bound is FY2026, and any later period is excluded.
            FullIdentifiedPeriod latestPossiblePeriod = new FullIdentifiedPeriod("FY" + (DateTime.Now.Year + 1));

            var columnsGroupedByPeriodType = columnManager.ColumnToPeriodMap.Where(kvp => kvp.Value <= latestPossiblePeriod)
                .OrderByDescending(kvp => kvp.Value)
                .Select(kvp => (tableColumnId: kvp.Key, parsedPeriod: kvp.Value, rowsWithConstants: worksheet.UsedRange.ChangeColumns(kvp.Key).GetEnumerableConstantCells().Select(c => c.Row).ToList()))
                .GroupBy(i => i.parsedPeriod.PeriodType).ToList();

            List<(FullIdentifiedPeriod period, int numberOfConstantsEvidenceConstructingPeriod)> candidateMrps = new List<(FullIdentifiedPeriod, int)>();

            foreach (var columnGroup in columnsGroupedByPeriodType)
            {
                // Several columns may carry the same period, so only the one with the most
                // constant rows represents it, while the newest-first order is kept.
                var periodToConstantsRows = columnGroup.Select(i => (i.tableColumnId, i.parsedPeriod, i.rowsWithConstants)).GroupBy(p => p.parsedPeriod.LanvoraFormatPeriod).Select(grp => grp.OrderByDescending(i => i.rowsWithConstants.Count).First()).ToList();


                bool found = false;

                // Pairs are (newer, older) neighbours, so a type with a single period never enters
                // the loop and falls back to its newest period.
                for (int i = 0; i < periodToConstantsRows.Count - 1; i++)
                {
                    var currColumn = periodToConstantsRows[i];
                    var nextColumn = periodToConstantsRows[i + 1];

                    var constantsAreSimilarlyLocatedInBothColumns = ColumnsHaveSimilarConstantsLocationsAndFormats(worksheet, nextColumn.tableColumnId, nextColumn.rowsWithConstants, currColumn.tableColumnId, currColumn.rowsWithConstants);

                    if (!constantsAreSimilarlyLocatedInBothColumns)
                    {
                        candidateMrps.Add((nextColumn.parsedPeriod, nextColumn.rowsWithConstants.Count));
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    candidateMrps.Add((columnGroup.First().parsedPeriod, columnGroup.First().rowsWithConstants.Count));
                }
            }

            if (candidateMrps.Count < 1)
            {
                return null;
            }

            FullIdentifiedPeriod mrpFound;
            if (candidateMrps.Count == 1)
            {
                mrpFound = candidateMrps.Single().period;
            }
            else
            {
                mrpFound = ChooseFromMultipleMrpCandidates(candidateMrps);
            }

            // A final Q4 or H2 period is replaced by FY of the same year when the sheet has an FY
            // column for it. For example, a Q4 candidate of 2023 with an FY2023 column gives
            // FY2023.
            if (LastSubPeriodPrefixInYearSet.Contains(mrpFound.Prefix))
            {
                if (columnManager.LanvoraFormatPeriodToColumnsMap.ContainsKey("FY" + mrpFound.Year))
                {
                    var lastYearFYPeriod = new FullIdentifiedPeriod("FY" + mrpFound.Year);
                    return lastYearFYPeriod;
                }
            }

            return mrpFound;
        }

        /// <summary>
        /// Two columns count as similar when their constant rows overlap in more than half of the
        /// larger column's count, and when more than that same half of the overlapping rows share
        /// both font colour and fill colour. For example, with 10 and 8 constants and 7 shared
        /// rows, 6 same-format rows pass and 5 fail.
        /// </summary>
        static bool ColumnsHaveSimilarConstantsLocationsAndFormats(IWorksheet worksheet, int column1, List<int> column1RowsWithConstants, int column2, List<int> column2RowsWithConstants)
        {
            var columnWithMaximumConstants = Math.Max(column1RowsWithConstants.Count, column2RowsWithConstants.Count);

            var constantsOverlap = column1RowsWithConstants.Intersect(column2RowsWithConstants).ToList();

            if (constantsOverlap.Count <= columnWithMaximumConstants * CONSTANTS_SIMILAR_LOCATION_RATIO)
            {
                return false;
            }

            List<int> rowsWithConstantsAndSameFormat = new List<int>();
            foreach (var row in constantsOverlap)
            {
                var cell1 = worksheet.GetCell(row, column1);
                var cell2 = worksheet.GetCell(row, column2);




                // Colours are compared by ARGB value, so an exact colour match is needed.
                if (cell1.FontColor.ToArgb() == cell2.FontColor.ToArgb())
                {
                    if (cell1.InteriorColor.ToArgb() == cell2.InteriorColor.ToArgb())
                    {
                        rowsWithConstantsAndSameFormat.Add(row);
                    }
                }
            }

            return rowsWithConstantsAndSameFormat.Count > columnWithMaximumConstants * CONSTANTS_SIMILAR_LOCATION_RATIO;
        }

        /// <summary>
        /// Sorts candidates by evidence, highest first, and returns the first whose half-count
        /// exceeds the next one's count. For example, [40, 15, 12] returns the 40 because 20 &gt;
        /// 15, while [40, 25, 5] returns the 25 because 12.5 &gt; 5. When no gap is found, the
        /// latest period wins.
        /// </summary>
        static FullIdentifiedPeriod ChooseFromMultipleMrpCandidates(List<(FullIdentifiedPeriod period, int numberOfConstantsEvidenceConstructingPeriod)> candidates)
        {
            List<(FullIdentifiedPeriod period, int numberOfConstantsEvidenceConstructingPeriod)> orderedCandidates = candidates.OrderByDescending(p => p.numberOfConstantsEvidenceConstructingPeriod).ToList();

            for (int i = 0; i < orderedCandidates.Count - 1; i++)
            {
                var currCandidate = orderedCandidates[i];

                var nextCandidate = orderedCandidates[i + 1];

                if (currCandidate.numberOfConstantsEvidenceConstructingPeriod * CONSTANTS_DIFFERENCE_RATIO > nextCandidate.numberOfConstantsEvidenceConstructingPeriod)
                {
                    return currCandidate.period;
                }
            }

            return orderedCandidates.OrderByDescending(p => p.period).First().period;
        }

        /// <summary>
        /// Scores columns 1 to 3 by the total character length of non-numeric values in their first
        /// 100 cells, and returns the best one. A tie keeps the earlier column, and column 1 is
        /// returned when every score is zero.
        /// </summary>
        public static int IdentifyDefaultDescriptionColumn(IWorksheet worksheet)
        {
            var columnsToEvaluate = 3;
            int bestColumn = 1;
            var bestScore = 0;

            for (int i = 1; i <= columnsToEvaluate; i++)
            {
                var textPoints = worksheet.GetCell(1, i).EntireColumn.GetCells().Take(100).Where(cc => cc.Value != null && !double.TryParse(((object)cc.Value).ToString(), out var _)).Select(c => ((object)c.Value).ToString().Count()).Sum();
                if (textPoints > bestScore)
                {
                    bestColumn = i;
                    bestScore = textPoints;
                }
            }

            return bestColumn;
        }



        /// <summary>
        /// Builds a map from period to 1-based columns. A non-empty cell counts only when it yields
        /// exactly one identified period and that period is a fully qualified Lanvora period. Cells
        /// holding nothing but a year that the pattern accepts are then added as FY periods, and
        /// they are merged into an existing key when IdentifiedPeriod equality treats them as
        /// equal.
        /// </summary>
        internal static Dictionary<IdentifiedPeriod, List<int>> LoadLanvoraPeriodToColumnMap(string[] rowData)
        {
            List<(int tableColumn, IdentifiedPeriod period)> candidatePeriods = new List<(int tableColumn, IdentifiedPeriod period)>();

            for (int i = 0; i < rowData.Length; i++)
            {
                //we are dealing with the header row(s), which are suppossed to have value(s)
                if (string.IsNullOrEmpty(rowData[i])) { continue; }

                var identifiedPeriods = PeriodIdentifierUtilities.GetIdentifiedPeriods(rowData[i]);

                if (identifiedPeriods.Count() != 1)
                {
                    continue;
                }
                var p = identifiedPeriods.Single();




                // The index is shifted by one, so array position 0 becomes column 1.
                candidatePeriods.Add((i + 1, p));
            }



            var fullyQualifiedPeriods = candidatePeriods.Where(c => c.period.IdentifiedAsFullyQualifiedLanvoraPeriod).GroupBy(c => c.period).ToDictionary(g => g.Key, g => g.Select(c => c.tableColumn).ToList());

            foreach (var fourDigitYearRange in rowData.Select((data, index) => (data, index)).Where(c => !string.IsNullOrEmpty(c.data) && EntireStringIs4DigitYearOnly.IsMatch(c.data)).Select(c => (tableColumn: c.index + 1, FullIdentifiedPeriod: new IdentifiedPeriod("FY", null, c.data))).GroupBy(c => c.FullIdentifiedPeriod))
            {
                if (fullyQualifiedPeriods.ContainsKey(fourDigitYearRange.Key))
                {
                    fullyQualifiedPeriods[fourDigitYearRange.Key].AddRange(fourDigitYearRange.Select(c => c.tableColumn));
                }
                else
                {
                    fullyQualifiedPeriods.Add(fourDigitYearRange.Key, fourDigitYearRange.Select(c => c.tableColumn).ToList());
                }
            }



            return fullyQualifiedPeriods;
        }


        /// <summary>
        /// The lookbehind and lookahead on ^ and $ make the year pattern match only the whole
        /// string.
        /// </summary>
        private static readonly Regex EntireStringIs4DigitYearOnly = new Regex("(?<=^)" + PeriodIdentifierUtilities.YearRange4Digits2000To2049Pattern + "(?=$)");


        /// <summary>
        /// Drops periods whose year is after next year, keeps the five most recent distinct years
        /// that remain, and returns their periods in input order. int.Parse throws when a year is
        /// not numeric. For example, in 2025 the years 2026 down to 2022 are kept.
        /// </summary>
        private static List<IdentifiedPeriod> ChooseMostRelevantPeriods(IEnumerable<IdentifiedPeriod> candidateLanvoraPeriods)
        {


            var maxYear = DateTime.Now.Year + 1;
            var firstPass = candidateLanvoraPeriods.Select(p => (period: p, year: int.Parse(p.Year))).Where(p => p.year <= maxYear).ToList();
            var relevantYears = firstPass.Select(p => p.year).Distinct().OrderByDescending(y => y).Take(5).ToList();


            return firstPass.Where(p => relevantYears.Contains(p.year)).Select(p => p.period).ToList();
        }




        /// <summary>
        /// Prefixes of the last sub-period in a year. IdentifyMrp uses them to replace such a
        /// period with the year's FY period.
        /// </summary>
        private static HashSet<string> LastSubPeriodPrefixInYearSet = new HashSet<string>
        {
            "Q4","H2",
        };




        /// <summary>
        /// Builds a new rule list on every call. It holds one rule, with the same-value same-period
        /// generator over the given source manager and two filters: the percent-format check and a
        /// non-strict column A description comparison. The rule's final delegate returns 1 for
        /// every input.
        /// </summary>
        private static List<GeneratorRule> GetGeneratorRules(IModelContext context, SourceFileManager sourceFileManager)
        {
            return new List<GeneratorRule>
            {
                new GeneratorRule(new List<IValuesGenerator>
                {
                    new SameValueSamePeriodGenerator(sourceFileManager),
                }, new List<IValuesFilter>
                {
                    new PercentFormatInTableFilter(context),
                    new ColumnADescriptionComparisonFilter(context, strictMode: false),
                }, (_ => 1)),
            };
        }



        /// <summary>
        /// Rewrites a cell's formula so that each same-sheet reference points at the column mapped
        /// by the same-period-next-year lookup, or returns null and records the row in one of the
        /// two lists. Cross-sheet precedents, and formulas without precedents that contain
        /// bracketed references, go to the non-Dravovo list. Other formulas without precedents go
        /// to the incompatible list.
        /// </summary>
        public static string ConstructFormulaForSamePeriodNextYearCell(IRange cell, CustomModelColumnManager columnManager, Dictionary<int, int> samePeriodNextYearMap, List<int> nonDravovoFormulaRowsNotRolledForward, List<int> incompatibleFormulaRowsNotRolledForward)
        {
            var formula = ((object)cell.Formula).ToString();


            var precedentsByString = cell.DirectPrecedentsByString;


            if (precedentsByString.Any(p => p.Worksheet.Name != cell.Worksheet.Name))
            {
                nonDravovoFormulaRowsNotRolledForward.Add(cell.Row);
                return null;
            }

            if (precedentsByString == null || !precedentsByString.Any())
            {
                if (CheckIfFormulaHasExternalReferences(formula))
                {
                    nonDravovoFormulaRowsNotRolledForward.Add(cell.Row);
                }
                else
                {
                    incompatibleFormulaRowsNotRolledForward.Add(cell.Row);
                }
                return null;
            }

            // Matches A1-style references with an optional $ on the column or the row. For
            // example, "=C5*D7" yields C5 and D7.
            var regexRawString = @"\b(\$?[A-Za-z]+)(\$?\d+)\b";

            // Duplicate reference texts are handled once, because each text gets a single
            // replacement.
            var distinctPrecedentRangeMatches = Regex.Matches(formula, regexRawString).OfType<Match>().GroupBy(x => x.Value).Select(x => x.First()).ToList();

            var replacements = new Dictionary<string, string>();

            foreach (var precedentMatch in distinctPrecedentRangeMatches)
            {


                var precedent = cell.Worksheet.GetRange(precedentMatch.ToString());

                var mrpPeriod = columnManager.GetPeriodByColumn(precedent.Column);
                // A result of 0 means that no mapped column exists for this precedent's column.
                var originalPrecedentColumn = GetSamePeriodNextYearColumnFromMap(precedent.Column, columnManager, samePeriodNextYearMap);

                if (originalPrecedentColumn == 0)
                {
                    if (mrpPeriod == null)
                    {
                        //period refers to an historical period not shown in next model, just leave reference unchanged
                        continue;
                    }
                    else
                    {
                        nonDravovoFormulaRowsNotRolledForward.Add(cell.Row);
                        return null;
                    }
                }

                // This is the same row moved to the mapped column.
                var originalPrecedent = precedent.ChangeColumns(originalPrecedentColumn);

                var columnLetter = precedentMatch.Groups[1].Value;
                var rowNumber = precedentMatch.Groups[2].Value;
                bool columnAbsolute = columnLetter.StartsWith("$");
                bool rowAbsolute = rowNumber.StartsWith("$");

                // UpdatePrecedent is applied to the reference text alone, so the stored
                // replacement is just the rewritten address.
                var newFormula = UpdatePrecedent(precedentMatch.Value, precedent, originalPrecedent, columnAbsolute, rowAbsolute);

                replacements[precedentMatch.Value] = newFormula;
            }

            // All references are replaced in one pass through the dictionary. A reference written
            // earlier is therefore never matched again by a later replacement, as in C5 becoming
            // D5 and D5 becoming E5.
            formula = Regex.Replace(formula, regexRawString, m => replacements.TryGetValue(m.Value, out var replacement) ? replacement : m.Value);

            return formula;
        }

        /// <summary>
        /// Builds a regex for the precedent's address, keeping $ only where the original had it,
        /// and swaps that address for the target cell's address with the same absolute flags. It
        /// skips a match preceded by a letter or followed by a digit. For example, C5 moved to
        /// column D becomes D5.
        /// </summary>
        static string UpdatePrecedent(string formulaString, IRange precedent, IRange samePeriodNextYearCell, bool columnAbsolute, bool rowAbsolute)
        {
            string AddDollarSign(bool isAbsoluteAddress)
            {
                if (!isAbsoluteAddress)
                {
                    return "";
                }

                // The $ is returned escaped because it is spliced into a regex pattern.
                return @"\$";
            }

            string precedentColumn = ResearchUtilities.AddressConverter.ColumnNumberConverter.GetExcelColumn((int)precedent.Column);
            string precedentRow = precedent.Row.ToString();

            var precedentAddressFormatted = AddDollarSign(columnAbsolute) + precedentColumn + AddDollarSign(rowAbsolute) + precedentRow;
            var desiredAddress = samePeriodNextYearCell.GetAddress(rowAbsolute, columnAbsolute);

            return Regex.Replace(formulaString, @"(?<![a-zA-Z])" + precedentAddressFormatted + @"(?!\d)", desiredAddress);
        }






        /// <summary>
        /// Caches the column manager's same-period-next-year column in the caller's dictionary, so
        /// that later cells and formulas reuse the answer. A stored 0 is cached as well, and
        /// ConstructFormulaForSamePeriodNextYearCell treats it as no mapping.
        /// </summary>
        static int GetSamePeriodNextYearColumnFromMap(int column, CustomModelColumnManager columnManager, Dictionary<int, int> samePeriodNextYearMap)
        {
            if (samePeriodNextYearMap.ContainsKey(column))
            {
                return samePeriodNextYearMap[column];
            }

            samePeriodNextYearMap[column] = columnManager.GetSamePeriodNextYearColumn(column);

            return samePeriodNextYearMap[column];
        }



        /// <summary>
        /// Copies formats from one column onto another over rows 1 to the source column's last row.
        /// A last row of 1 is widened to 2, so the range spans at least two rows.
        /// </summary>
        public static void UpdateFormat(int columnToCopyFormatFrom, int columnToPasteFormatInto, IWorksheet worksheet)
        {
            var rowLimitToCheck = worksheet.GetLastRowNumber(columnToCopyFormatFrom);

            if (rowLimitToCheck == 1)
            {
                rowLimitToCheck = 2;
            }


            var pasteDestination = worksheet.GetRange(1, columnToPasteFormatInto, rowLimitToCheck, columnToPasteFormatInto);

            var copyRange = pasteDestination.ChangeColumns(columnToCopyFormatFrom);
            pasteDestination.Paste(false, copyRange, false, false, false, false, false, true, false, false, false, false, false);

        }



        /// <summary>
        /// Any text in square brackets counts, which covers workbook prefixes such as
        /// [Other.xlsx]Sheet1!A1 as well as any other bracketed text.
        /// </summary>
        public static bool CheckIfFormulaHasExternalReferences(string formula)
        {
            var regexRawString = @"(\[+.*?\])";

            var match = Regex.IsMatch(formula, regexRawString);

            return match;
        }
    }
}
