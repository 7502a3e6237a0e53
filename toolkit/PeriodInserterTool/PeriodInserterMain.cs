/*
 * Drives period insertion for one workbook. InsertPeriods checks that the standard worksheets
 * share the Model worksheet's periods, then clones the workbook. On the clone it relinks Summary
 * Page headers and names custom rows, then inserts annual columns followed by subyear columns. It
 * then trims blank cells on each standard worksheet that is present. The clone is kept in
 * resultWorkbook, which SaveAndOpenWorkbook later saves under a timestamped name and opens, so
 * InsertPeriods has to run first. The requested target years are reported through the logger and,
 * when a user profile is present, as a tracking event.
 */
using GardaNia.Constants;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using QuavaNix.RelationalTranslating;
using QuavaNix.RelationalTranslating.Constructs;
using FileManagement;
using MdsRequests.Auth.App;
using PeriodInserterTool.Inserters;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ToolkitUtilities;
using ToolkitUtilities.AddinCommunication;
using ToolkitUtilities.Segment;
using Updater;
using XlInterface;

namespace PeriodInserterTool
{
    public class PeriodInserterMain
    {
        /// <summary>
        /// Assigned only by InsertPeriods and null until then, so SaveAndOpenWorkbook depends on an
        /// earlier InsertPeriods call.
        /// </summary>
        private LanvoraWorkbook resultWorkbook;

        private readonly ILogger logger;
        private readonly MdsRequests.Auth.App.UserProfile userProfile;

        /// <summary>
        /// Composite format used on DateTime.Now for the saved file's suffix: year-month-day, then
        /// hours followed by 'h' and minutes followed by 'm'.
        /// </summary>
        protected const string DateTimeFormat = @"{0:yyyy}-{0:MM}-{0:dd} {0:hh}h{0:mm}m";

        /// <summary>
        /// Copies of the caller's targets, stored before the annual target is auto-adjusted, so the
        /// log and tracking event report the values as requested rather than the adjusted one.
        /// </summary>
        private int? targetYearForSubyears;
        private int? targetYearsForAnnuals;

        public LanvoraWorkbook OriginalWorkbook { get; }

        public PeriodInserterMain(IWorkbook workbook, ILogger logger, UserProfile userProfile)
        {
            // Wraps the caller's workbook; InsertPeriods wraps the same underlying IWorkbook again
            // and clones it, so this wrapper's periods stay those of the unmodified model.
            OriginalWorkbook = new LanvoraWorkbook(workbook);
            this.logger = logger;
            this.userProfile = userProfile;
        }

        /// <summary>
        /// At least one target year is required. When temporarilyRevertWorksheetNames is set, the
        /// source workbook is switched to original worksheet names, and only the result is switched
        /// back to custom names after insertion. Both inserters read from the pre-fix workbook and
        /// write to the clone.
        /// </summary>
        public LanvoraWorkbook InsertPeriods(int? targetYearForSubyears, int? targetYearsForAnnuals, bool temporarilyRevertWorksheetNames = false, bool autoAdjustYearTillToAnnual = true)
        {
            if (!targetYearsForAnnuals.HasValue && !targetYearForSubyears.HasValue)
            {
                throw new ArgumentException("Target years for both subyears and fiscal years are null.");
            }

            IWorkbook workbook = OriginalWorkbook.Workbook;

            if (temporarilyRevertWorksheetNames)
            {
                WorksheetNameMapper.ChangeToOriginalWorksheetNames(workbook);
            }

            // A fresh wrapper is created after any renaming, so the metadata helper sees the
            // worksheet names currently in effect.
            LanvoraWorkbook preFixedWorkbook = new LanvoraWorkbook(workbook);
            WorkbookMetadataHelper metadataHelper = new WorkbookMetadataHelper(preFixedWorkbook);

            // Check if all worksheets have the same period
            WorkbookValidator.CheckIfWorksheetsHaveSamePeriods(preFixedWorkbook, metadataHelper);

            // All edits go to this clone. RecalculateOnOpen is set so the inserted formulas are
            // computed when the saved copy is opened.
            resultWorkbook = (LanvoraWorkbook)preFixedWorkbook.Clone();
            resultWorkbook.Workbook.RecalculateOnOpen = true;

            // Clear Communication
            AddinCommunicationUtils.ClearCommunicationID(resultWorkbook.Workbook);

            this.targetYearForSubyears = targetYearForSubyears;
            this.targetYearsForAnnuals = targetYearsForAnnuals;

            if (resultWorkbook.WorksheetNames.Contains("Summary Page"))
            {
                SummaryPageUtilities.FixSummaryPageHeaderReferences(resultWorkbook, metadataHelper);
            }

            // Some rows are custom named and may be deleted or added as part of the subyear insertion process, so re-name those rows beforehand
            NameCustomRows(metadataHelper);

            if (autoAdjustYearTillToAnnual && targetYearForSubyears.HasValue)
            {
                // Last with a predicate throws if the model has no annual period.
                int currentModelFYAnnualLastYear = resultWorkbook.Model.ColumnManager.PeriodHeaders.Keys.Last(p => p.IsAnnual).Year;

                // This raises the annual target so fiscal years reach at least as far as the
                // subyears. With last annual year Y and subyear target Y+2, a null annual target
                // becomes Y+2, and an annual target of Y+1 also becomes Y+2. An annual target of
                // Y+3 is kept.
                if ((!targetYearsForAnnuals.HasValue && targetYearForSubyears.Value > currentModelFYAnnualLastYear) || (targetYearsForAnnuals.HasValue && targetYearForSubyears.Value > targetYearsForAnnuals.Value))
                {
                    targetYearsForAnnuals = targetYearForSubyears.Value;
                }
            }

            // Annuals are inserted before subyears.
            if (targetYearsForAnnuals.HasValue)
            {
                AnnualInserter annualInserter = new AnnualInserter(preFixedWorkbook, resultWorkbook, metadataHelper);
                annualInserter.InsertAnnuals(targetYearsForAnnuals.Value);
            }

            if (targetYearForSubyears.HasValue)
            {
                SubyearInserter subyearInserter = new SubyearInserter(preFixedWorkbook, resultWorkbook, metadataHelper);
                subyearInserter.InsertSubyears(targetYearForSubyears.Value);
            }

            // Standard worksheets listed in the metadata but absent from the result are skipped.
            foreach (string worksheetName in metadataHelper.StandardWorksheetNames)
            {
                if (resultWorkbook.WorksheetNames.Contains(worksheetName))
                {
                    BasePeriodInserter.TrimBlankWorksheetCells(resultWorkbook.GetLanvoraWorksheetByWorksheetName(worksheetName).Worksheet);
                }
            }

            if (temporarilyRevertWorksheetNames)
            {
                WorksheetNameMapper.ChangeToCustomWorksheetNames(resultWorkbook.Workbook);
            }

            LogPeriodInsertion(this.targetYearForSubyears, this.targetYearsForAnnuals);

            return resultWorkbook;
        }

        private void NameCustomRows(WorkbookMetadataHelper metadataHelper)
        {
            // Identifiers of all existing names, collected once before any row is named and handed
            // to every namer.
            List<string> companySpecificResolverStrings = resultWorkbook.NamesManager.AllNames.Keys.Select(n => n.Identifier).ToList();

            foreach (string worksheetName in metadataHelper.StandardWorksheetNames)
            {
                if (resultWorkbook.WorksheetNames.Contains(worksheetName) && worksheetName != "Summary Page")
                {
                    LanvoraWorksheet worksheet = resultWorkbook.GetLanvoraWorksheetByWorksheetName(worksheetName);

                    foreach (IRange row in worksheet.Worksheet.UsedRange.EnumerableRows)
                    {
                        // A row with no row names at all gives null through the ?. operator and is
                        // treated the same as a row that lacks a company-specific name.
                        if (worksheet.WorksheetNamesManager.GetRowNamesByRow(row.Row)?.CompanySpecific == null)
                        {
                            CustomRowNamer rowNamer = new CustomRowNamer(row, resultWorkbook.Meta.Csin, worksheet.WorksheetNamesManager.RowNames);
                            rowNamer.ApplyCompanySpecificRowName(companySpecificResolverStrings, resultWorkbook);
                        }
                    }
                }
            }

            // Refresh Names since we added Names
            resultWorkbook.NamesManager.Reload();
        }

        /// <summary>
        /// With no path, the copy goes next to the original workbook and uses its file name. With a
        /// path, that path's directory and file name are used. In both cases a ' - Periods
        /// Inserted' suffix with the current time is added, and BuildLegalFilePath produces the
        /// final path.
        /// </summary>
        public void SaveAndOpenWorkbook(string resultFilePath = null)
        {
            (string rootDirectory, string resultFileName) fileInfo;

            if (resultFilePath == null)
            {
                fileInfo = (Path.GetDirectoryName(OriginalWorkbook.Workbook.FullName), FileNameUtils.BuildPostfixFileName(OriginalWorkbook.Workbook.FullName, $" - Periods Inserted " + string.Format(DateTimeFormat, DateTime.Now)));
            } 
            else
            {
                string resultFileName = FileNameUtils.BuildPostfixFileName(Path.GetFileName(resultFilePath), $" - Periods Inserted " + string.Format(DateTimeFormat, DateTime.Now));
                fileInfo = (Path.GetDirectoryName(resultFilePath), resultFileName);
            }

            string fullPath = FileNameUtils.BuildLegalFilePath(fileInfo.rootDirectory, fileInfo.resultFileName);

            resultWorkbook.Workbook.SaveCopyAs(fullPath);

            // UseShellExecute makes the operating system open the saved workbook with its
            // associated application.
            ProcessStartInfo resultFileStartInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = fullPath,
            };

            Process.Start(resultFileStartInfo);
        }

        private void LogPeriodInsertion(int? subyearsTarget, int? annualsTarget)
        {
            // Each target line is included only when that target has a value.
            var logMessage = $"Succesfully Completed Period Insertion:"
                             + (subyearsTarget.HasValue ? $"\n\t Added Subyears up to {subyearsTarget}" : string.Empty)
                             + (annualsTarget.HasValue ? $"\n\t Added Fiscal years up to {annualsTarget}" : string.Empty);
            logger.Information(logMessage);

            if (userProfile != null)
            {
                // The counts use lifted int? arithmetic, so a null target gives a null count.
                // Otherwise, a subyear target of Y+3 against an original last subyear year of Y
                // gives 3. Counts are measured against OriginalWorkbook, not the result.
                Dictionary<string, object> properties = new Dictionary<string, object>()
                {
                    { "SubyearsAddedUpto", subyearsTarget },
                    { "NumberOfSubyearsAdded", subyearsTarget - OriginalWorkbook.Model.ColumnManager.PeriodHeaders.Keys.Last(p => !p.IsAnnual).Year },
                    { "FiscalYearsAddedUpto", annualsTarget },
                    { "NumberOfFiscalYearsAdded", annualsTarget - OriginalWorkbook.Model.ColumnManager.PeriodHeaders.Keys.Last(p => p.IsAnnual).Year },
                    { "CSIN", OriginalWorkbook.Meta.Csin }
                };
                ToolkitSegmentWrapper.Track(userProfile, "Periods Inserted", properties);
            }
        }
    }
}
