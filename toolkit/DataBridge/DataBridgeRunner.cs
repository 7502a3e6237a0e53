/*
 * Updates a custom workbook from the company's model workbook. RunAsync turns the web message into
 * mapper inputs: only selected worksheets are kept, and column letters become column numbers.
 * CallFunctionsMapper downloads the model workbook first. It then goes through each worksheet and
 * each chosen period column in turn: it checks the column's period header and backtest periods,
 * asks the functions mapper for that column's formulas, saves them into the worksheet and adds up
 * the counts. A missing period header or too few backtest periods throws and stops the run, while
 * a null mapper result ends it early with the results gathered so far. The MDS client is called
 * only when isMdsCallEnabled is true.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataBridge.Constructs;
using DataBridge.Exceptions;
using FileManagement;
using FunctionsMapper;
using FunctionsMapper.Constructs;
using FunctionsMapper.Contexts;
using FunctionsMapper.Helpers;
using QuavaNix;
using Serilog;
using ToolkitUtilities.Exceptions;
using ToolkitUtilities.Extensions;
using ToolkitUtilities.MDS;
using ToolkitUtilities.WorkbookFetcher;
using XlInterface;

#endregion

namespace DataBridge
{
    /// <summary>
    /// Runs a Data Bridge update of a custom workbook: downloads the company's latest Lanvora model from the web portal,
    /// maps the custom worksheets' rows onto it and writes the DRAVOVO functions (or values) into the periods' columns.
    /// </summary>
    public class DataBridgeRunner : IDataBridgeRunner
    {
        /// <summary>
        /// Passed to the model download; these set the period order and colour scheme of the
        /// fetched workbook.
        /// </summary>
        private const string PeriodOrderType = "CHRONOLOGICAL";
        private const string ModelColorScheme = "LANVORA";

        private readonly IWorkbook workbook;
        private readonly FunctionsMapperClient functionsMapperClient;
        private readonly IMDSClient mdsClient;
        private readonly string jwt;
        private readonly ILogger logger;

        public DataBridgeRunner(IWorkbook workbook, FunctionsMapperClient functionsMapperClient, IMDSClient mdsClient, string jwt, ILogger logger)
        {
            this.workbook = workbook;
            this.functionsMapperClient = functionsMapperClient;
            this.mdsClient = mdsClient;
            this.jwt = jwt;
            this.logger = logger;
        }

        public async Task<object> RunAsync(CustomModelInformation customModelInformation, CancellationToken cancellationToken)
        {
            // Unselected worksheets are left out, periods without a column are dropped, null lists
            // become empty, and two periods with the same name make ToDictionary throw.
            var inputs = new FunctionsMapperInputs
            {
                LanvoraTicker = customModelInformation.LanvoraTicker,
                CompanyName = customModelInformation.CompanyName,
                WorkbookFullName = workbook.FullName,
                UpdateAsDravovoFormulas = customModelInformation.UpdateAsDravovoFormulas,
                FunctionsMapperParamsList = customModelInformation.CustomModelWorksheetsInformation.Where(w => w.IsSelected).Select(w => new FunctionsMapperParams
                {
                    WorksheetToGenerateFunctionsIn = w.WorksheetName,
                    PeriodHeaderRow = w.PeriodHeaderRow,
                    DescriptionColumn = GetColumnNumber(w.MetricColumn, workbook.GetWorksheet(w.WorksheetName)),
                    PeriodsToColumnNumbers = (w.PeriodsInformation ?? new List<PeriodInformation>()).Where(p => !string.IsNullOrEmpty(p.ColumnToGenerateFunctionsIn))
                        .ToDictionary(p => p.Period, p => GetColumnNumber(p.ColumnToGenerateFunctionsIn, workbook.GetWorksheet(w.WorksheetName))),
                    PeriodsToBackTestMapping = GetColumnNumberList(w.PeriodsToBackTestMapping ?? new List<string>(), workbook.GetWorksheet(w.WorksheetName)),
                    AdditionalBackTestColumns = new List<int>(),
                }).ToList(),
            };

            // The company-data part of the tuple is discarded; isMdsCallEnabled keeps its default
            // of false here, so this path makes no MDS calls.
            var (_, result) = await CallFunctionsMapper(inputs, workbook, customModelInformation, cancellationToken);
            // Counts successfully mapped functions across all worksheet results added before the
            // mapper finished or stopped.
            logger.Information($"[Data Bridge] Updated {inputs.WorkbookFullName}: {result.WorksheetsResults.Sum(r => r.MappedFunctions.Count(f => f.MappedSuccessfully))} cells mapped, {result.TotalfailedAttempts} not mapped");
            // Success is false only when cancellation was requested; exceptions from the mapper
            // propagate instead of producing a response.
            return new WebHostClientResponse { Success = !cancellationToken.IsCancellationRequested };
        }

        public async Task<(string bodyOfCompanyDataOnWorkbook, FunctionMapperResult result)> CallFunctionsMapper(FunctionsMapperInputs functionMapperInputs, IWorkbook backgroundWorkbook, CustomModelInformation webMessage, CancellationToken cancellationToken, bool isMdsCallEnabled = false, bool fetchValueFromWorkbook = false)
        {
            // The model is fetched before any worksheet is touched, so a missing CSIN fails the
            // run before anything changes.
            var lanvoraWorkbook = await GetLanvoraWorkbookFromWebPortal(webMessage.Csin, functionMapperInputs.LanvoraTicker, webMessage);
            // With MDS enabled, the ticker's first series, or null when there is none, is passed
            // to every GetFormulas call below.
            var equityModelSeries = isMdsCallEnabled ? mdsClient.GetEquityModelSeries(functionMapperInputs.LanvoraTicker).Result?.Results.FirstOrDefault() : null;
            var modelContext = new FunctionsMapperModelContext(lanvoraWorkbook);
            var result = new FunctionMapperResult { WorksheetsResults = new List<FunctionsMapperWorksheetResult>() };

            // The mapper's structures are prepared with all worksheet names before any formulas
            // are requested.
            functionsMapperClient.InitializeStructures(functionMapperInputs.FunctionsMapperParamsList.Select(p => p.WorksheetToGenerateFunctionsIn).ToList());
            foreach (var functionsMapperParams in functionMapperInputs.FunctionsMapperParamsList)
            {
                var worksheet = backgroundWorkbook.GetWorksheet(functionsMapperParams.WorksheetToGenerateFunctionsIn);
                var columnManager = new CustomModelColumnManager(functionsMapperParams.PeriodHeaderRow, worksheet);
                var chosenBacktestColumns = functionsMapperParams.PeriodsToBackTestMapping;
                foreach (var periodColumn in functionsMapperParams.PeriodsToColumnNumbers)
                {
                    // A chosen column without a period header stops the whole run; worksheets
                    // already processed keep their saved changes.
                    if (columnManager.GetPeriodByColumn(periodColumn.Value) == null)
                    {
                        throw new InvalidPeriodHeaderFormatException($"The header of column {ColumnExtensions.GetExcelColumn(periodColumn.Value)} on {worksheet.Name} is not a period (Q X-YYYY, H X-YYYY, FY YYYY).");
                    }

                    // chosenBacktestColumns was captured before this loop, so replacing the
                    // property below does not affect later periods: each period without user
                    // choices gets its own defaults.
                    var (validationPassed, defaultBacktestColumns) = ValidationHelper.IdentifyDefaultPeriodsToBackTest(periodColumn.Value, columnManager, worksheet);
                    // Validation matters only when the user chose no backtest columns; user
                    // choices are used as given.
                    if (chosenBacktestColumns.Count == 0 && !validationPassed)
                    {
                        throw new InsufficientBacktestPeriodsException($"{worksheet.Name} needs at least three historical periods before {periodColumn.Key} to update it.");
                    }

                    functionsMapperParams.PeriodsToBackTestMapping = chosenBacktestColumns.Count > 0 ? chosenBacktestColumns : defaultBacktestColumns.Select(c => c.column).ToList();
                    // Must come after the assignment above, because it reads the backtest mapping
                    // just set.
                    functionsMapperClient.UpdateMinBackTestPeriodsRequiredToAgree(functionsMapperParams);
                    var worksheetResult = functionsMapperClient.GetFormulas(functionsMapperParams, backgroundWorkbook, lanvoraWorkbook, functionMapperInputs.LanvoraTicker, functionMapperInputs.UseCompanySpecificNames,
                        modelContext, periodColumn.Key, periodColumn.Value, webMessage.MostRecentPeriod, equityModelSeries, isMdsCallEnabled, functionMapperInputs.UpdateAsDravovoFormulas, fetchValueFromWorkbook, cancellationToken);
                    // A null result ends the whole run at once, returning the results so far with
                    // no company data; the remaining periods and worksheets are skipped.
                    if (worksheetResult == null)
                    {
                        return (null, result);
                    }

                    functionsMapperClient.SaveChanges(worksheetResult, worksheet, functionsMapperParams.OutputRowNameColumn, isMdsCallEnabled, functionMapperInputs.UpdateAsDravovoFormulas, fetchValueFromWorkbook);
                    // One result is added per period column, so a worksheet with two period
                    // columns contributes two results and two failure counts.
                    worksheetResult.FailedAttemptCellsCount = worksheetResult.MappedFunctions.Count(f => !f.MappedSuccessfully);
                    result.WorksheetsResults.Add(worksheetResult);
                    result.TotalfailedAttempts += worksheetResult.FailedAttemptCellsCount;
                }
            }

            // Company data is fetched only when MDS calls are enabled.
            return (isMdsCallEnabled ? mdsClient.GetCompanyData(functionMapperInputs.LanvoraTicker) : null, result);
        }

        public int GetColumnNumber(string columnString, IWorksheet workSheetForFunction)
        {
            // The letters are upper-cased first, so "f" and "F" give the same number; a null
            // column string throws.
            return columnString.ToUpper().GetExcelColumnNumber();
        }

        public List<int> GetColumnNumberList(List<string> columnStringList, IWorksheet workSheetForFunction)
        {
            return columnStringList.Select(c => GetColumnNumber(c, workSheetForFunction)).ToList();
        }

        public async Task<LanvoraWorkbook> GetLanvoraWorkbookFromWebPortal(string csin, string lanvoraTicker, CustomModelInformation webMessage)
        {
            // A null or empty CSIN means no model can be downloaded, so the run fails with a
            // validation error that carries the web message.
            if (string.IsNullOrEmpty(csin))
            {
                throw new BaseDataBridgeException(webMessage, $"No Lanvora model was found for the ticker '{lanvoraTicker}'.", ErrorType.Validation);
            }

            var fetcher = new WorkbookFetcher(jwt, logger);
            // The file is saved into the manager's temporary folder, and the workbook is loaded
            // from it inside the using block, before tempFileManager is disposed.
            using (var tempFileManager = new TempFileManager())
            {
                var path = fetcher.SaveResponseToFile(await fetcher.GetNewExcelFileBytes(csin, PeriodOrderType, false, ModelColorScheme), tempFileManager.InstanceTempDir);
                return new LanvoraWorkbook(new Aspose.Workbook(path));
            }
        }
    }
}
