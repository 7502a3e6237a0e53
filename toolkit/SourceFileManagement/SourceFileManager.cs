/*
 * Keeps per-period lists of source files for one workbook and searches those files for a given
 * number. A period identifier is first normalized by GetFilingsFiscalPeriod: while the period is
 * the last subperiod of its parent, it is replaced by that parent. AddSourceFileToCaches fills
 * three dictionaries keyed by period string. GetRelevantPeriodSourceFiles picks one dictionary by
 * PeriodSearchOptions and returns its list for the normalized period. GetMatchingValues flattens
 * each listed file's GetValues results. Instances built through the protected constructors have no
 * workbook, so the workbook-dependent members need overriding there.
 */
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using SourceFileManagement.SourceFiles;
using ToolkitUtilities.Logging;
using Serilog;
using ResearchUtilities.MiscUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace SourceFileManagement
{
    public class SourceFileManager
    {
        /// <summary>
        /// Used as the save folder when the constructor receives a null saveToFolderPath.
        /// </summary>
        public static readonly string DefaultSourceFileFolderPath = Utilities.DefaultSourceFileFolderPath;

        private readonly LanvoraWorkbook lanvoraWorkbook;
        private readonly string saveToFolderPath;
        /// <summary>
        /// Holds the inverse of the constructor's disableHtmlSourceFile argument.
        /// </summary>
        private readonly bool enableHtmlSourceFile;
        private readonly bool disableTxtSourceFile;
        public bool PreventS3Downloads { get; set; }
        /// <summary>
        /// Null until IsUsModel is first read; afterwards holds the computed answer.
        /// </summary>
        private bool? isUsModel;
        public bool IsUsModel
        {
            get
            {
                // Answers from the stored value after the first read, so a later ticker change on
                // the workbook is not picked up.
                if (isUsModel != null)
                {
                    return (bool)isUsModel;
                }

                isUsModel = Utilities.IsUsBloombergTicker(lanvoraWorkbook.Meta.Tickers.Bloomberg);
                return (bool)isUsModel;
            }
        }

        /// <summary>
        /// Casts the workbook model to StandardWorksheet, so another model type throws
        /// InvalidCastException. An identifier the column manager cannot resolve is returned
        /// unchanged.
        /// </summary>
        public static string GetFilingsFiscalPeriod(LanvoraWorkbook lanvoraWorkbook, string periodIdentifier)
        {
            var standardModel = (QuavaNix.Construct.StandardWorksheet)lanvoraWorkbook.Model;
            var period = standardModel.ColumnManager.GetPeriodByIdentifierString(periodIdentifier);
            if (period is null)
            {
                return periodIdentifier;
            }

            // Repeats because the parent may itself be the last subperiod of its own parent. The
            // loop stops at a period that is not last among its siblings, or at one without a
            // parent.
            while (IsLastSubPeriod(period))
            {
                period = period.ParentPeriod;
            }

            return period.PeriodString;
        }

        /// <summary>
        /// True only when the period has a parent and is the same object as that parent's final
        /// subperiod.
        /// </summary>
        private static bool IsLastSubPeriod(Period period)
        {
            return period.ParentPeriod != null && period == period.ParentPeriod.SubPeriods.Last();
        }

        public Dictionary<string, bool>? PeriodBamSecFilingExistence { get; set; }
        /// <summary>
        /// All three caches map a period string to a list of source files; which list a file joins
        /// depends on its original and secondary periods.
        /// </summary>
        private readonly Dictionary<string, List<SourceFile>> RelevantPeriodSourceFilesCache = new();
        private readonly Dictionary<string, List<SourceFile>> PrimaryPeriodSourceFilesCache = new();
        private readonly Dictionary<string, List<SourceFile>> SecondaryPeriodSourceFilesCache = new();

        public readonly HashSet<string> DownloadsForPeriodsAttempted = new();

        /// <summary>
        /// Grows only through AddSourceFileToCaches, which skips files already present.
        /// </summary>
        public List<SourceFile>? AvailableSourceFiles { get; private set; } = new();

        /// <summary>
        /// A null logger becomes a silent logger. The cache folder is the save folder combined with
        /// the workbook's Csin.
        /// </summary>
        public SourceFileManager(LanvoraWorkbook lanvoraWorkbook, ILogger logger, string? saveToFolderPath = null, bool disableHtmlSourceFile = false, bool disableTxtSourceFile = false)
        {
            Logger = logger ?? SerilogHelpers.CreateSilentLogger();
            this.lanvoraWorkbook = lanvoraWorkbook;
            this.saveToFolderPath = saveToFolderPath ?? DefaultSourceFileFolderPath;
            enableHtmlSourceFile = !disableHtmlSourceFile;
            this.disableTxtSourceFile = disableTxtSourceFile;
            CsinFolderPathForSourceFileCache = Path.Combine(this.saveToFolderPath, lanvoraWorkbook.Meta.Csin);
        }

        /// <summary>
        /// Sets only the logger, leaving the workbook and folder paths null.
        /// </summary>
        protected SourceFileManager(ILogger logger)
        {
            Logger = logger ?? SerilogHelpers.CreateSilentLogger();
        }

        /// <summary>
        /// The cast selects the logger constructor, so a silent logger is created.
        /// </summary>
        protected SourceFileManager() : this((ILogger)null)
        {
        }

        /// <summary>
        /// Init-only, so a subclass or object initializer can supply it when the protected
        /// constructors leave it unset.
        /// </summary>
        public string CsinFolderPathForSourceFileCache { get; init; }

        protected ILogger Logger { get; }

        /// <summary>
        /// Runs the single-value search for each (value, weight) pair and tags every distinct match
        /// with that pair's weight. Distinct applies per search value, so a table value found for
        /// two search values appears twice. The file list is the de-duplicated union. The Select is
        /// deferred and enumerated by both SelectMany calls, so each search runs twice.
        /// </summary>
        public (List<(SourceFileTableValue, int)>, List<SourceFile>) GetMatchingValues(string period, IEnumerable<(double, int)> searchValuesAndWeight, PeriodSearchOptions periodSearchOption = PeriodSearchOptions.AllRelevant)
        {
            var values = searchValuesAndWeight
                .Select((sv) =>
                {
                    var (matchingValues, matchingSourceFiles) = GetMatchingValues(period, sv.Item1, periodSearchOption);
                    return ((matchingValues, sv.Item2), matchingSourceFiles);
                });

            return (
                values
                    .SelectMany((v) => v.Item1.matchingValues?.Distinct().Select((sftv) => (sftv, v.Item1.Item2)))
                    .ToList(),
                values
                    .SelectMany((v) => v.matchingSourceFiles)
                    .Distinct()
                    .ToList()
            );
        }

        /// <summary>
        /// The returned file list is the cached list itself, not a copy.
        /// </summary>
        public virtual (List<SourceFileTableValue>? matchingValues, List<SourceFile> matchingSourceFiles) GetMatchingValues(string period, double searchValue, PeriodSearchOptions periodSearchOption = PeriodSearchOptions.AllRelevant)
        {
            period = GetFilingsFiscalPeriod(lanvoraWorkbook, period);
            var relevantSourceFiles = GetRelevantPeriodSourceFiles(period, periodSearchOption);

            return (
                relevantSourceFiles
                    .SelectMany((sf) =>
                    {
                        return sf.GetValues(searchValue);
                    })
                    .ToList(),
                (relevantSourceFiles)
            );
        }

        /// <summary>
        /// An unknown period gets an empty list stored in the cache. Files added later under that
        /// key are appended to the same list object, so callers holding it see them.
        /// </summary>
        public virtual List<SourceFile> GetRelevantPeriodSourceFiles(string period, PeriodSearchOptions periodSearchOption = PeriodSearchOptions.AllRelevant)
        {
            var sourceFilesCache = GetRelevantPeriodSourceFileCache(periodSearchOption);
            var filingsFiscalPeriod = GetFilingsFiscalPeriod(lanvoraWorkbook, period);
            if (!sourceFilesCache.ContainsKey(filingsFiscalPeriod))
            {
                sourceFilesCache.Add(filingsFiscalPeriod, new List<SourceFile>());
            }
            return sourceFilesCache[filingsFiscalPeriod];
        }

        /// <summary>
        /// Primary selects files keyed by their original period. Secondary selects files keyed by a
        /// secondary period that differs from the original. AllRelevant selects both.
        /// </summary>
        public enum PeriodSearchOptions
        {
            Primary,
            Secondary,
            AllRelevant
        }

        private Dictionary<string, List<SourceFile>> GetRelevantPeriodSourceFileCache(PeriodSearchOptions periodSearchOption)
        {
            switch (periodSearchOption)
            {
                case PeriodSearchOptions.Primary:
                    return PrimaryPeriodSourceFilesCache;
                case PeriodSearchOptions.Secondary:
                    return SecondaryPeriodSourceFilesCache;
                case PeriodSearchOptions.AllRelevant:
                    return RelevantPeriodSourceFilesCache;
                default:
                    // Reached only for an integer cast to the enum outside its three named values.
                    throw new ArgumentException("PeriodSearchOption option was not an expected type.");
            }
        }

        /// <summary>
        /// The file lists in the caches are not de-duplicated, so adding the same file twice puts
        /// it twice in every list it belongs to.
        /// </summary>
        protected void AddSourceFileToCaches(SourceFile sourceFile)
        {
            if (!AvailableSourceFiles.Contains(sourceFile))
            {
                AvailableSourceFiles.Add(sourceFile);
            }

            if (!PrimaryPeriodSourceFilesCache.ContainsKey(sourceFile.OriginalFilePeriod))
            {
                PrimaryPeriodSourceFilesCache.Add(sourceFile.OriginalFilePeriod, new List<SourceFile> { sourceFile });
            }
            else
            {
                PrimaryPeriodSourceFilesCache[sourceFile.OriginalFilePeriod].Add(sourceFile);
            }

            if (!RelevantPeriodSourceFilesCache.ContainsKey(sourceFile.OriginalFilePeriod))
            {
                RelevantPeriodSourceFilesCache.Add(sourceFile.OriginalFilePeriod, new List<SourceFile> { sourceFile });
            }
            else
            {
                RelevantPeriodSourceFilesCache[sourceFile.OriginalFilePeriod].Add(sourceFile);
            }
            // The AllRelevant entry is added for every secondary period, including one equal to
            // the original period. The Secondary entry skips that case.
            foreach (var otherPeriod in sourceFile.SecondaryPeriods)
            {
                if (otherPeriod != sourceFile.OriginalFilePeriod)
                {
                    if (!SecondaryPeriodSourceFilesCache.ContainsKey(otherPeriod))
                    {
                        SecondaryPeriodSourceFilesCache.Add(otherPeriod, new List<SourceFile> { sourceFile });
                    }
                    else
                    {
                        SecondaryPeriodSourceFilesCache[otherPeriod].Add(sourceFile);
                    }
                }

                if (!RelevantPeriodSourceFilesCache.ContainsKey(otherPeriod))
                {
                    RelevantPeriodSourceFilesCache.Add(otherPeriod, new List<SourceFile> { sourceFile });
                }
                else
                {
                    RelevantPeriodSourceFilesCache[otherPeriod].Add(sourceFile);
                }
            }
        }
    }
}
