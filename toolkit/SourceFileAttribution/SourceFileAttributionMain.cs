/*
 * Finds where cited source-filing values appear in an open workbook, caches them, and highlights
 * those cells. It also answers, for a selected cell, whether a cached source exists, and offers
 * clipboard, browser and support-email actions on a source. Initialize must run first. It picks
 * one of two paths: a Lanvora model, read through named rows and historical periods, or a plain
 * workbook whose cells hold DRAVOVO_CD formulas, resolved through the MDS client and name
 * mappings. Both paths fill one cache keyed by data-source identifier, and record the matching
 * cells in a shared list. AddCellHighlighting and RemoveCellHighlighting later paint those cells
 * and restore their original colours.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using SourceFileAttribution.Constructs;
using static GardaNia.LanvoraNames;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using QuavaNix.Exceptions;
using LandeZo;
using ToolkitUtilities;
using ToolkitUtilities.Constructs;
using ToolkitUtilities.Emailing;
using ToolkitUtilities.MDS;
using ToolkitUtilities.SourceFileAttributionDao;
using XlInterface;
using Color = System.Drawing.Color;
using ExceptionExtentions = System.Diagnostics.ExceptionExtensions;
using FormattedCell = LandeZo.Constructs.FormattedCell;

namespace SourceFileAttribution
{
    public class SourceFileAttributionMain
    {
        private readonly Serilog.ILogger logger;
        private readonly ISourceFileAttributionDao sourceFileAttributionDao;

        /// <summary>
        /// Set only when the Aspose copy parses as a Lanvora model; the Dravovo-formula path leaves
        /// it unset.
        /// </summary>
        private LanvoraWorkbook lanvoraWorkbook;
        /// <summary>
        /// The live workbook behind the Aspose copy; highlighting and reloads go through it.
        /// </summary>
        private IWorkbook interopWorkbook;
        public bool IsLanvoraWorkbook;
        /// <summary>
        /// CheckIfCellHasDataSource reports Loading while this is false; Initialize sets it true on
        /// every exit, including failures.
        /// </summary>
        private bool IsInitialized;
        /// <summary>
        /// Holds an unexpected initialization failure; not-Lanvora and missing-file cases are not
        /// stored here.
        /// </summary>
        public Exception Exception;
        public bool WorkbookHasSources;
        public string WorkbookName { get; set; }
        /// <summary>
        /// True only after the Dravovo path has found at least one formula; this makes it the
        /// switch between the two lookup modes.
        /// </summary>
        public bool WorkbookContainsDravovoFormulas => dravovoFormulaParamsList.Count > 0;
        public string CompanyName { get; set; }

        /// <summary>
        /// Returns null for formula workbooks; otherwise it reads lanvoraWorkbook.Meta, so it needs
        /// a loaded Lanvora model.
        /// </summary>
        public Dictionary<string, object> WorkbookProperties => dravovoFormulaParamsList.Count > 0 ? null : 
                SegmentHelper.PropertyDictWithToolkitSessionId.
                With("CSIN", lanvoraWorkbook.Meta.Csin).
                With("Filename", WorkbookName).
                With("ModelVersion", lanvoraWorkbook.Meta.ModelVersion);

        /// <summary>
        /// Cells matched to a source, queued for highlighting; SaveCellState appends without
        /// checking for repeats.
        /// </summary>
        private readonly List<IRange> cellsWithDataSource = new List<IRange>();
        /// <summary>
        /// Keyed by cell address, each entry keeps the cell's colour from before highlighting so
        /// RemoveCellHighlighting can restore it.
        /// </summary>
        private readonly Dictionary<string, FormattedCell> formattedCellsWithDataSource = new Dictionary<string, FormattedCell>();
        /// <summary>
        /// Maps a section header name or short name to the text in column A of that header's row,
        /// filled lazily by UpdateDataSourceOrderProperty.
        /// </summary>
        private readonly Dictionary<string, string> sectionHeaders = new Dictionary<string, string>();
        private List<DravovoFormulaParams> dravovoFormulaParamsList = new List<DravovoFormulaParams>();
        /// <summary>
        /// Maps the company identifier written in a formula to the CSIN it resolved to;
        /// CheckIfCellHasDataSource treats a missing key as no data source.
        /// </summary>
        private readonly Dictionary<string, string> companyCsins = new Dictionary<string, string>();
        /// <summary>
        /// Name mappings per CSIN, fetched once per company during the formula load and reused by
        /// the cell lookup.
        /// </summary>
        private readonly Dictionary<string, List<NamesMapping>> companyWiseNameMappings = new Dictionary<string, List<NamesMapping>>();

        /// <summary>
        /// Null until one of the load methods runs; each load replaces it with a fresh dictionary.
        /// </summary>
        private Dictionary<string, CachedSourceFileAttributionItem> sourceFileAttributionCache;

        private EmailClient emailClient;

        /// <summary>
        /// Column A holds the row labels, used as metric names and section header text.
        /// </summary>
        private const int ColumnAColumnNumber = 1;

        // Dravovo Formula Support
        private readonly IMDSClient mdsClient;

        public SourceFileAttributionMain(Serilog.ILogger logger, ISourceFileAttributionDao sourceFileAttributionDao, IMDSClient mdsClient)
        {
            this.logger = logger;
            this.sourceFileAttributionDao = sourceFileAttributionDao;
            this.mdsClient = mdsClient;
        }

        /// <summary>
        /// Reports only through fields: IsInitialized, IsLanvoraWorkbook, WorkbookHasSources and
        /// Exception, not through a return value or a thrown exception.
        /// </summary>
        public async Task Initialize(IWorkbook workbook, EmailClient emailClient, string workbookFullName, bool auditSourcesForTfEnabled)
        {
            try
            {
                IsInitialized = false;
                logger.Information("Started loading available SFA data sources for " + workbookFullName + "...");
                WorkbookName = Path.GetFileNameWithoutExtension(workbookFullName);
                interopWorkbook = workbook;
                var asposeWorkbook = GetAsposeWorkbook(workbook);

                // GetAsposeWorkbook returns null only when copying a web-hosted workbook fails;
                // the emailClient is not stored on this early exit.
                if (asposeWorkbook == null)
                {
                    IsLanvoraWorkbook = false;
                    IsInitialized = true;
                    return;
                }

                // With the flag on, a NotLanvoraWorkbookException from the constructor falls back
                // to scanning for Dravovo formulas. If none are found, the cache stays null and
                // IsLanvoraWorkbook keeps its earlier value.
                if (auditSourcesForTfEnabled)
                {
                    try
                    {
                        lanvoraWorkbook = new LanvoraWorkbook(asposeWorkbook);
                        CompanyName = lanvoraWorkbook.Meta.CompanyName;
                        IsLanvoraWorkbook = true;
                        await LoadSourceFileAttributionCache().ConfigureAwait(false);
                    }
                    catch (NotLanvoraWorkbookException)
                    {
                        DravovoFormulaUtils.ExtractDravovoFormulas(asposeWorkbook, ref dravovoFormulaParamsList);

                        if (dravovoFormulaParamsList.Count > 0)
                        {
                            IsLanvoraWorkbook = false;
                            await LoadSourceFileAttributionCacheForFormulas().ConfigureAwait (false);
                        }
                    }
                }
                else
                {
                    // With the flag off, the same exception is caught by the outer handler
                    // instead, which marks the workbook as not Lanvora.
                    lanvoraWorkbook = new LanvoraWorkbook(asposeWorkbook);
                    CompanyName = lanvoraWorkbook.Meta.CompanyName;
                    IsLanvoraWorkbook = true;
                    await LoadSourceFileAttributionCache().ConfigureAwait(false);
                }

                IsInitialized = true;
                logger.Information($"Finished loading SFA data sources for {workbookFullName} with {sourceFileAttributionCache?.Count} entries.");
                this.emailClient = emailClient;
            }
            catch (Exception ex)
            {
                IsInitialized = true;
                if (ex is NotLanvoraWorkbookException)
                {
                    IsLanvoraWorkbook = false;
                    logger.Information("Could not load SFA data sources because workbook is not a Lanvora workbook.");
                    return;
                }

                // A missing file is logged as a blank, unsaved workbook and treated as not
                // Lanvora.
                if (ex is FileNotFoundException)
                {
                    IsLanvoraWorkbook = false;
                    logger.Information("Could not load SFA data sources because workbook is blank.");
                    return;
                }

                // Any other failure still sets IsLanvoraWorkbook, so callers do not report the
                // workbook as non-Lanvora; the caught exception is kept in Exception.
                Exception = ex;
                IsLanvoraWorkbook = true;
                logger.Error(ex, "An unexpected error occured while initializing Audit Sources for " + workbookFullName);
            }
        }

        /// <summary>
        /// Adds one params entry to the shared list for each used cell, on every worksheet, whose
        /// formula text begins with the DRAVOVO_CD prefix.
        /// </summary>
        private void ExtractDravovoFormulas(IWorkbook workbook)
        {
            string preFormula = "=_xldudf_DRAVOVO_CD";
            foreach (var worksheet in workbook.GetWorksheets())
            {
                foreach (IRange cell in worksheet.UsedRange.GetCells())
                {
                    if (cell.HasFormula)
                    {
                        if (cell.Formula.ToString().StartsWith(preFormula))
                        {
                            var formulParams = ExtractDravovoFormulaParams(cell);
                            dravovoFormulaParamsList.Add(formulParams);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses the arguments of the first call in the formula by position. For example,
        /// =_xldudf_DRAVOVO_CD("ABC_X","F","P1","Revenue")*2 is cut at the first ")". The text
        /// after the first "(" is then split on commas, giving company ABC_X, flag F, period P1 and
        /// row name Revenue; with only four arguments, scale falls back to its default.
        /// </summary>
        private DravovoFormulaParams ExtractDravovoFormulaParams(IRange cell)
        {
            var formula = cell.Formula.ToString();
            var firstIdentifierIndex = formula.IndexOf(")");
            var withoutArithmatic = formula.Remove(firstIdentifierIndex);
            var argumentsString = withoutArithmatic.Substring(withoutArithmatic.IndexOf("(") + 1);
            // Splitting on every comma assumes no argument contains one; at least three arguments
            // must exist or the indexing throws.
            var arguments = argumentsString.Split(',');
            var companyIdentifier = arguments[0].Trim().Trim('"'); // remove start quotation stop quotation
            var formulaFlag = arguments[1].Trim().Trim('"');
            var period = arguments[2].Trim().Trim('"');
            var rowName = (arguments.Length > 3) ? arguments[3].Trim().Trim('"') : "";
            var scale = (arguments.Length > 4) ? arguments[4].Trim().Trim('"') : "'"; 
            return new DravovoFormulaParams(cell, companyIdentifier, formulaFlag, period, rowName, scale);
        }

        /// <summary>
        /// Aspose needs a file path. A workbook opened from an https location is first saved as a
        /// copy into a lanvora folder under the temp directory and opened from there; a local
        /// workbook is opened straight from its full name.
        /// </summary>
        private IWorkbook GetAsposeWorkbook(IWorkbook workbook)
        {
            if (workbook.FullName.StartsWith("https://"))
            {
                try
                {
                    string tempDirPath = FileManagement.FileNameUtils.BuildLegalDir(Path.Combine(Path.GetTempPath(), "lanvora"));
                    Directory.CreateDirectory(tempDirPath);
                    string tempFileUri = Path.Combine(tempDirPath, workbook.Name);
                    workbook.SaveCopyAs(tempFileUri);
                    return new Aspose.Workbook(tempFileUri);
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Demystify(), "Could not load SFA data because Aspose.Workbook could not be created from OneDrive workbook.");
                    return null;
                }
            }

            // Failures here are not caught locally, so a missing file reaches Initialize as a
            // FileNotFoundException.
            return new Aspose.Workbook(workbook.FullName);
        }
        /// <summary>
        /// Builds the cache for a Lanvora model by asking the DAO for every source of the model's
        /// CSIN, one historical period at a time. Each source is kept only when its named row
        /// exists and the workbook cell shows the same value.
        /// </summary>
        private async Task LoadSourceFileAttributionCache()
        {
            sourceFileAttributionCache = new Dictionary<string, CachedSourceFileAttributionItem>();
            try
            {
                // Forecast periods are left out, so projected columns never get sources or
                // highlighting.
                List<Period> historicalPeriods = lanvoraWorkbook.Model.ColumnManager.PeriodHeaders.Keys.Where(p => !p.IsForecastPeriod).ToList();

                // Shared across all periods, so the order reflects the period sequence first and
                // DAO result order second.
                int itemOrder = 0;
                foreach (Period period in historicalPeriods)
                {
                    List<SourceFileAttributionItem> dataSource = await sourceFileAttributionDao.GetAllByCsinAndPeriod(lanvoraWorkbook.Meta.Csin, period.ToString());
                    if (dataSource.Any())
                    {
                        foreach (SourceFileAttributionItem searchResult in dataSource)
                        {
                            var cellAndTitle = GetCellAndMetricName(searchResult, period);
                            if (cellAndTitle.Item1 == null)
                            {
                                continue;
                            }

                            // For date cells, the workbook's own value text is copied onto the
                            // item, since the item's numeric value will not read as a date.
                            if (cellAndTitle.Item1.Value?.GetType() == typeof(DateTime))
                            {
                                searchResult.ValueInCurrencyOrDateFormat = cellAndTitle.Item1.Value.ToString();
                            }

                            // The cell is queued for highlighting before the duplicate check, so a
                            // cell can be queued even when its item is dropped below.
                            SaveCellState(cellAndTitle.Item1);
                            lanvoraWorkbook.Model.ColumnManager.PeriodHeaders.Keys.First(periodItem => periodItem.Identifier == searchResult.Period);
                            var sfaItem = new CachedSourceFileAttributionItem(searchResult, CompanyName,
                                cellAndTitle.Item2, itemOrder++, period);

                            // The first item for a given identifier wins; later duplicates are
                            // skipped without replacing it.
                            if (sourceFileAttributionCache.ContainsKey(sfaItem.DataSourceIdentifier))
                            {
                                continue;
                            }

                            sourceFileAttributionCache.Add(sfaItem.DataSourceIdentifier, sfaItem);
                        }
                    }
                }

                if (sourceFileAttributionCache.Count > 0)
                {
                    WorkbookHasSources = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Demystify(), "An error occured while populating SFA cache");
            }
        }

        /// <summary>
        /// Builds the cache for formula workbooks. Each distinct company identifier is resolved to
        /// an MDS company, its name mappings are loaded, and the DAO is queried for each period its
        /// formulas use. Sources are kept whose z_ name and period match a formula's row name and
        /// period.
        /// </summary>
        private async Task LoadSourceFileAttributionCacheForFormulas()
        {
            sourceFileAttributionCache = new Dictionary<string, CachedSourceFileAttributionItem>();
            try
            {
                // Only formulas with an empty Calculation take part; the rest are removed from the
                // shared list, so the cell lookup no longer sees them either.
                dravovoFormulaParamsList.RemoveAll(f => !string.IsNullOrEmpty(f.Calculation));

                List<string> formulaCompanyIds = dravovoFormulaParamsList.Select(f => f.CompanyIdentifier).Distinct().ToList();
                Dictionary<string, HashSet<string>> periodsForCompanies = new Dictionary<string, HashSet<string>>();

                var cseries = await mdsClient.GetAllCompaniesEquityModelSeries();

                // With no company series the method returns before any company is processed,
                // leaving an empty cache.
                if (cseries.Count() == 0)
                {
                    return;
                }
                

                foreach (var companyIdentifier in formulaCompanyIds)
                {
                    var companyCsin = string.Empty;

                    ToolkitUtilities.MDS.EquityModelSeries cfsCompany = null;

                    // An identifier containing an underscore is matched against the company's
                    // Lanvora ticker; any other identifier is matched against the CSIN of its
                    // latest equity model.
                    if (companyIdentifier.Contains("_"))
                    {
                        cfsCompany = cseries.FirstOrDefault(r => r.Company.Tickers.Lanvora == companyIdentifier);
                    }
                    else
                    {
                        cfsCompany = cseries.FirstOrDefault(r => r.LatestEquityModel?.SeriesCsin.Csin == companyIdentifier);
                    }

                    if (cfsCompany == null)
                    {
                        continue;
                    }

                    companyCsin = cfsCompany.LatestEquityModel.SeriesCsin.Csin;
                    if (!companyCsins.ContainsKey(companyIdentifier))
                    {
                        companyCsins.Add(companyIdentifier, companyCsin);
                    }

                    var modelVersion = cfsCompany.LatestEquityModel.ModelVersion.Name;
                    var companyName = cfsCompany.Company.Name;


                    // Reset for each company, so Order values restart at zero per company.
                    var itemOrder = 0;

                    var mappings = await mdsClient.GetNameMappings(companyCsin);

                    if (!companyWiseNameMappings.ContainsKey(companyCsin))
                    {
                        companyWiseNameMappings.Add(companyCsin, mappings);
                    }

                    var companyFormulas = dravovoFormulaParamsList.Where(f => f.CompanyIdentifier == companyIdentifier);
                    var periodsInFormulasOfCompany = companyFormulas.Select(f => f.Period).Distinct();
                    foreach (var period in periodsInFormulasOfCompany)
                    {
                        if (periodsForCompanies.ContainsKey(companyCsin))
                        {
                            periodsForCompanies[companyCsin].Add(period);
                        }
                        else
                        {
                            periodsForCompanies.Add(companyCsin, new HashSet<string> { period });
                        }
                        
                        List<SourceFileAttributionItem> dataSource = await sourceFileAttributionDao.GetAllByCsinAndPeriod(companyCsin, period.ToString());

                        var namesInEachFormulaRowName = companyFormulas.Select(f => f.RowName).Distinct();
                        var zNamesForFormulaRowName = new Dictionary<string, List<string>>();
                        foreach (var nameInFormula in namesInEachFormulaRowName)
                        {
                            // The first mapping group holding the formula's row name, compared
                            // without case, supplies that group's names starting with "z_". A row
                            // name with no group gets an empty list, so it matches nothing.
                            var matchingNames = mappings.Select(m => m.Names).FirstOrDefault(m => m.Any(name => name.ToLower().Equals(nameInFormula.ToLower())))?.Where(x => x.StartsWith("z_")).ToList() ?? new List<string>();
                            if (!zNamesForFormulaRowName.ContainsKey(nameInFormula))
                            {
                                zNamesForFormulaRowName.Add(nameInFormula, matchingNames);
                            }
                        }


                        // A source is kept when at least one formula of this company has the
                        // source's z_ name among its mapped names and the same period.
                        var matchingDataSources = dataSource.Where(s => companyFormulas.Any(f => zNamesForFormulaRowName[f.RowName].Contains(s.ZName) && f.Period == s.Period));
                        foreach (SourceFileAttributionItem item in matchingDataSources)
                        {
                            string formula = "";
                            // Every formula cell matching the source is queued for highlighting;
                            // the citation keeps the formula text of the last one visited.
                            foreach (var f in companyFormulas.Where(f => zNamesForFormulaRowName[f.RowName].Contains(item.ZName) && f.Period == item.Period.ToString()))
                            {
                                SaveCellState(f.FormulaCell);
                                formula = f.FormulaCell.Formula.ToString();
                            }

                            // The metric name is the description of the first mapping group
                            // containing the source's z_ name.
                            var metricName = mappings.Where(x => x.Names.Contains(item.ZName)).FirstOrDefault().Description;
                            var sfaItem = new CachedSourceFileAttributionItem(item, companyName,
                                 metricName, itemOrder++, new Period(item.Period), formula, cfsCompany.Company.Tickers.Lanvora);
                            // As in the model path, the first item per identifier is kept and
                            // later duplicates are ignored.
                            if (!sourceFileAttributionCache.ContainsKey(sfaItem.DataSourceIdentifier))
                            {
                                sourceFileAttributionCache.Add(sfaItem.DataSourceIdentifier, sfaItem);
                            }
                        }
                    }
                }

                if (sourceFileAttributionCache.Count > 0)
                {
                    WorkbookHasSources = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Demystify(), "An error occured while populating SFA cache for Dravovo formulas");
            }
        }

        /// <summary>
        /// Re-reads the live workbook, so rows moved since loading are reflected. For each cached
        /// source it re-finds the named row and period, updates the item's period and section
        /// header, queues the cell again, and sets Order to the row number. Sources whose name or
        /// period no longer exists keep their previous values.
        /// </summary>
        public void UpdateDataSourceOrderProperty()
        {
            // The highlight queue is rebuilt from scratch here; formattedCellsWithDataSource is
            // not touched, so cells already painted stay recorded.
            cellsWithDataSource.Clear();
            lanvoraWorkbook = new LanvoraWorkbook(GetAsposeWorkbook(interopWorkbook));
            CompanyName = lanvoraWorkbook.Meta.CompanyName;

            var sectionHeaderUpdater = new SectionHeaderUpdater();
            // The rows-to-section-header map is computed once per call and shared by every source
            // below.
            var sectionHeaderRows = sectionHeaderUpdater.GetSectionHeadersForRows(lanvoraWorkbook.Model, true);

            var periods = lanvoraWorkbook.Model.ColumnManager.PeriodHeaders.Keys;
            foreach (var source in sourceFileAttributionCache.Values)
            {
                var nameInWb = lanvoraWorkbook.NamesManager.GetName(source.ZName);
                var periodInWb = periods.FirstOrDefault(periodItem => periodItem.Identifier == source.period.Identifier);
                if (nameInWb?.RefersToRange == null || periodInWb == null)
                {
                    continue;
                }

                source.period = periodInWb;
                var cell = source.period.GetRowCell(nameInWb.RefersToRange.Row);
                if (sectionHeaderRows.TryGetValue(nameInWb.RefersToRange.Row, out SectionHeader sectionHeaderName))
                {
                    // A header's full name is preferred; its short name is used only when the name
                    // is blank.
                    var sectionHeaderIdentifier = string.IsNullOrWhiteSpace(sectionHeaderName.Name) ? sectionHeaderName.ShortName : sectionHeaderName.Name;
                    if (string.IsNullOrEmpty(sectionHeaderIdentifier))
                    {
                        // A header with neither name, or, further down, with no workbook name,
                        // makes the loop skip the rest of this source, so its cell is not requeued
                        // and its Order is not updated.
                        continue;
                    }

                    if (!sectionHeaders.ContainsKey(sectionHeaderIdentifier))
                    {
                        var sectionHeaderInWb = lanvoraWorkbook.NamesManager.GetName(sectionHeaderIdentifier);
                        if (sectionHeaderInWb == null)
                        {
                            continue;
                        }

                        var sectionHeaderRow = sectionHeaderInWb.RefersToRange.Worksheet.GetCell(sectionHeaderInWb.RefersToRange.Row, ColumnAColumnNumber);
                        var sectionHeader = sectionHeaderRow.Value.ToString();
                        // The header text comes from column A of the header's row and is cached by
                        // identifier for later sources under the same header.
                        sectionHeaders[sectionHeaderIdentifier] = sectionHeader;
                    }
                    
                    source.SectionHeader = sectionHeaders[sectionHeaderIdentifier];
                }

                SaveCellState(cell);
                source.Order = nameInWb.RefersToRange.Row;
            }
        }

        /// <summary>
        /// Sorted using the cached item type's own comparison; the cache must already be loaded.
        /// </summary>
        public List<CachedSourceFileAttributionItem> GetAllDataSources()
        {
            var cachedSources = sourceFileAttributionCache.Values?.ToList();
            cachedSources.Sort();
            return cachedSources;
        }

        /// <summary>
        /// Uses the dictionary indexer, so an unknown identifier throws KeyNotFoundException rather
        /// than returning null.
        /// </summary>
        public CachedSourceFileAttributionItem GetDataSourceFromCache(string identifier)
        {
            return sourceFileAttributionCache[identifier];
        }
        
        public void CopyCitationToClipboardByIdentifier(string identifier)
        {
            var source = GetDataSourceFromCache(identifier);
            CopyCitationToClipboard(source);
        }

        /// <summary>
        /// The citation is one line of metric, period and model value, then the filing URL on a
        /// second line.
        /// </summary>
        public void CopyCitationToClipboard(CachedSourceFileAttributionItem cellData)
        {
            Clipboard.SetText($"{cellData.MetricName} - {cellData.Period}: {cellData.ModelValue}\n{cellData.FilingURL}");
        }

        public void OpenValueUrlInBrowserByIdentifier(string identifier)
        {
            var source = GetDataSourceFromCache(identifier);
            OpenValueUrlInBrowser(source);
        }
        /// <summary>
        /// Shell execution hands the URL to the system's default handler, normally a browser.
        /// </summary>
        public void OpenValueUrlInBrowser(CachedSourceFileAttributionItem cellData)
        {
            Process.Start(new ProcessStartInfo(cellData.ValueURL) { UseShellExecute = true });
        }

        
        /// <summary>
        /// Checks run in order, and the first failure decides the result: still loading,
        /// unsupported workbook, more than one cell, or a non-numeric value. After that, the
        /// workbook's mode decides how the lookup key is formed.
        /// </summary>
        public CellDataSourceResult CheckIfCellHasDataSource(IRange cell)
        {
            if (!IsInitialized)
            {
                return new CellDataSourceResult(DataSourceCheckResult.Loading, null);
            }
            if (!IsLanvoraWorkbook && !WorkbookContainsDravovoFormulas)
            {
                return new CellDataSourceResult(DataSourceCheckResult.Failed_NotLanvoraWorkbook, null);
            }

            if (cell.Count != 1)
            {
                return new CellDataSourceResult(DataSourceCheckResult.Failed_MultipleCellsSelected, null);
            }

            if (cell.Value == null || !double.TryParse(cell.Value.ToString(), out double cellValue))
            {
                return new CellDataSourceResult(DataSourceCheckResult.Failed_NotNumericValue, null);
            }

            string period = string.Empty;
            string zName = string.Empty;
            // Model path: the identifier is built from the cell's period string, the
            // company-specific row name and the cell value, the same parts a cached item uses for
            // its key.
            if (!WorkbookContainsDravovoFormulas)
            {
                var parentStandardWorksheet = lanvoraWorkbook.GetStandardWorksheetByRange(cell);
                if (parentStandardWorksheet == null)
                {
                    return new CellDataSourceResult(DataSourceCheckResult.Failed_NotStandardWorksheet, null);
                }

                var rowNameForKeyWord = parentStandardWorksheet.WorksheetNamesManager.GetRowNamesByRow(cell.Row);
                zName = rowNameForKeyWord?.CompanySpecific?.Identifier;
                if (zName == null)
                {
                    return new CellDataSourceResult(DataSourceCheckResult.Failed_InvalidRowName, null);
                }

                Period selectedCellPeriod = parentStandardWorksheet.ColumnManager.GetPeriodByColumnNumber(cell.Column);
                period = selectedCellPeriod?.PeriodString;
                // Forecast columns are rejected just as they are excluded during loading, so they
                // cannot match.
                if (period == null || selectedCellPeriod.IsForecastPeriod)
                {
                    return new CellDataSourceResult(DataSourceCheckResult.Failed_InvalidPeriod, null);
                }

                string sfaItemIdentifier = CachedSourceFileAttributionItem.GetDataSourceIdentifier(period, zName, cellValue);
                if (sourceFileAttributionCache.ContainsKey(sfaItemIdentifier))
                {
                    return new CellDataSourceResult(DataSourceCheckResult.Success,
                        GetDataSourceFromCache(sfaItemIdentifier).DataSourceIdentifier);
                }
            }
            else
            {
                // Formula path: the selected cell must be one of the collected formula cells,
                // compared by the same address form used as the highlight key. Any other cell is
                // reported as an invalid period.
                var formulaCell = dravovoFormulaParamsList.FirstOrDefault(p => p.FormulaCell.GetAddress(true, true, false, false) == cell.GetAddress(true, true, false,false));
                if (formulaCell == null)
                {
                    return new CellDataSourceResult(DataSourceCheckResult.Failed_InvalidPeriod, null);
                }

                period = formulaCell.Period;
                zName = formulaCell.RowName;

                var companyId = formulaCell.CompanyIdentifier;
                if (!companyCsins.TryGetValue(companyId, out var csin))
                {
                    return new CellDataSourceResult(DataSourceCheckResult.Failed_NoDataSource, null);
                }

                // Row names resolve to z_ names exactly as during loading; the CSIN found above is
                // always a key here, because both dictionaries are filled together.
                var validzNames = companyWiseNameMappings[csin].Select(m => m.Names).FirstOrDefault(m => m.Any(name => name.ToLower().Equals(zName.ToLower())))?.Where(x => x.StartsWith("z_")) ?? Enumerable.Empty<string>();
                if (validzNames.Count() == 0)
                {
                    return new CellDataSourceResult(DataSourceCheckResult.Failed_InvalidRowName, null);
                }

                // The cell value is divided by each scale factor, as an int, so a scaled display
                // can still match the unscaled source value. For a factor of 1000, a cell showing
                // 2500000 is looked up as 2500. Factors form the outer loop, and the first hit
                // returns.
                foreach (var factor in ScaleConstants.ScaleTransformationFactors.Select(factor => cellValue / (int)factor))
                {
                    foreach (var validzName in validzNames)
                    {
                        string sfaItemIdentifier = CachedSourceFileAttributionItem.GetDataSourceIdentifier(period, validzName, factor);
                        if (sourceFileAttributionCache.ContainsKey(sfaItemIdentifier))
                            return new CellDataSourceResult(DataSourceCheckResult.Success, GetDataSourceFromCache(sfaItemIdentifier).DataSourceIdentifier);
                    }
                }
            }            


            return new CellDataSourceResult(DataSourceCheckResult.Failed_NoDataSource, null);
        }

        /// <summary>
        /// Builds a prefilled support request from the cell's row name, period and value. It
        /// assumes the cell sits on a standard worksheet in a named row with a period column.
        /// </summary>
        public void ContactSupportWithData(IRange cell)
        {
            var parentStandardWorksheet = lanvoraWorkbook.GetStandardWorksheetByRange(cell);
            var rowName = parentStandardWorksheet.WorksheetNamesManager.GetRowNamesByRow(cell.Row).CompanySpecific.Identifier;
            Period selectedCellPeriod = parentStandardWorksheet.ColumnManager.GetPeriodByColumnNumber(cell.Column);
            var text = $"[Audit Sources Request]{Environment.NewLine}{Environment.NewLine} Hi, I'm interested in the source of {rowName} - {selectedCellPeriod.PeriodString} : {cell.Value}\n";
            ContactSupport(text);
        }

        /// <summary>
        /// Opens the contact form tied to the workbook's full name, adding the message only when
        /// one is given.
        /// </summary>
        public void ContactSupport(string message = null)
        {
            var email = new ContactForm(emailClient, lanvoraWorkbook.Workbook.FullName, logger);
            if (message != null)
            {
                email.AddMessage(message);
            }

            email.Show();
        }

        /// <summary>
        /// Returns the workbook cell in the given period's column on the source's named row, along
        /// with the row label from column A. It returns a pair of nulls when the name is missing,
        /// the values differ or any step throws.
        /// </summary>
        private (IRange, string) GetCellAndMetricName(SourceFileAttributionItem source, Period period)
        {
            try
            {
                var name = lanvoraWorkbook.NamesManager.GetName(source.ZName);

                if (name == null || name.RefersToRange == null)
                {
                    return (null, null);
                }

                var cell = period.GetRowCell(name.RefersToRange.Row);
                
                if (!CheckIfSfaValueMatchesWorkbookValue(source, cell))
                {
                    return (null, null);
                }

                var nameCell = name.RefersToRange.Worksheet.GetCell(name.RefersToRange.Row, ColumnAColumnNumber);
                var nameValue = nameCell.Value.ToString();

                return (cell, nameValue);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Demystify(), $"Failed to get cell for {source.ZName}, {period}");
                return (null, null);
            }
        }

        /// <summary>
        /// A null cell is ignored, so callers can pass lookup results straight in.
        /// </summary>
        private void SaveCellState(IRange cell)
        {
            if (cell == null)
            {
                return;
            }

            cellsWithDataSource.Add(cell);
        }

        /// <summary>
        /// Paints each queued cell not yet recorded. The original interior colour is stored first,
        /// keyed by address, so removal can restore it. Screen updating is off for the whole pass.
        /// </summary>
        public void AddCellHighlighting()
        {
            interopWorkbook.Application.TurnUpdatingOff();
            var sfaColor = Color.FromArgb(254, 248, 196);
            // Equal counts are taken to mean nothing new is queued, so the method restores
            // updating and returns at once.
            if (cellsWithDataSource.Count == formattedCellsWithDataSource.Count)
            {
                interopWorkbook.Application.TurnUpdatingOn();
                return;
            }

            var unformattedCells = cellsWithDataSource
                .Where(cell => !formattedCellsWithDataSource.ContainsKey(cell.GetAddress(true, true, false,false)));

            foreach (var unformattedCell in unformattedCells)
            {
                // Queued cells may come from the Aspose copy, so the matching live cell is found
                // by sheet name, row and column before it is changed.
                var workbookCell = interopWorkbook
                    .GetWorksheet(unformattedCell.Worksheet.Name)
                    .GetCell(unformattedCell.Row, unformattedCell.Column);
                var formatted = new FormattedCell(workbookCell.GetAddress(true, true, false, false),
                    workbookCell.Row, workbookCell.Column, workbookCell.InteriorColor,
                    workbookCell.Worksheet.Name);
                formattedCellsWithDataSource.Add(workbookCell.GetAddress(true, true, false, false), formatted);
                workbookCell.InteriorColor = sfaColor;
            }

            interopWorkbook.Application.TurnUpdatingOn();
        }

        /// <summary>
        /// Restores every recorded cell's original colour, making up to three full passes. The
        /// records are cleared only after a pass succeeds, so after three failures they remain for
        /// a later call.
        /// </summary>
        public void RemoveCellHighlighting()
        {
            if (formattedCellsWithDataSource.Count == 0)
            {
                logger.Information("No cell highlighting to remove for " + WorkbookName + ".");
                return;
            }

            logger.Information("Removing cell highlighting for " + WorkbookName + ".");
            interopWorkbook.Application.TurnUpdatingOff();
            const int maxRetries = 3;
            var attempt = 0;
            while (attempt < maxRetries)
            {
                try
                {
                    foreach (var workbookCell in formattedCellsWithDataSource)
                    {
                        var workbookCellFormat = workbookCell.Value;
                        interopWorkbook.GetWorksheet(workbookCellFormat.WorksheetName).GetCell(workbookCellFormat.Row, workbookCellFormat.Column)
                            .InteriorColor = workbookCellFormat.InteriorColor;
                    }

                    formattedCellsWithDataSource.Clear();
                    break;
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Demystify(), $"Unable to remove SFA highlights after {attempt} retries");
                    attempt++;
                }
            }

            interopWorkbook.Application.TurnUpdatingOn();
        }

        /// <summary>
        /// Compares values at three decimals: a source value of 12.34567 rounds to 12.346 and
        /// matches a cell holding 12.3456. An empty cell matches only when the rounded source value
        /// is 0, for example 0.0004. Date cells are compared as text, and non-numeric text never
        /// matches.
        /// </summary>
        private bool CheckIfSfaValueMatchesWorkbookValue(SourceFileAttributionItem source, IRange cell)
        {
            var rounded = Math.Round(source.ModelValue, 3);
            var cellValue = cell.Value?.ToString();
            var typeOfObject = cell.Value?.GetType();
            if (string.IsNullOrEmpty(cellValue))
            {
                return rounded == 0;
            }

            if (typeOfObject == typeof(DateTime))
            {
                return cell.ValueInCurrencyOrDateFormat.ToString() == source.ModelValue.ToString();
                
            }

            if (double.TryParse(cellValue, out double doubleValue))
            {
                return Math.Round(doubleValue, 3) == rounded;
            }

            return false;
        }
    }
    
}
