using Updater.Constructs.UpdaterWorkbooks;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Construct;
using System;
using System.Collections.Generic;
using XlInterface;
using System.Linq;
using ToolkitUtilities;
using ToolkitUtilities.Exceptions;
using ToolkitUtilities.Exceptions.ToolkitErrorCodeExceptions;
using Serilog;

namespace Updater.Checker
{
    /// <summary>
    /// Checks the properties of the workbooks before an update.
    /// </summary>
    public class UpdaterPropertiesCheck
    {
        /// <summary>
        /// Gets the names of the standard worksheets
        /// </summary>
        private List<string> standardWorksheetNames = new List<string>();

        //<summary>
        //Logger
        //</summary>
        private ILogger logger;

        // Needed for CustomIsMostRecentVersion exception to push to consumer
        private string CompanyName { get; set; }
        /// <summary>
        /// Both values are captured in Run before any check, so the exception from
        /// CheckNewVersionIsNewerThanCustom can carry them; if that method is called without Run
        /// they are null.
        /// </summary>
        private string Ticker { get; set; }

        /// <summary>
        /// Runs checks on the workbooks before an update
        /// </summary>
        /// <param name="container">The workbooks used for the update</param>
        /// <param name="standardWorksheetsDiffed">The user-modified standard worksheets that need to be diffed</param>
        public void Run(UpdaterWorkbookContainer container, IEnumerable<string> standardWorksheetsDiffed, bool? isStaff, ILogger logger, bool checkPeriods = true)
        {
            // Read before any check runs because CheckNewVersionIsNewerThanCustom attaches them to
            // the exception it throws.
            this.CompanyName = container.CustomWorkbook.Meta.CompanyName;
            this.Ticker = container.CustomWorkbook.Meta.Tickers.Bloomberg;

            this.logger = logger;

            // Must come before the checks below, which iterate standardWorksheetNames; with the
            // list still empty those checks find nothing and pass.
            this.AddExistingStandardWorksheets(container.CustomWorkbook);
            // Without the period format check, only forecast periods are compared across
            // worksheets, so historical headers may differ from the Model worksheet.
            if (checkPeriods)
            {
                CheckForValidPeriodFormat(container.CustomWorkbook);
                CheckIfWorksheetsHaveSamePeriods(container.CustomWorkbook);
            }
            else
            {
                CheckIfWorksheetsHaveSamePeriods(container.CustomWorkbook, true);
            }
            // Each check throws on its first failure, so this order decides which message the user
            // sees when several checks would fail.
            CheckOriginalAndCustomWorkbooksHaveSameHistoricalPeriods(container.OriginalWorkbook, container.CustomWorkbook);
            CheckOriginalAndCustomWorkbookHaveSameVersion(container.OriginalWorkbook.ModelVersion, container.CustomWorkbook.ModelVersion);
            CheckNewVersionIsNewerThanCustom(container.CustomWorkbook, container.NewWorkbook.ModelVersion);
            CheckLastPeriodIsFy(standardWorksheetsDiffed, container.CustomWorkbook);
            CheckForDataTable(container.CustomWorkbook);
            CheckOutOfDateWorkbook(container.CustomWorkbook, container.NewWorkbook);
            CheckForConsistentPeriodLayout(container.CustomWorkbook, container.OriginalWorkbook, container.NewWorkbook);
        }

        /// <summary>
        /// Checks if the user has entered period headers using the valid period patterns.
        /// </summary>
        /// <param name="customUpdaterWorkbook"></param>
        /// <exception cref="IncorrectPeriodFormatException"></exception>
        public void CheckForValidPeriodFormat(CustomUpdaterWorkbook customUpdaterWorkbook)
        {
            List<string> invalidWorksheets = new List<string>();

            foreach (var name in this.standardWorksheetNames)
            {
                StandardWorksheet worksheet = customUpdaterWorkbook.GetLanvoraWorksheetByWorksheetName(name) as StandardWorksheet;
                if (worksheet is null) continue;
                // The range runs from the first working column to the column of the last period
                // header; Last() throws if the worksheet has no period headers.
                IRange columnHeaderRange = worksheet.GetCommonColumnHeaderRange().ChangeColumns(worksheet.FirstWorkingColumnNumber, worksheet.ColumnManager.PeriodHeaders.Values.Last().Column);
                IEnumerable<IRange> columnHeaderCells = columnHeaderRange.GetCells();
                for (int columnNumber = 0; columnNumber < columnHeaderRange.ColumnsCount; columnNumber++)
                {
                    // Indexing by column offset treats the header range as a single row. Blank
                    // cells give null and are skipped; only non-blank text that is not a valid
                    // period marks the worksheet.
                    string columnHeaderCell = columnHeaderCells.ElementAt(columnNumber).Value?.ToString();
                    if (columnHeaderCell != null && !Period.IsValidPeriodString(columnHeaderCell))
                    {
                        invalidWorksheets.Add(name);
                        // One bad header is enough, and stopping here lists each worksheet once.
                        break;
                    }
                }
            }

            // All offending worksheets are collected before throwing, so one message names every
            // one of them.
            if (invalidWorksheets.Any())
            {
                string invalidWorksheetList = invalidWorksheets.CreateWorksheetListString();
                throw new IncorrectPeriodFormatException(
                    $"Error: The period headers cannot be recognized in your {invalidWorksheetList}.",
                    $"Solution: Period headers must be in row 5 of the {invalidWorksheetList} following the Lanvora format. e.g. Q1-2022, H1-2022, FY2022.");
            }
        }

        /// <summary>
        /// Checks whether the Industry Worksheet or any Custom Worksheets have different Periods.
        /// </summary>
        /// <exception cref="MismatchedPeriodsException">Thrown if there are different periods in the customized workbooks.</exception>
        public void CheckIfWorksheetsHaveSamePeriods(CustomUpdaterWorkbook customUpdaterWorkbook, bool checkForecastedPeriodsOnly = false)
        {
            List<string> unmatchedWorksheets = new List<string>();

            // The Model worksheet is the reference. With checkForecastedPeriodsOnly, historical
            // periods are filtered out on both sides before comparing.
            List<Period> modelPeriods = checkForecastedPeriodsOnly 
                ? customUpdaterWorkbook.GetColumnManagerByWorksheet("Model").PeriodHeaders.Keys.Where(p => p.IsForecastPeriod).ToList() 
                : customUpdaterWorkbook.GetColumnManagerByWorksheet("Model").PeriodHeaders.Keys.ToList();

            foreach (var standardWorksheetName in this.standardWorksheetNames)
            {
                List<Period> periods = checkForecastedPeriodsOnly 
                    ? customUpdaterWorkbook.GetColumnManagerByWorksheet(standardWorksheetName).PeriodHeaders.Keys.Where(p => p.IsForecastPeriod).ToList()
                    : customUpdaterWorkbook.GetColumnManagerByWorksheet(standardWorksheetName).PeriodHeaders.Keys.ToList();
                // SequenceEqual also checks order, so the same periods in a different order still
                // count as a mismatch. Model is in the list when it exists and always matches
                // itself.
                if (modelPeriods.Count != periods.Count || !modelPeriods.SequenceEqual(periods))
                {
                    unmatchedWorksheets.Add(standardWorksheetName);
                }
            }

            if (unmatchedWorksheets.Any())
            {
                throw new MismatchedPeriodsException(
                    $"Error: The periods in row 5 of the {unmatchedWorksheets.CreateWorksheetListString()} do not match the Model worksheet.",
                    $"Solution: Please make sure that all of the worksheets listed above contain the exact same periods in row 5 as the model worksheet."
                );
            }
        }

        /// <summary>
        /// Checks that the original and custom workbook have the same model version.
        /// </summary>
        /// <exception cref="Exception">Thrown if the model versions are different.</exception>
        public void CheckOriginalAndCustomWorkbookHaveSameVersion(ModelVersion originalVersion, ModelVersion customVersion)
        {
            // Versions count as equal only when their string forms are identical.
            if (!originalVersion.ToString().Equals(customVersion.ToString()))
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Periods that were diffed must end with an FY
        /// </summary>
        /// <exception cref="Exception">Thrown if the last period of a diffed worksheet is not annual.</exception>
        public void CheckLastPeriodIsFy(IEnumerable<string> standardWorksheetsDiffed, CustomUpdaterWorkbook customWorkbook)
        {
            foreach (var worksheet in standardWorksheetsDiffed)
            {
                // The latest period by Period's own ordering must be annual; a diffed worksheet
                // whose last period is a quarter or half fails.
                if (customWorkbook.GetColumnManagerByWorksheet(worksheet).PeriodHeaders.Keys.Max().IsAnnual == false)
                {
                    throw new Exception();
                }
            }
        }

        /// <summary>
        /// Determines whether the new Updater workbook is newer than custom Updater workbook.
        /// </summary>
        /// <exception cref="CustomIsMostRecentVersionException">Thrown if the new model version is older than or equal to the custom model version.</exception>
        public void CheckNewVersionIsNewerThanCustom(CustomUpdaterWorkbook customUpdaterWorkbook, ModelVersion newVersion)
        {
            // Period decides first and revision only breaks a tie. A later period in the new
            // version passes whatever the revisions are; the same period with revisions 2 and 2
            // throws, because equal does not count as newer.
            int compare = customUpdaterWorkbook.ModelVersion.Period.CompareTo(newVersion.Period);

            if (compare == 0)
            {
                if (customUpdaterWorkbook.ModelVersion.Revision < newVersion.Revision)
                {
                    return;
                }
            }
            else if (compare < 0)
            {
                return;
            }

            // Reached when the new period is earlier, or when the period is the same and the new
            // revision is not greater.
            throw new CustomIsMostRecentVersionException(
                $"You have the most recent version of the model.{Environment.NewLine}{Environment.NewLine}Do you want to send an update request?",
                CompanyName,
                Ticker,
                customUpdaterWorkbook.ModelVersion.ToString()
                );
        }

        /// <summary>
        /// Checks for data tables on the standard worksheets.
        /// </summary>
        /// <param name="customUpdaterWorkbook">The custom workbook to check.</param>
        public void CheckForDataTable(CustomUpdaterWorkbook customUpdaterWorkbook)
        {
            List<string> dataTableWorksheets = new List<string>();

            foreach (string worksheetName in this.standardWorksheetNames)
            {
                foreach (IRange eachRow in customUpdaterWorkbook.GetLanvoraWorksheetByWorksheetName(worksheetName).Worksheet.UsedRange.EnumerableRows)
                {
                    foreach (IRange eachColumn in eachRow.EnumerableColumns)
                    {
                        // The cast requires every cell from UsedRange to be this concrete type,
                        // otherwise an InvalidCastException is thrown. The Contains guard keeps
                        // each worksheet in the list once.
                        if (((Aspose.Cell)eachColumn).Self.IsTableFormula && !dataTableWorksheets.Contains(worksheetName))
                        {
                            dataTableWorksheets.Add(worksheetName);
                            break;
                        }
                    }
                }
            }
            if (dataTableWorksheets.Any())
            {
                string worksheetList = dataTableWorksheets.CreateWorksheetListString();
                throw new IncompatibleDataTableException(
                    $"Error: There is an incompatible data table on the {worksheetList}.",
                    $"Solution: Data tables are not supported in pre-existing Lanvora worksheets. Please move the data table to a custom worksheet or remove it."
                );
            }
        }
        /// <summary>
        /// Checks if a new subyear period has been added to a 4D model
        /// </summary>
        /// <param name="customUpdaterWorkbook">The custom workbook to check</param>
        /// <param name="newUpdaterWorkbook">The new workbook to check</param>
        public void CheckOutOfDateWorkbook(CustomUpdaterWorkbook customUpdaterWorkbook, NewUpdaterWorkbook newUpdaterWorkbook)
        {
            // Last(predicate) throws InvalidOperationException if the custom Model has no period
            // with sub-periods. If the new model already has that period as a historical one, the
            // custom model is behind by at least one reported sub-year period. A null lookup means
            // the period is absent from the new model and passes.
            string lastSubyearPeriod = (customUpdaterWorkbook.Model.ColumnManager.PeriodHeaders.Keys.Last(p => p.HasSubPeriods)).Identifier;
            Period customSubyearPeriod = newUpdaterWorkbook.Model.ColumnManager.GetPeriodByIdentifierString(lastSubyearPeriod);
            if (customSubyearPeriod != null && !customSubyearPeriod.IsForecastPeriod)
            {
                throw new OutOfDateWorkbookException(
                    "Error: This workbook is significantly out of date, and the Updater cannot complete an update",
                    "Solution: Support can help you complete the update. Please send your model for assistance."
                );
            }
        }
        /// <summary>
        /// Checks if the models tagged reporting periods have changed (e.g from 3D to 4D, or 4D to 5D).
        /// </summary>
        /// <param name="customUpdaterWorkbook">The custom workbook</param>
        /// <param name="originalUpdaterWorkbook">The original workbook</param>
        /// <param name="newUpdaterWorkbook">The new workbook</param>
        public void CheckForConsistentPeriodLayout(CustomUpdaterWorkbook customUpdaterWorkbook, OriginalUpdaterWorkbook originalUpdaterWorkbook, NewUpdaterWorkbook newUpdaterWorkbook)
        {
            // Both the custom and the original layouts have to equal the new one; a mismatch on
            // either side blocks the update.
            if (customUpdaterWorkbook.PeriodLayout != newUpdaterWorkbook.PeriodLayout || originalUpdaterWorkbook.PeriodLayout != newUpdaterWorkbook.PeriodLayout)
            {
                throw new InconsistentPeriodLayoutException(
                    "Error: Lanvora has changed the reporting frequency of this model, and an update cannot be completed.",
                    "Support can help you complete the update. Please send your model for assistance."
                );
            }
        }

        /// <summary>
        /// Adds existing standard worksheet names
        /// </summary>
        /// <param name="customUpdaterWorkbook">Represents the custom updater workbook</param>
        public void AddExistingStandardWorksheets(CustomUpdaterWorkbook customUpdaterWorkbook)
        {
            // This local list shadows the field, so the field is reached through this. Model and
            // Drivers are added only if present, while supplemental worksheets come straight from
            // the workbook's own dictionary.
            List<string> standardWorksheetNames = new List<string> { "Model", "Drivers" };

            foreach(string standardWorksheetName in standardWorksheetNames)
            {
                if(customUpdaterWorkbook.Workbook.CheckWorksheetExists(standardWorksheetName))
                {
                    this.standardWorksheetNames.Add(standardWorksheetName);
                }
            }

            foreach (var standardSupplementalWorksheetName in customUpdaterWorkbook.StandardSupplementalWorksheets.Keys)
            {
                this.standardWorksheetNames.Add(standardSupplementalWorksheetName);
            }
        }

        /// <summary>
        /// Checks if the periods in the original workbook exists in custom workbook.
        /// </summary>
        /// <param name="originalWorkbook">The original workbook.</param>
        /// <param name="customWorkbook">The custom workbook.</param>
        /// <exception cref="MissingHistoricalPeriodException">
        /// Throws exception if the period exists in the original workbook but not in the custom workbook.
        /// </exception>
        private void CheckOriginalAndCustomWorkbooksHaveSameHistoricalPeriods
            (OriginalUpdaterWorkbook originalWorkbook, CustomUpdaterWorkbook customWorkbook)
        {
            List<string> invalidWorksheet = new List<string>();
            List<string> invalidPeriods = new List<string>();

            // Iterate through all the original standard worksheets
            foreach (var standardWorksheet in originalWorkbook.StandardWorksheets.Values)
            {
                StandardWorksheet customStandardWorksheet = null;

                // Get the standard worksheet with this name from the custom workbook
                customWorkbook.StandardWorksheets.TryGetValue(standardWorksheet.Name, out customStandardWorksheet);

                // Check if the customStandardWorksheet can be found in the custom workbook
                if (customStandardWorksheet is object)
                {
                    // Check if the historical(actual) column header in original workbook is present in custom workbook
                    foreach (Period originalWorkbookPeriod in standardWorksheet.ColumnManager.PeriodHeaders.Keys)
                    {
                        // Only historical periods must survive. Forecast columns may be removed
                        // freely. Presence is tested against ColumnHeaders, not PeriodHeaders.
                        if (!originalWorkbookPeriod.IsForecastPeriod &&
                            !customStandardWorksheet.ColumnManager.ColumnHeaders.ContainsKey(originalWorkbookPeriod))
                        {
                            // One entry per missing period per worksheet, so both lists can hold
                            // repeats. The solution text removes them with Distinct, but the error
                            // line does not.
                            invalidPeriods.Add(originalWorkbookPeriod.Identifier);
                            invalidWorksheet.Add(customStandardWorksheet.Name);
                        }
                    }
                }
            }

            // Check if invalid period is found
            if (invalidPeriods.Count > 0)
            {
                // This string is not interpolated, so the braces appear literally around the
                // worksheet list.
                throw new MissingHistoricalPeriodException(
                    $"Error: The following periods cannot be identified in your workbook: {string.Join(",", invalidPeriods)}",
                    string.Join(",", invalidPeriods.Distinct()) + " must be in row 5 of the {" +
                    string.Join(",", invalidWorksheet.Distinct()) + "} worksheet(s) in the listed format.",
                    null);
            }
        }
    }
}
