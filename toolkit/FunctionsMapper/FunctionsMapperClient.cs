/*
 * Maps hard-coded rows of a custom spreadsheet model to functions that reference an equity model
 * fetched through the MDS client. It then writes either those functions or their computed values
 * back to the sheet and highlights what could not be mapped. GetWorkbookDefaults first works out
 * the ticker, reporting frequency, period range and per-sheet header rows and output columns, and
 * uses them to prefill a model description. A batch run calls InitializeStructures with the sheet
 * names, then GetFormulas per sheet and column, then the roll-forward and formatting steps. Those
 * steps share per-sheet row lists kept in concurrent dictionaries keyed by worksheet name, so
 * GetFormulas must run before UpdateFormat reads what it recorded. Saved mappings from an earlier
 * run are re-validated against the sheet and reused before fresh mappings are computed.
 */
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Construct;
using FunctionsMapper.Constructs;
using FunctionsMapper.Constructs.XmlStore;
using FunctionsMapper.Contexts;
using FunctionsMapper.Exceptions;
using FunctionsMapper.Helpers;
using FunctionsMapper.Services;
using MdsRequests;
using ModelModification.WorkingRangeFormulas;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ToolkitUtilities.Extensions;
using ToolkitUtilities.MDS;
using Updater.Constructs.UpdaterWorkbooks;
using XlInterface;

namespace FunctionsMapper
{
    /// <summary>
    /// Holds state for one workbook: the workbook itself, the active sheet captured at
    /// construction, the model downloaded by the latest GetFormulas call, and per-worksheet result
    /// lists that one batch fills and later steps read.
    /// </summary>
    public class FunctionsMapperClient : IFunctionsMapperClient
    {
        /// <summary>
        /// Matches a token of letters, digits or slashes, optionally followed by one separator
        /// character from the class and an optional two-letter suffix. The lookbehind and lookahead
        /// require start-of-text or whitespace on each side. For a file named "AAPL US Model" the
        /// first match is "AAPL US", which GetLanvoraTicker turns into "AAPL_US".
        /// </summary>
        private static Regex TickerRegex = new Regex(@"(?<=^|\s)(([a-zA-Z0-9]|\/)+[_|.|\s]?([a-zA-Z][a-zA-Z])?)(?=\s|$)");

        /// <summary>
        /// Not anchored, so IsMatch succeeds when any part of the text is letters, digits or
        /// slashes followed by an underscore and two letters, such as "AAPL_US" or a longer string
        /// containing it.
        /// </summary>
        private static Regex ExactLanvoraTickerRegex = new Regex(@"([a-zA-Z0-9]|\/)+_[a-zA-Z][a-zA-Z]");

        /// <summary>
        /// Stays null when the constructor is told not to read the active sheet; callers should
        /// then pass a worksheet to GetWorkbookDefaults.
        /// </summary>
        private readonly IWorksheet _activeSheetOnLoadInterop;
        /// <summary>
        /// Per worksheet name, the Excel rows of the custom table's row map, that is, the
        /// hard-coded rows. GetFormulas replaces the entry, HandleExistingData walks it, and
        /// UpdateFormat subtracts mapped and rolled-forward rows from it to find the cells to
        /// highlight.
        /// </summary>
        private ConcurrentDictionary<string, List<int>> _allHardcodeRows = new ConcurrentDictionary<string, List<int>>();

        /// <summary>
        /// Per worksheet, rows whose prior-year formula was not carried forward. The list is handed
        /// to FunctionsMapperHelper.ConstructFormulaForSamePeriodNextYearCell, and UpdateFormat
        /// clears and colours every row it holds.
        /// </summary>
        private ConcurrentDictionary<string, List<int>> _nonDravovoFormulaRowsNotRolledForward = new ConcurrentDictionary<string, List<int>>();
        
        /// <summary>
        /// Same role as the previous list, for formulas the helper treats as incompatible.
        /// UpdateFormat merges the two with Union, so a row that is in both is processed once.
        /// </summary>
        private ConcurrentDictionary<string, List<int>> _incompatibleFormulaRowsNotRolledForward = new ConcurrentDictionary<string, List<int>>();
        
        /// <summary>
        /// Rows whose prior-year formula UpdateNonDravovoFunctionFormulaCells wrote into the output
        /// column; UpdateFormat leaves these cells alone.
        /// </summary>
        private ConcurrentDictionary<string, List<int>> _nonDravovoFormulaRowsRolledForward = new ConcurrentDictionary<string, List<int>>();

        /// <summary>
        /// Per worksheet, then per output column, the table's list of (row, count) pairs.
        /// UpdateFormat skips rows at or above the header and cells that now hold a formula, and
        /// colours a cleared cell only when it had a value or its count is non-zero.
        /// </summary>
        private ConcurrentDictionary<string, Dictionary<int, List<(int, int)>>> _rowsWithInsufficientHistoricalData = new ConcurrentDictionary<string, Dictionary<int, List<(int, int)>>>();

        /// <summary>
        /// Per worksheet, the cells the table reports as blanks replaced with zeroes; UpdateFormat
        /// clears each one. InitializeStructures does not clear this map, and GetFormulas
        /// overwrites the entry for the sheet it processes.
        /// </summary>
        private ConcurrentDictionary<string, List<IRange>> _blankCellsReplacedWithZeroes = new ConcurrentDictionary<string, List<IRange>>();

        /// <summary>
        /// Header row found for the active sheet at construction, used only when a method gets no
        /// worksheet. It is null when it was not loaded or not found.
        /// </summary>
        private int? _defaultIdentifiedPeriodRow = null;

        /// <summary>
        /// The rows that are needed to be rolled forward since the cells in the work sheet are blank but actually is used in calculation.
        /// and replaced with 0 for midas.updater to run the model.
        /// </summary>
        private ConcurrentDictionary<string, HashSet<int>> _worksheetToRowsWithOnlyBlankHistoricalCells = new ConcurrentDictionary<string, HashSet<int>>();

        /// <summary>
        /// Workbook whose defined names DB.PeriodHeaderRow, DB.CompanyTicker and
        /// DB.MinPeriodsRequired this class reads, and in the case of the ticker, writes.
        /// </summary>
        private IWorkbook _workbook;

        private ILogger logger;

        /// <summary>
        /// Source of the equity model series used for defaults and, when MDS calls are enabled, for
        /// function results.
        /// </summary>
        private readonly IMDSClient mdsClient;

        /// <summary>
        /// Wrapper over the workbook downloaded in the latest GetFormulas call. GetLanvoraValue
        /// reads from it and returns an empty string until it has been set.
        /// </summary>
        private NewUpdaterWorkbook newWorkbook;

        private const string USCountryCode = "_US";

        /// <summary>
        /// Saved mappings from an earlier run, or null. When present, it supplies the ticker,
        /// company name and formula mode for defaults, preselects the sheets it covers, and lets
        /// HandleExistingData restore row mappings.
        /// </summary>
        private FunctionMappingStore existingData;

        /// <summary>
        /// Stores the dependencies. Unless told otherwise, it also reads the active sheet through
        /// the application window and resolves that sheet's header row at once, so constructing the
        /// client touches Excel interop.
        /// </summary>
        public FunctionsMapperClient(IWorkbook interopWorkbook, ILogger logger, IMDSClient mdsClient, FunctionMappingStore existingData = null, bool loadActiveSheetUsingInterop = true)
        {
            _workbook = interopWorkbook;
            this.logger = logger;
            this.mdsClient = mdsClient;
            this.existingData = existingData;

            // Returning here leaves both the active sheet and the default header row null.
            if (!loadActiveSheetUsingInterop)
            {
                return;
            }
            _activeSheetOnLoadInterop = interopWorkbook.Application.ActiveWindow.ActiveSheet;

            _defaultIdentifiedPeriodRow = GetIdentifiedPeriodRow(_activeSheetOnLoadInterop);
        }

        /// <summary>
        /// Gets identified period row from the named manager if the cell is present. Identifies the row closer to the active sheet otherwise.
        /// </summary>
        private int? GetIdentifiedPeriodRow(IWorksheet worksheet)
        {
            // A null value becomes "0" and so reaches the worksheet scan below. A value whose text
            // is not an integer gives null, which is returned as is, without scanning. A stored 5
            // returns 5.
            int? periodRow = int.TryParse(((object)_workbook.GetValueByName("DB.PeriodHeaderRow"))?.ToString() ?? "0", out var row)
               ? row
               : default(int?);

            // Zero stands for no usable named row, whether the name was absent or held 0.
            if (periodRow == 0)
            {
                return FunctionsMapperHelper.TryIdentifyPeriodRow(worksheet);
            }

            return periodRow;
        }

        /// <summary>
        /// Get the workbook information that will be used as inputs for the model context that will be initialized.
        /// If an empty model is passed as an input then GetWorkbookDefaults will not load the correct lanvora ticker or start or end period or rows for each worksheet
        /// </summary>
        /// <param name="worksheet">The worksheet that is selected initially.</param>
        /// <param name="ignoreCircularRefs">Depends on the actual setting in the UI </param>
        public CustomModelInformation GetWorkbookDefaults(IWorksheet worksheet = null, bool ignoreCircularRefs = false)
        {
            try
            {
                // Both stay empty when no ticker or equity model is found, and GetPeriodsInRange
                // then yields no periods for any sheet.
                string endPeriodStr = string.Empty;
                string fromPeriod = string.Empty;

                if (worksheet == null)
                {
                    worksheet = _activeSheetOnLoadInterop;
                }

                CustomModelInformation result = new CustomModelInformation
                {
                    CustomModelWorksheetsInformation = new List<CustomModelWorksheetInformation>(),                    
                };

                // Ticker precedence: the saved mapping store, then the DB.CompanyTicker name, then
                // a guess from the file name and the top-left cells of the sheet. Empty text
                // counts as missing.
                string lanvoraTicker = null;
                if (existingData != null)
                {
                    lanvoraTicker = existingData.LanvoraTicker;
                    result.LanvoraTicker = lanvoraTicker;
                    result.CompanyName = existingData.CompanyName;
                    result.UpdateAsDravovoFormulas = existingData.UpdateAsFormulas;
                }
                else
                {
                    // The as-cast yields null for a non-text name value, which sends control to
                    // the guessing step. Without saved data the formula mode defaults to values.
                    lanvoraTicker = _workbook.GetValueByName("DB.CompanyTicker") as string;
                    result.UpdateAsDravovoFormulas = false;
                }

                if (lanvoraTicker == null || string.IsNullOrEmpty(lanvoraTicker.ToString()))
                {
                    lanvoraTicker = GetLanvoraTicker(_workbook, worksheet.Name);
                }

                // Without a ticker no MDS call is made, and the result carries no Csin, frequency
                // or periods.
                if (!string.IsNullOrEmpty(lanvoraTicker))
                {
                    var tickerResponse = mdsClient.GetEquityModelSeries(lanvoraTicker);
                    // Only the first series returned is used. A failed call or an empty result
                    // leaves the periods empty without raising.
                    if (tickerResponse.IsSuccessful && tickerResponse.Result.Results.Count > 0)
                    {
                        var model = tickerResponse.Result.Results.FirstOrDefault();
                        result.Csin = model.Csin;
                        result.LanvoraTicker = lanvoraTicker;
                        // A company name from saved data wins over the one from MDS.
                        result.CompanyName = result.CompanyName ?? model.Company?.Name;
                        // Must run before the period lookup that follows, which reads
                        // result.ReportingFrequency. The last mapped period passed there comes
                        // from the first saved worksheet entry only.
                        GetReportingFrequency(result, model);
                        (fromPeriod, endPeriodStr) = GetFromAndToPeriods(result, model, worksheet, existingData?.WorksheetsResults[0]?.LastMappedPeriod, result.ReportingFrequency);
                    }
                }

                // The same from and to periods feed every visible, unprotected sheet.
                return FetchDefaultsForWorksheets(
                    _workbook.GetWorksheets(),
                    worksheet,
                    fromPeriod,
                    endPeriodStr,
                    result,
                    existingData?.WorksheetsResults,
                    ignoreCircularRefs
                );
            }
            catch (Exception ex)
            {
                // Any failure above yields a result holding exactly one empty worksheet entry
                // instead of an exception.
                logger.Warning($"[Data Bridge] An error occured while trying to fetch defaults {ex.Message}", ex);
                return new CustomModelInformation()
                {
                    CustomModelWorksheetsInformation = new List<CustomModelWorksheetInformation>()
                    {
                        new CustomModelWorksheetInformation()
                    }
                };
            }
        }

        /// <summary>
        /// Builds one entry per visible, unprotected sheet, preselecting sheets with saved data and
        /// the active sheet, and filling header row, description column and per-period output
        /// columns. A failure on one sheet is logged and replaced by a stub entry holding just the
        /// name and an empty period list, so the other sheets still get defaults.
        /// </summary>
        private CustomModelInformation FetchDefaultsForWorksheets(IEnumerable<IWorksheet> worksheets, IWorksheet activeWorksheet, string fromPeriod,
            string toPeriod, CustomModelInformation result, List<MappedWorksheetData> existingWorksheetData, bool ignoreCircularRefs
            )
        {
            
            foreach (var worksheet in worksheets.Where(w => !w.Protected && w.Visible))
            {
                try
                {
                    // Circular-reference detection is skipped entirely when the caller asks to
                    // ignore it; last row and column come from the sheet's last used cell.
                    CustomModelWorksheetInformation worksheetInfo = new CustomModelWorksheetInformation()
                    {
                        WorksheetName = worksheet.Name,
                        PeriodsInformation = new List<PeriodInformation>(),
                        PeriodsToBackTestMapping = new List<string>(),
                        HasCircularReferece = ignoreCircularRefs ? false : worksheet.GetCircularReferenceCell != null,
                        LastRow = worksheet.GetLastCell().Row,
                        LastColumn = worksheet.GetLastCell().Column,
                    };

                    // Saved data is matched by exact sheet name. A renamed sheet loses its saved
                    // header row and description column and is preselected only if it is the
                    // active sheet.
                    var existingWorksheetDataForWorksheet = existingWorksheetData != null ? existingWorksheetData.FirstOrDefault(w => w.WorksheetName == worksheet.Name) : null;
                    if (existingWorksheetDataForWorksheet != null)
                    {
                        worksheetInfo.IsSelected = true;
                        // A saved null header row becomes 0 and is then detected again below.
                        worksheetInfo.PeriodHeaderRow = existingWorksheetDataForWorksheet.PeriodHeaderRow.GetValueOrDefault();
                        worksheetInfo.MetricColumn = existingWorksheetDataForWorksheet.MetricColumn;
                    }
                    else if (worksheet.Name == activeWorksheet.Name)
                    {
                        worksheetInfo.IsSelected = true;
                    }

                    // Depends only on the shared periods and frequency, so every sheet gets the
                    // same list.
                    List<FullIdentifiedPeriod> periodsInRange = GetPeriodsInRange(fromPeriod, toPeriod, result.ReportingFrequency);

                    if (worksheetInfo.PeriodHeaderRow == 0)
                    {
                        // Detection runs on this sheet. A null result leaves 0, which makes
                        // FillDefaultWorksheetInformation add no periods.
                        worksheetInfo.PeriodHeaderRow = (worksheet != null ? GetIdentifiedPeriodRow(worksheet) : _defaultIdentifiedPeriodRow) ?? 0;
                    }

                    // A saved description column is kept; otherwise the helper's detected column
                    // index is converted to its Excel column form.
                    worksheetInfo.MetricColumn = worksheetInfo.MetricColumn ?? ColumnExtensions.GetExcelColumn(FunctionsMapperHelper.IdentifyDefaultDescriptionColumn(worksheet));

                    FillDefaultWorksheetInformation(worksheet, periodsInRange, worksheetInfo);

                    result.CustomModelWorksheetsInformation.Add(worksheetInfo);
                }
                catch (Exception ex)
                {
                    logger.Warning($"[Data Bridge] An error occured while trying to get defaults on worksheet {worksheet.Name} - {ex.Message}", ex);
                    result.CustomModelWorksheetsInformation.Add(new CustomModelWorksheetInformation()
                    {
                        WorksheetName = worksheet.Name,
                        PeriodsInformation = new List<PeriodInformation>()
                    });
                }
            }

            // Puts the active sheet's entry first when it was collected; an empty list is left
            // alone.
            if (result.CustomModelWorksheetsInformation.Count > 0)
            {
                MoveActiveWorksheetToFront(result.CustomModelWorksheetsInformation, activeWorksheet.Name);
            }

            return result;
        }

        /// <summary>
        /// Moves the first entry whose name equals the active name to index 0 and keeps the
        /// relative order of the rest. Does nothing when no entry matches.
        /// </summary>
        private void MoveActiveWorksheetToFront(List<CustomModelWorksheetInformation> worksheetList, string activeWorksheetName)
        {
            CustomModelWorksheetInformation activeWorksheet = worksheetList.Find(worksheet => worksheet.WorksheetName == activeWorksheetName);

            if (activeWorksheet != null)
            {
                worksheetList.Remove(activeWorksheet);

                worksheetList.Insert(0, activeWorksheet);
            }
        }

        /// <summary>
        /// When back-test periods are chosen, the helper derives the requirement from their count.
        /// Otherwise DB.MinPeriodsRequired applies only when its value is a boxed int, so a double
        /// or text value leaves the parameter unchanged.
        /// </summary>
        public void UpdateMinBackTestPeriodsRequiredToAgree(FunctionsMapperParams functionsMapperParams)
        {
            if (functionsMapperParams.PeriodsToBackTestMapping.Count > 0)
            {
                functionsMapperParams.RequiredNumberOfBacktestingAgreementToCreateFunction = FunctionsMapperHelper.GetDefaultRequiredNumberOfPeriodAgreementForCreatingFunction(functionsMapperParams.PeriodsToBackTestMapping.Count);
            }
            else
            {
                var minPeriodsRequired = _workbook.GetValueByName("DB.MinPeriodsRequired");
                if (minPeriodsRequired != null && minPeriodsRequired is int minPeriodsRequiredInt)
                {
                    functionsMapperParams.RequiredNumberOfBacktestingAgreementToCreateFunction = minPeriodsRequiredInt;
                }
            }
        }

        /// <summary>
        /// Without a header row the sheet keeps an empty period list.
        /// </summary>
        private void FillDefaultWorksheetInformation(IWorksheet worksheet, List<FullIdentifiedPeriod> periodsInRange, CustomModelWorksheetInformation worksheetInfo)
        {
            if (worksheetInfo.PeriodHeaderRow == 0)
            {
                return;
            }
            
            // The helper returns, for each period in range, the column to write it in, or null.
            Dictionary<string, int?> columnsToUpdate = FunctionsMapperHelper.IdentifyDefaultColumnsToUpdate(
                new CustomModelColumnManager(worksheetInfo.PeriodHeaderRow, worksheet), worksheet, periodsInRange
            );

            foreach (var pair in columnsToUpdate)
            {
                string period = pair.Key;
                PeriodInformation periodInfo = new PeriodInformation()
                {
                    Period = period,
                };

                // A period with no matching column is still listed, just without an output column,
                // so every period in range appears.
                if (!pair.Value.HasValue)
                {
                    worksheetInfo.PeriodsInformation.Add(periodInfo);
                    continue;
                }

                int columnIndex = pair.Value.Value;

                periodInfo.ColumnToGenerateFunctionsIn = ColumnExtensions.GetExcelColumn(columnIndex);

                worksheetInfo.PeriodsInformation.Add(periodInfo);
            }
        }

        /// <summary>
        /// Copies the latest model's reporting frequency onto the result. CalculateNextPeriod
        /// compares it with "QFY" and "HFY", and MatchPeriodWithReportingFrequency checks it letter
        /// by letter.
        /// </summary>
        private void GetReportingFrequency(CustomModelInformation result, EquityModelSeries equityModelSeries)
        {
            result.ReportingFrequency = equityModelSeries.LatestEquityModel.ReportingFrequency;
        }

        /// <summary>
        /// Lists periods from fromPeriod through toPeriod, keeping only those whose first letter
        /// occurs in the frequency; toPeriod is always appended last. An empty toPeriod gives an
        /// empty list, and a null or equal fromPeriod gives just [toPeriod]. With "QFY", from
        /// "Q3-2023" to "FY2024", it steps through Q4-2023, FY2023 and Q1-2024 to Q4-2024, and
        /// stops when the next step, FY2024, is not before the end.
        /// </summary>
        private List<FullIdentifiedPeriod> GetPeriodsInRange(string fromPeriod, string toPeriod, string reportingFrequency)
        {
            var periodsInRange = new List<FullIdentifiedPeriod>();
            if (string.IsNullOrEmpty(toPeriod))
            {
                return periodsInRange;
            }

            FullIdentifiedPeriod toPeriodParsed = new FullIdentifiedPeriod(toPeriod);
            FullIdentifiedPeriod currentPeriod;

            if (fromPeriod != null && fromPeriod != toPeriod)
            {
                currentPeriod = new FullIdentifiedPeriod(fromPeriod);
                
                if(MatchPeriodWithReportingFrequency(fromPeriod, reportingFrequency))
                {
                    periodsInRange.Add(currentPeriod);
                }
                
            }
            else
            {
                currentPeriod = toPeriodParsed;
            }

            string periodString = currentPeriod.LanvoraFormatPeriod;

            // Setting periodString to null is the loop's only exit, so stepping has to reach or
            // pass toPeriodParsed. A null frequency skips the loop.
            while(reportingFrequency != null && periodString != null)
            {
                periodString = CalculateNextPeriod(periodString, reportingFrequency);
                FullIdentifiedPeriod nextPeriod = new FullIdentifiedPeriod(periodString);
                // Compares parsed periods, not strings, so the stop test relies on
                // FullIdentifiedPeriod ordering.
                if (nextPeriod >= toPeriodParsed)
                {
                    periodString = null;
                }
                else if (MatchPeriodWithReportingFrequency(periodString, reportingFrequency))
                {
                    periodsInRange.Add(nextPeriod);
                }

            }

            periodsInRange.Add(toPeriodParsed);

            return periodsInRange;
        }

        /// <summary>
        /// True when the period's first letter appears anywhere in the frequency string. "FY2024"
        /// matches both "QFY" and "HFY", while "H1-2024" matches only "HFY".
        /// </summary>
        private bool MatchPeriodWithReportingFrequency(string period, string reportingFrequency)
        {
            char periodType = period[0];
            return reportingFrequency.Contains(periodType);
        }

        /// <summary>
        /// Steps one period forward in the formats Q1-2024, H1-2024 and FY2024, taking the type
        /// from the first character and the number from the second. For frequencies other than
        /// "QFY" and "HFY" the chain is Q1, Q2, H1, Q3, Q4, H2, FY, then Q1 of the next year. "QFY"
        /// skips the halves, and "HFY" runs H1, H2, FY, then next year's H1. Any other first letter
        /// returns the input unchanged.
        /// </summary>
        private string CalculateNextPeriod(string period, string reportingFrequency)
        {
            bool isSemiannual = reportingFrequency == "HFY";
            bool isFiscalQuarterly = reportingFrequency == "QFY";
            char periodNumber = period[1];
            char periodType = period[0];
            switch (periodType)
            {
                case 'F':
                    // Substring(2) drops "FY", so "FY2024" becomes Q1-2025, or H1-2025 under
                    // "HFY".
                    int nextYear = int.Parse(period.Substring(2)) + 1;
                    if (isSemiannual)
                    {
                        period = String.Format("H1-{0}", nextYear);
                    }
                    else
                    {
                        period = String.Format("Q1-{0}", nextYear);
                    }
                    break;

                case 'Q':
                    if (periodNumber == '4')
                    {
                        if (isFiscalQuarterly)
                        {
                            // Replacing "Q4-" with "FY" also drops the dash: Q4-2024 becomes
                            // FY2024.
                            period = period.Replace("Q4-", "FY");
                        }
                        else
                        {
                            // Outside fiscal-quarterly models the second half follows Q4: Q4-2024
                            // becomes H2-2024, which then steps to FY2024.
                            period = period.Replace("Q4", "H2");
                        }
                    }
                    else if (periodNumber == '2' && !isFiscalQuarterly)
                    {
                        // Q2-2024 becomes H1-2024, after which the H case moves on to Q3-2024.
                        period = period.Replace("Q2", "H1");
                    }
                    else
                    {
                        // Covers Q1 to Q2, Q3 to Q4, and Q2 to Q3 under "QFY".
                        period = GetIncreasedPeriodNumber(period, periodNumber);
                    }
                    break;

                case 'H':
                    if (periodNumber == '2')
                    {
                        // H2-2024 becomes FY2024.
                        period = period.Replace("H2-", "FY");
                    }
                    else if (isSemiannual)
                    {
                        period = GetIncreasedPeriodNumber(period, periodNumber);
                    }
                    else
                    {
                        period = period.Replace("H1", "Q3");
                    }
                    break;

            }

            return period;
        }

        /// <summary>
        /// Replaces "n-" with "n+1-", so '1' turns Q1-2024 into Q2-2024. The number is parsed from
        /// a single character.
        /// </summary>
        private static string GetIncreasedPeriodNumber(string currentPeriod, char periodNumber)
        {
            int periodNumberInt = int.Parse(periodNumber.ToString()) + 1;
            currentPeriod = currentPeriod.Replace(String.Format("{0}-", periodNumber), String.Format("{0}-", periodNumberInt));
            return currentPeriod;
        }

        /// <summary>
        /// Gets the from Lanvora Format Period and to Lanvora Format Period
        /// </summary>
        private (string, string) GetFromAndToPeriods(CustomModelInformation result, EquityModelSeries equityModelSeries, IWorksheet worksheet, MappedColumn lastMappedPeriod = null, string reportingFrequency = null)
        {
            var mrq = equityModelSeries.LatestEquityModel?.MostRecentPeriod;
            result.MostRecentPeriod = mrq?.PeriodName;
            string endPeriodstr = result.MostRecentPeriod, fromPeriodstr = endPeriodstr;

            int periodRow = (worksheet != null ? GetIdentifiedPeriodRow(worksheet) : _defaultIdentifiedPeriodRow) ?? 0;
            
            // With no header row, both periods stay equal to the most recent period.
            if (periodRow != 0)
            {
                int? defaultPeriodColumnToUpdate = null;

                CustomModelColumnManager manager = new CustomModelColumnManager(periodRow, worksheet);

                if (lastMappedPeriod != null)
                {
                    var periodsInRange = GetPeriodsInRange(lastMappedPeriod.Period, endPeriodstr, reportingFrequency);
                    // Drops the first element, which is the last mapped period itself, so only
                    // later periods are considered.
                    periodsInRange.RemoveAt(0);

                    Dictionary<string, int?> columnsToUpdate = FunctionsMapperHelper.IdentifyDefaultColumnsToUpdate(manager, worksheet, periodsInRange);

                    // When no period has a column, FirstOrDefault yields a default pair with a
                    // null Value, and the helper fallback below then runs.
                    var firstAvailablePeriodWithCol = columnsToUpdate.FirstOrDefault(c => c.Value.HasValue);

                    defaultPeriodColumnToUpdate = firstAvailablePeriodWithCol.Value;
                }

                if (!defaultPeriodColumnToUpdate.HasValue)
                {
                    defaultPeriodColumnToUpdate = FunctionsMapperHelper.IdentifyDefaultColumnToUpdate(manager, worksheet);
                }

                if (!defaultPeriodColumnToUpdate.HasValue)
                {
                    // Both strings still equal the most recent period here, so this order gives
                    // the same result as (from, to).
                    return (endPeriodstr, fromPeriodstr);
                }

                // The header text of the chosen column decides the start. A column later than the
                // most recent period, or text that does not parse, keeps the start at the most
                // recent period.
                string previouslySavedPeriod = worksheet.GetCell(periodRow, defaultPeriodColumnToUpdate.Value).Value.ToString();
                if (IsPeriodInHistoricalSection(previouslySavedPeriod, mrq.PeriodName) && FullIdentifiedPeriod.TryParse(previouslySavedPeriod, out var identifiedPeriod))
                {
                    fromPeriodstr = identifiedPeriod.LanvoraFormatPeriod;
                }
            }

            return (fromPeriodstr, endPeriodstr);
        }

        /// <summary>
        /// Treats a period equal to the most recent one as historical; only a strictly later period
        /// returns false.
        /// </summary>
        private bool IsPeriodInHistoricalSection(string period, string mrq)
        {
            FullIdentifiedPeriod periodParsed = new FullIdentifiedPeriod(period);
            FullIdentifiedPeriod mrqParsed = new FullIdentifiedPeriod(mrq);
            if (periodParsed > mrqParsed)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes only the ticker back, so a later GetWorkbookDefaults without saved data picks it
        /// up from DB.CompanyTicker.
        /// </summary>
        public void AddDefaultsToNamesManager(CustomModelInformation modelInfo)
        {
            _workbook.AddNameByRefersToValue("DB.CompanyTicker", modelInfo.LanvoraTicker, true);
        }

        /// <summary>
        /// Get the Lanvora Ticker from the workbook
        /// </summary>
        /// <returns>Lanvora ticker from the workbook.</returns>
        private string GetLanvoraTicker(IWorkbook workbook, string worksheetName)
        {
            string fileName = System.IO.Path.GetFileNameWithoutExtension(workbook.Name);
            List<string> tickersMatches = new List<string>();

            Match match = TickerRegex.Match(fileName);
            if (match != null && !string.IsNullOrEmpty(match.Value))
            {
                tickersMatches.Add(match.Value.Replace(" ", "_").Replace(".", "_"));
            }

            IEnumerable<IRange> topLeftCells = workbook.GetWorksheet(worksheetName).GetRange(1, 1, 5, 5).GetCells();

            foreach (var cell in topLeftCells)
            {
                // Reset, so a cell with no value cannot reuse the previous cell's match.
                match = null;
                if (cell.Value != null && !string.IsNullOrEmpty(cell.Value.ToString()))
                {
                    match = TickerRegex.Match(cell.Value.ToString());
                }

                if (match != null && !string.IsNullOrEmpty(match.Value))
                {
                    tickersMatches.Add(match.Value.Replace(" ", "_").Replace(".", "_"));
                }
            }

            // In the last fallback, ties in length go to the candidate collected first, because
            // grouping and ordering keep encounter order.
            if (tickersMatches.Count > 0)
            {
                //Give precedence to tickers defined in the format <Symbol>_<Country Code> (e.g. AAPL_US)
                string lanvoraTicker = tickersMatches.FirstOrDefault(item => ExactLanvoraTickerRegex.IsMatch(item));

                if (lanvoraTicker != null)
                {
                    return lanvoraTicker;
                }

                // Second choice is the first candidate that forms a full ticker once "_US" is
                // appended: "AAPL" returns "AAPL_US".
                lanvoraTicker = tickersMatches.FirstOrDefault(item => ExactLanvoraTickerRegex.IsMatch(item + USCountryCode));

                if (lanvoraTicker != null)
                {
                    return lanvoraTicker + USCountryCode;
                }

                //Merely by the _US country code is not sufficient to identify a company, so we order ( descending order) the rest of the items by length (Longest items tend to be the tickers due to having more information besides the ticker).
                return tickersMatches
                    .GroupBy(t => t.Length)
                    .OrderByDescending(g => g.Key)
                    .First()
                    .First();
            }
            // Null when neither the file name nor any of those cells gave a match, leaving the
            // caller without a ticker.
            return null;
        }

        /// <summary>
        /// Parses the value as a decimal and negates it when the scale is negative.
        /// </summary>
        /// <param name="cellValue">The value to be formatted</param>
        /// <param name="scale">The scale whose sign is applied to the value</param>
        /// <returns>Formatted value</returns>
        public static object FormatValue(object cellValue, decimal scale)
        {
            if (cellValue == null)
            {
                return null;
            }

            if (decimal.TryParse(cellValue.ToString(), out var value))
            {
                if (scale < 0)
                {
                    value = -value;
                }
                return value;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the value from the workbook based on the specific row name.
        /// This method is used only when user selected update as value but, each formula is not been converted to its corresponding value in dravovo.
        /// </summary>
        /// <param name="rowName">Lanvora metric name</param>
        /// <param name="periodString">Lanvora format period</param>
        /// <param name="scale">Scale to apply to values before pasting</param>
        public object GetLanvoraValue(string rowName, string periodString, decimal scale)
        {
            try
            {
                if (!string.IsNullOrEmpty(rowName) && !string.IsNullOrEmpty(periodString) && newWorkbook != null)
                {
                    var columnManager = ((UpdaterWorkbook)newWorkbook).GetColumnManager(rowName);
                    if (columnManager != null)
                    {
                        int forecastColumnNumber = columnManager.GetHeaderCellByIdentifierString(periodString).Column;

                        return FormatValue(((UpdaterWorkbook)newWorkbook)
                            .GetCell(rowName, (Column)columnManager.GetPeriodByColumnNumber(forecastColumnNumber)).Value, scale);
                    }
                }
            }
            catch(Exception ex)
            {
                logger.Warning(ex, $"Error while trying to fetch value from Lanvora work book for ({rowName} , {periodString}) : {ex.Message}");
            }
            return string.Empty;
        }

        /// <summary>
        /// Computes the function or value for every candidate row of one output column on one
        /// sheet. The table is built first and the period must be historical in the downloaded
        /// model. The table's rows and blank-cell data are then recorded for UpdateFormat and saved
        /// mappings are restored. The helper maps the rest, and CreateFormulasOrValues fills the
        /// result map keyed by (row, column). Returns null on cancellation.
        /// </summary>
        public FunctionsMapperWorksheetResult GetFormulas(
            FunctionsMapperParams functionsMapperParams,
            IWorkbook workbook,
            LanvoraWorkbook downloadedWorkbook,
            string lanvoraTicker,
            bool useCompanySpecificNames,
            FunctionsMapperModelContext modelContext,
            string periodToGenerateFunctionsFor,
            int columnToGenerateFunctionsIn,
            string mrp,
            EquityModelSeries equityModelSeries,
            bool isMdsCallEnabled,
            bool updateAsDravovoFormulas,
            bool fetchValueFromWorkbook,
            CancellationToken cancellationToken
        )
        {
            // Replaced on each call, so GetLanvoraValue always reads the workbook of the latest
            // call.
            newWorkbook = new NewUpdaterWorkbook(downloadedWorkbook);

            string metricsWorksheetToGenerateFunctionsInName = functionsMapperParams.WorksheetToGenerateFunctionsIn;

            IWorksheet metricsWorksheetToGenerateFunctionsIn = workbook.GetWorksheet(metricsWorksheetToGenerateFunctionsInName);

            // Built with an empty token, so table construction itself cannot be cancelled;
            // cancellation is checked right after it.
            CustomModelTable customModelTable = new CustomModelTable(
                 metricsWorksheetToGenerateFunctionsIn,
                 functionsMapperParams.PeriodHeaderRow,
                 new List<int>(),
                 functionsMapperParams.PeriodsToBackTestMapping,
                 functionsMapperParams.DescriptionColumn,
                 columnToGenerateFunctionsIn,
                 functionsMapperParams.AdditionalBackTestColumns,
                 mrp,
                 periodToGenerateFunctionsFor,
                 default(CancellationToken)
            );

            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            // The indexer throws if InitializeStructures did not add this sheet, and Add throws if
            // the sheet already has an entry for this column in the current batch.
            _rowsWithInsufficientHistoricalData[metricsWorksheetToGenerateFunctionsInName].Add(columnToGenerateFunctionsIn, customModelTable.RowsWithInsufficientHistoricalData);

            Dictionary<(int, int), FunctionOutputResult> formulasResult = new Dictionary<(int, int), FunctionOutputResult>();

            // A forecast or unknown period aborts with FunctionsMapperException before any mapping
            // work.
            if (!new PeriodCollectionOrganizer(downloadedWorkbook.Model).HistoricalPeriods.Select(x => x.Identifier).Contains(periodToGenerateFunctionsFor))
            {
                throw new FunctionsMapperException($"{periodToGenerateFunctionsFor} Period does not exist in the model as a historical period.", false);
            }

            TimeSeriesUnitsFinderHelper unitsFinder = new TimeSeriesUnitsFinderHelper();

            // HandleExistingData iterates this list, so it must be set before the restore step
            // below.
            _allHardcodeRows[metricsWorksheetToGenerateFunctionsInName] = customModelTable.ExcelRowToTableRowMap.Keys.ToList();

            _worksheetToRowsWithOnlyBlankHistoricalCells[metricsWorksheetToGenerateFunctionsInName] = customModelTable.RowsWithOnlyBlankHistoricalCells;
            
            List<int> mappedCustomWorksheetRows = new List<int>();
            if (existingData != null)
            {
                // Restored rows go into formulasResult and into mappedCustomWorksheetRows, and the
                // latter is passed to the mapping helper next.
                HandleExistingData(functionsMapperParams,
                    lanvoraTicker,
                    periodToGenerateFunctionsFor,
                    columnToGenerateFunctionsIn,
                    equityModelSeries,
                    isMdsCallEnabled,
                    updateAsDravovoFormulas,
                    fetchValueFromWorkbook,
                    metricsWorksheetToGenerateFunctionsInName,
                    metricsWorksheetToGenerateFunctionsIn,
                    formulasResult,
                    mappedCustomWorksheetRows,
                    cancellationToken);
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            Dictionary<int, IntermediateMappingForRow> mappingResultsByCustomWorksheetRow = FunctionsMapperHelper.GetBestValidMappingForCustomWorksheetRows(
                functionsMapperParams,
                customModelTable,
                downloadedWorkbook,
                modelContext,
                mappedCustomWorksheetRows,
                cancellationToken
            );

            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            // UpdateFormat later clears these cells, so the entry has to reflect this call's
            // table.
            _blankCellsReplacedWithZeroes[metricsWorksheetToGenerateFunctionsInName] = customModelTable.BlankCellsReplacedWithZeroes;

            // Writes into the same dictionary, so any row the helper returns that was also
            // restored replaces the restored entry.
            CreateFormulasOrValues(
                functionsMapperParams,
                lanvoraTicker,
                useCompanySpecificNames,
                periodToGenerateFunctionsFor,
                columnToGenerateFunctionsIn,
                equityModelSeries,
                isMdsCallEnabled,
                updateAsDravovoFormulas,
                fetchValueFromWorkbook,
                metricsWorksheetToGenerateFunctionsIn,
                formulasResult,
                unitsFinder,
                mappingResultsByCustomWorksheetRow
            );

            return new FunctionsMapperWorksheetResult()
            {
                WorksheetName = functionsMapperParams.WorksheetToGenerateFunctionsIn,
                MappedFunctions = formulasResult.Select(kvp => kvp.Value).ToList(),
            };
        }

        /// <summary>
        /// Generates formulas if not using existing data or copies the existing mapping and generates formulas accordingly.
        /// </summary>
        private void CreateFormulasOrValues(FunctionsMapperParams functionsMapperParams,
            string lanvoraTicker,
            bool useCompanySpecificNames,
            string periodToGenerateFunctionsFor,
            int columnToGenerateFunctionsIn,
            EquityModelSeries equityModelSeries,
            bool isMdsCallEnabled,
            bool updateAsDravovoFormulas,
            bool fetchValueFromWorkbook,
            IWorksheet worksheetToMapTo,
            Dictionary<(int, int), FunctionOutputResult> formulasResult,
            TimeSeriesUnitsFinderHelper unitsFinder,
            Dictionary<int, IntermediateMappingForRow> mappingResultsByCustomWorksheetRow)
        {
            // Each entry is one sheet row. A row without a mapped name gets a bare result carrying
            // only the row and the back-test columns that matched, so it still appears in the
            // output.
            foreach (var excelRow in mappingResultsByCustomWorksheetRow)
            {
                var mappingForRow = excelRow.Value;

                // Distinct back-test columns from the initial results; a null mapping gives an
                // empty list.
                List<int> testedPeriodsMapped = mappingForRow?.InitialMappedResults.Select(r => r.TestedPeriodColumn).Distinct().ToList() ?? new List<int>();

                if (excelRow.Value?.RowName == null)
                {
                    formulasResult[(excelRow.Key, columnToGenerateFunctionsIn)] = new FunctionOutputResult()
                    {
                        OutputRow = excelRow.Key,
                        SuccessfullyMappedBacktestColumns = testedPeriodsMapped,
                    };
                    continue;
                }

                // Uses the library-wide name unless company-specific names were requested or no
                // such name exists. The scale below comes from the first best valid result, so
                // that list must be non-empty for any row with a name.
                string rowNameLabelToUse = (!useCompanySpecificNames && excelRow.Value.LibraryWideName != null) ? excelRow.Value.LibraryWideName : excelRow.Value.RowName;

                // Set Scale

                decimal scaleToUse = FunctionsMapperHelper.GetScaleToUseForFunction(
                    mappingForRow.BestValidMappedResults.First().LanvoraModelCell,
                    mappingForRow.BestValidMappedResults.First().StandardWorksheet,
                    unitsFinder,
                    mappingForRow.BestValidMappedResults.First().Nrf
                );

                IRange rowIdentifierOutputCell = null;

                if (functionsMapperParams.OutputRowNameColumn.HasValue)
                {
                    rowIdentifierOutputCell = worksheetToMapTo.GetCell(excelRow.Key, functionsMapperParams.OutputRowNameColumn.Value);
                }

                // The header cell is passed to the function builder only when its text equals the
                // target period exactly; otherwise null is passed.
                bool isForecastPeriodColumn = worksheetToMapTo.GetCell(functionsMapperParams.PeriodHeaderRow, columnToGenerateFunctionsIn).Value?.ToString() == periodToGenerateFunctionsFor;
                string function = "";
                object value = null;
                function = FunctionsMapperHelper.ConstructDravovoFunction(
                        lanvoraTicker,
                        rowNameLabelToUse,
                        functionsMapperParams.OutputRowNameColumn.HasValue ? rowIdentifierOutputCell : null,
                        periodToGenerateFunctionsFor,
                        isForecastPeriodColumn ? worksheetToMapTo.GetCell(functionsMapperParams.PeriodHeaderRow, columnToGenerateFunctionsIn) : null,
                        scaleToUse
                    );

                // A value is computed only in value mode: from MDS when enabled, otherwise from
                // the downloaded workbook, otherwise it stays null. The function text is built in
                // both modes and stored with the result.
                if (!updateAsDravovoFormulas)
                {
                    if (isMdsCallEnabled)
                    {
                        value = FunctionsMapperHelper.GetDravovoFunctionResult(equityModelSeries, rowNameLabelToUse, periodToGenerateFunctionsFor, scaleToUse, mdsClient, logger);
                    }
                    else if (fetchValueFromWorkbook)
                    {
                        // Get data from the Lanvora workbook
                        value = GetLanvoraValue(rowNameLabelToUse, periodToGenerateFunctionsFor, scaleToUse);
                    }
                }
                // Assigning through the indexer overwrites any earlier entry for the same cell,
                // including one restored by HandleExistingData.
                formulasResult[(excelRow.Key, columnToGenerateFunctionsIn)] = new FunctionOutputResult(
                        excelRow.Key,
                        columnToGenerateFunctionsIn,
                        function,
                        rowNameLabelToUse,
                        testedPeriodsMapped,
                        scaleToUse,
                        value
                    );
            }
        }

        /// <summary>
        /// Handles the existing data of restoring function mappings from the past deterministically
        /// </summary>
        private void HandleExistingData(FunctionsMapperParams functionsMapperParams,
            string lanvoraTicker,
            string periodToGenerateFunctionsFor,
            int columnToGenerateFunctionsIn,
            EquityModelSeries equityModelSeries,
            bool isMdsCallEnabled,
            bool updateAsDravovoFormulas,
            bool fetchValueFromWorkbook,
            string worksheetName,
            IWorksheet worksheetToMapTo,
            Dictionary<(int, int), FunctionOutputResult> formulasResult,
            List<int> mappedCustomWorksheetRows,
            CancellationToken cancellationToken)
        {
            // Restores saved mappings for hard-coded rows whose defined name still points at that
            // row and whose cells still agree with what was saved. In formula mode, a formula cell
            // in the named range must contain the row name. In value mode, each saved output
            // column's constant cell must parse to exactly the saved decimal, so a saved 125.4
            // against a cell now holding 126 is rejected and logged.
            var savedFunctionMappingsForWorksheet = existingData.WorksheetsResults.FirstOrDefault(w => w.WorksheetName == worksheetToMapTo.Name);

            if (savedFunctionMappingsForWorksheet == null)
            {
                return;
            }

            // Only rows recorded by GetFormulas for this sheet are considered.
            foreach (int hardcodedRow in _allHardcodeRows[worksheetName])
            {
                bool isValid = true;
                // A name matches when its referenced range's Row equals this row. The first such
                // name is used, and rows without one are skipped.
                var namedRepresentingHardcodedRow = worksheetToMapTo.GetNames().FirstOrDefault(name => name.RefersToRange?.Row == hardcodedRow);

                if (namedRepresentingHardcodedRow == null)
                {
                    continue;
                }

                // Cancellation returns with whatever rows have been restored so far.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                string rowNameIdentifierFromCustomSheet = namedRepresentingHardcodedRow?.Identifier;

                var customRowMappings = savedFunctionMappingsForWorksheet.MappedFunctions.Where(mapping => mapping.RowName == rowNameIdentifierFromCustomSheet).ToList();

                if (customRowMappings.Count == 0)
                {
                    continue;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                IRange outputRange = namedRepresentingHardcodedRow.RefersToRange;

                // Validation follows the saved run's mode, not the current one.
                if (existingData.UpdateAsFormulas)
                {
                    bool hasValidatedMapping = outputRange.GetEnumerableFormulaCells()
                        .Any(cell => cell.Formula.ToString().Contains(rowNameIdentifierFromCustomSheet));

                    if (!hasValidatedMapping)
                    {
                        continue;
                    }
                }
                else
                {
                    foreach (var mapping in customRowMappings)
                    {
                        // Mappings without a column number are not checked and cannot invalidate
                        // the row.
                        if (mapping.OutputColumn.ColumnNumber.HasValue)
                        {
                            int previouslyMappedColumnNumber = mapping.OutputColumn.ColumnNumber.Value;

                            decimal valueFromPreviousMapping = mapping.OutputValue;

                            object valueInCell = outputRange.GetEnumerableConstantCells().FirstOrDefault(cell => cell.Column == previouslyMappedColumnNumber)?.Value;

                            // A missing constant cell, non-numeric text or any difference in value
                            // fails the row, and the remaining mappings are not checked.
                            if (!decimal.TryParse(valueInCell?.ToString(), out decimal parsedValueInCell) || valueFromPreviousMapping != parsedValueInCell)
                            {
                                isValid = false;
                                break;
                            }
                        }
                    }
                }

                if (!isValid)
                {
                    logger.Information("The saved row mapping is no longer valid for row " + rowNameIdentifierFromCustomSheet + " at " + hardcodedRow);
                    continue;
                }

                IRange rowIdentifierOutputCell = null;
                bool isForecastPeriodColumn = worksheetToMapTo.GetCell(functionsMapperParams.PeriodHeaderRow, columnToGenerateFunctionsIn).Value?.ToString() == periodToGenerateFunctionsFor;
                // Only the first saved mapping's scale is used for the new function.
                var scale = customRowMappings.First().Scale;
                if (functionsMapperParams.OutputRowNameColumn.HasValue)
                {
                    rowIdentifierOutputCell = worksheetToMapTo.GetCell(hardcodedRow, functionsMapperParams.OutputRowNameColumn.Value);
                }

                string function = "";
                object value = null;
                function = FunctionsMapperHelper.ConstructDravovoFunction(
                        lanvoraTicker,
                        rowNameIdentifierFromCustomSheet,
                        functionsMapperParams.OutputRowNameColumn.HasValue ? rowIdentifierOutputCell : null,
                        periodToGenerateFunctionsFor,
                        isForecastPeriodColumn ? worksheetToMapTo.GetCell(functionsMapperParams.PeriodHeaderRow, columnToGenerateFunctionsIn) : null,
                        scale
                    );

                if (!updateAsDravovoFormulas)
                {
                    if (isMdsCallEnabled)
                    {
                        value = FunctionsMapperHelper.GetDravovoFunctionResult(equityModelSeries, rowNameIdentifierFromCustomSheet, periodToGenerateFunctionsFor, scale, mdsClient, logger);
                    }
                    else if (fetchValueFromWorkbook)
                    {
                        value = GetLanvoraValue(rowNameIdentifierFromCustomSheet, periodToGenerateFunctionsFor, scale);
                    }
                }

                // Back-test columns are null because the row was restored, not tested again.
                formulasResult[(hardcodedRow, columnToGenerateFunctionsIn)] = new FunctionOutputResult(
                        hardcodedRow,
                        columnToGenerateFunctionsIn,
                        function,
                        rowNameIdentifierFromCustomSheet,
                        null,
                        scale,
                        value
                    );

                // Marks the row as already handled before the mapping helper runs.
                mappedCustomWorksheetRows.Add(hardcodedRow);
            }
        }

        /// <summary>
        /// Writes only successful results: the row name goes to the name column when one is
        /// configured, then either the computed value or the function text. The value branch uses
        /// the same condition under which values were computed, so formula mode always writes
        /// functions.
        /// </summary>
        public void SaveChanges(FunctionsMapperWorksheetResult functionMapperResult, IWorksheet worksheetToMapTo, int? outputRowNameColumn, bool isMdsCallEnabled, bool updateAsDravovoFormulas, bool fetchValueFromWorkbook)
        {
            foreach (var mappedFunction in functionMapperResult.MappedFunctions)
            {
                if (mappedFunction.MappedSuccessfully)
                {
                    if (outputRowNameColumn.HasValue)
                    {
                        worksheetToMapTo.GetCell(mappedFunction.OutputRow, outputRowNameColumn.Value).Formula = mappedFunction.MappedRowName;
                    }
                    if (!updateAsDravovoFormulas && ((isMdsCallEnabled || fetchValueFromWorkbook)))
                    {
                        worksheetToMapTo.GetCell(mappedFunction.OutputRow, mappedFunction.OutputColumn).Value = mappedFunction.Value;
                    }
                    else
                    {
                        worksheetToMapTo.GetCell(mappedFunction.OutputRow, mappedFunction.OutputColumn).Formula = mappedFunction.OutputFunction;
                    }
                }
            }
        }

        /// <summary>
        /// Carries formulas forward from the same period one year earlier into the output column,
        /// for rows that received no mapped function; when filling Q1-2025, the Q1-2024 column is
        /// the source. Written rows are recorded as rolled forward, and the sheet's
        /// not-rolled-forward lists are handed to the helper. Requires InitializeStructures to have
        /// added the sheet name.
        /// </summary>
        public void UpdateNonDravovoFunctionFormulaCells(
            FunctionsMapperParams functionsMapperParams,
            IWorkbook workbook,
            int columnToGenerateFunctionsIn,
            List<FunctionOutputResult> mappedFunctions
        )
        {
            string metricsWorksheetToGenerateFunctionsInName = functionsMapperParams.WorksheetToGenerateFunctionsIn;

            IWorksheet metricsWorksheetToGenerateFunctionsIn = workbook.GetWorksheet(metricsWorksheetToGenerateFunctionsInName);

            CustomModelColumnManager weekColumnManager = new CustomModelColumnManager(functionsMapperParams.PeriodHeaderRow, metricsWorksheetToGenerateFunctionsIn);

            Dictionary<int, int> potentiallyRolledForwardRows = new Dictionary<int, int>();

            int columnOfActiveCell = columnToGenerateFunctionsIn;

            int lastYearColumnNumberSamePeriodInYear = weekColumnManager.GetSamePeriodLastYearColumn(columnOfActiveCell);

            // Zero means no comparable prior-year column was found.
            if (lastYearColumnNumberSamePeriodInYear == 0)
            {
                throw new FunctionsMapperException("The Data Bridge is unable to detect comparable periods in your model. For best results, make sure that you have at least 1 year of historical data and all periods in your model are labeled with the following period format: Q X-YYYY, H X-YYYY, FY YYYY e.g. Q1-2024, FY2023", true);
            }

            // The scan stops at the last row found in the prior-year column, so rows below it are
            // never touched.
            int lastRowInModelHistoricalSection = metricsWorksheetToGenerateFunctionsIn.GetLastRowNumber(lastYearColumnNumberSamePeriodInYear, 0);

            foreach (IRange cellToUpdate in metricsWorksheetToGenerateFunctionsIn.GetRange(1, columnOfActiveCell, lastRowInModelHistoricalSection, columnOfActiveCell).GetCells())
            {
                if (cellToUpdate.Row == functionsMapperParams.PeriodHeaderRow)
                {
                    continue;
                }

                var cellFromLastYearInSamePeriod = cellToUpdate.ChangeColumns(lastYearColumnNumberSamePeriodInYear);

                // Cells that received a mapped function are left alone, even when the prior-year
                // cell holds a formula.
                if (cellFromLastYearInSamePeriod.HasFormula && !mappedFunctions.Any(f => f.OutputRow == cellToUpdate.Row && f.OutputColumn == cellToUpdate.Column))
                {
                    // The same potentiallyRolledForwardRows dictionary is passed for every row of
                    // this call and is discarded afterwards.
                    string value = FunctionsMapperHelper.ConstructFormulaForSamePeriodNextYearCell(cellFromLastYearInSamePeriod, weekColumnManager, potentiallyRolledForwardRows, _nonDravovoFormulaRowsNotRolledForward[metricsWorksheetToGenerateFunctionsInName], _incompatibleFormulaRowsNotRolledForward[metricsWorksheetToGenerateFunctionsInName]);

                    // Null means the helper built no formula, and the cell keeps its content.
                    if (value != null)
                    {
                        cellToUpdate.Formula = value;
                        _nonDravovoFormulaRowsRolledForward[metricsWorksheetToGenerateFunctionsInName].Add(cellToUpdate.Row);
                    }
                }
            }
        }

        /// <summary>
        /// Initialize structures before starting batch updates
        /// </summary>
        public void InitializeStructures(List<string> worksheetsToUpdate)
        {
            // Clears six of the seven per-sheet maps, leaving _blankCellsReplacedWithZeroes, then
            // gives every listed sheet empty entries. Indexer reads of those six maps throw
            // KeyNotFoundException for a sheet not listed here. TryAdd ignores duplicate names.
            _rowsWithInsufficientHistoricalData.Clear();
            _allHardcodeRows.Clear();
            _nonDravovoFormulaRowsNotRolledForward.Clear();
            _nonDravovoFormulaRowsRolledForward.Clear();
            _incompatibleFormulaRowsNotRolledForward.Clear();
            _worksheetToRowsWithOnlyBlankHistoricalCells.Clear();

            foreach (var worksheet in worksheetsToUpdate)
            {
                _rowsWithInsufficientHistoricalData.TryAdd(worksheet, new Dictionary<int, List<(int, int)>>());
                _allHardcodeRows.TryAdd(worksheet, new List<int>());
                _nonDravovoFormulaRowsNotRolledForward.TryAdd(worksheet, new List<int>());
                _nonDravovoFormulaRowsRolledForward.TryAdd(worksheet, new List<int>());
                _incompatibleFormulaRowsNotRolledForward.TryAdd(worksheet, new List<int>());
                _worksheetToRowsWithOnlyBlankHistoricalCells.TryAdd(worksheet, new HashSet<int>());                
            }
        }

        /// <summary>
        /// Update format for the cells which did not get their function or values updated.
        /// </summary>
        public int UpdateFormat(FunctionsMapperParams functionsMapperParams, IWorkbook workbook, FunctionsMapperWorksheetResult functionMapperResult, int columnToGenerateFunctionsIn)
        {
            // Copies formatting from the prior-year column, then clears and highlights output
            // cells left without a mapped function or a rolled-forward formula, and cells with
            // insufficient history. Formulas that were not rolled forward get a second colour.
            // Returns the number of cells counted as not mapped; rows that were not rolled forward
            // are coloured but not counted.
            string worksheetName = functionsMapperParams.WorksheetToGenerateFunctionsIn;
            IWorksheet fileSheet = workbook.GetWorksheet(worksheetName);
            CustomModelColumnManager columnManager = new CustomModelColumnManager(functionsMapperParams.PeriodHeaderRow, fileSheet);
            int columnToSampleFormat = columnToGenerateFunctionsIn;

            //Update format for cells from last year same period.
            int lastYearColumnNumberSamePeriodInYear = columnManager.GetSamePeriodLastYearColumn(columnToSampleFormat);
            FunctionsMapperHelper.UpdateFormat(lastYearColumnNumberSamePeriodInYear, columnToSampleFormat, fileSheet);

            var mappedRows = functionMapperResult.MappedFunctions.Where(x => x.MappedSuccessfully).Select(x => x.OutputRow).ToList();


            // Hard-coded rows minus successfully mapped rows minus rolled-forward rows. Rows {10,
            // 11, 12}, with 10 mapped and 12 rolled forward, leave {11}.
            var notMappedRows = _allHardcodeRows[worksheetName].Except(mappedRows).Except(_nonDravovoFormulaRowsRolledForward[worksheetName]);

            int notMappedCells = 0;

            // Despite the local's name, this is the set of rows whose historical cells were all
            // blank. Such rows are cleared below but neither coloured nor counted.
            var blankCellsReplacedWithZeroes = _worksheetToRowsWithOnlyBlankHistoricalCells[worksheetName];

            // Clears every cell the table reported as a blank turned into zero, before any
            // highlighting.
            _blankCellsReplacedWithZeroes[worksheetName].ForEach(c =>
            {
                c.ClearContents(false);
            });

            // Fill for cells counted as not mapped; cells with formulas not rolled forward get a
            // different fill below.
            Color colour = Color.FromArgb(255, 235, 156);
            foreach (var row in notMappedRows)
            {
                // Rows at or above the header row are never cleared or coloured.
                if (row <= functionsMapperParams.PeriodHeaderRow)
                {
                    continue;
                }

                IRange cellToUpdateFormat = fileSheet.GetCell(row, columnToGenerateFunctionsIn);
                cellToUpdateFormat.ClearContents(false);

                if (!blankCellsReplacedWithZeroes.Contains(row))
                {
                    notMappedCells++;
                    cellToUpdateFormat.InteriorColor = colour;
                }
            }

            // Requires GetFormulas to have run for this column, or the lookup throws. A cell
            // without a formula is counted, but coloured only if it held a value or its count is
            // non-zero; a row already cleared above has no value here, so only a non-zero count
            // colours it.
            foreach (var row in _rowsWithInsufficientHistoricalData[worksheetName][columnToGenerateFunctionsIn])
            {
                int rowNumber = row.Item1;
                int musedPeriodsPresent = row.Item2;

                if (rowNumber <= functionsMapperParams.PeriodHeaderRow)
                {
                    continue;
                }

                IRange insufficientDataCell2Update = fileSheet.GetCell(rowNumber, columnToGenerateFunctionsIn);

                // Cells that now hold a formula are skipped entirely.
                if (insufficientDataCell2Update.HasFormula)
                {
                    continue;
                }

                notMappedCells++;

                // Read before the clear below, which empties the cell.
                bool shouldAddColour = insufficientDataCell2Update.Value != null || musedPeriodsPresent != 0;

                insufficientDataCell2Update.ClearContents(false);

                if (shouldAddColour)
                {
                    insufficientDataCell2Update.InteriorColor = colour;
                }
            }

            // Union drops duplicates across the two lists. These cells are coloured and cleared
            // but not added to the returned count.
            foreach (var row in _nonDravovoFormulaRowsNotRolledForward[worksheetName].Union(_incompatibleFormulaRowsNotRolledForward[worksheetName]))
            {
                Color colourNotRolledFormulas = Color.FromArgb(248, 203, 173);
                IRange cell2Update = fileSheet.GetCell(row, columnToGenerateFunctionsIn);
                cell2Update.InteriorColor = colourNotRolledFormulas;
                cell2Update.ClearContents(false);
            }

            return notMappedCells;
        }
    }
}
