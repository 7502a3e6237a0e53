/*
 * Wraps row-level edits to a workbook model behind existence checks and result logging. Each
 * public operation first looks up the named range, its dependency names or a standard row
 * definition. If any is absent, it records a failure through ResultRecorder and returns false.
 * Otherwise it hands the work to TemplateModificationTools or StandardRowHandler and returns true.
 * SetupRow chains up to three such operations, passed in as delegates, and reports one combined
 * success message. The default number format is read once, at construction, and fills in for any
 * format the caller leaves out in SetPropertiesForNewRow.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static GardaNia.ColorLibrary;
using QuavaNix;
using ResearchUtilities.ErrorRecord;
using ResearchUtilities.WorkingRangeFormulas;
using ResearchUtilities.WorkingRangeFormulas.Constructs;
using ModelModification;
using ModelModification.RowDefinitions;
using XlInterface;

namespace ResearchUtilities.ModelImprovementUtilities
{
    /// <summary>
    /// An instance is bound to one workbook and one period collection type for its lifetime.
    /// DefaultNumberFormat is captured when the instance is constructed, so a later change to the
    /// source cell's format is not seen.
    /// </summary>
    public class ModelImprovementAdder
    {
        private readonly LanvoraWorkbook lanvoraWorkbook;
        /// <summary>
        /// Decides whether Q periods are treated as empty when the default format is looked up, and
        /// is passed on to StandardRowHandler.UpdateRow.
        /// </summary>
        private readonly StandardRowDefinition.QhfyPeriodCollectionType qhfyPeriodCollectionType;
        public StandardRowHandler StandardRowHandler { get; }
        public TemplateModificationTools ModificationTools { get; }
        public ResultRecorder ResultRecorder { get; }

        /// <summary>
        /// Null when the source cell's NumberFormat is null, because of the ?. operator in
        /// GetDefaultNumberFormat.
        /// </summary>
        public string DefaultNumberFormat { get; }


        public ModelImprovementAdder(LanvoraWorkbook lanvoraWorkbook, StandardRowHandler standardRowHandler,
            TemplateModificationTools templateModificationTools, ResultRecorder resultRecorder,
            StandardRowDefinition.QhfyPeriodCollectionType qhfyPeriodCollectionType)
        {
            this.lanvoraWorkbook = lanvoraWorkbook;
            this.qhfyPeriodCollectionType = qhfyPeriodCollectionType;
            this.ModificationTools = templateModificationTools;
            this.StandardRowHandler = standardRowHandler;
            this.ResultRecorder = resultRecorder;
            // This must stay after the field assignments above, because GetDefaultNumberFormat
            // reads lanvoraWorkbook and qhfyPeriodCollectionType.
            this.DefaultNumberFormat = this.GetDefaultNumberFormat();
        }


        private string GetDefaultNumberFormat()
        {
            // The flag passed in is true only when the collection type is
            // QhfyAllStatementsEmptyInQ. The format comes from the latest historical non-empty
            // cell of the fixed range MO_RIS_NI_NONGAAP_Diluted.
            return RangeTools.GetLatestHistoricalExpectedNonEmptyCell(lanvoraWorkbook.Workbook.GetRangeByName("MO_RIS_NI_NONGAAP_Diluted"), lanvoraWorkbook.Model, this.qhfyPeriodCollectionType == StandardRowDefinition.QhfyPeriodCollectionType.QhfyAllStatementsEmptyInQ).NumberFormat?.ToString();
        }


        /// <summary>
        /// Composed method to set all row properties (format, comment, etc) for a new row (i.e. from Ctrl+D).
        /// </summary>
        public bool SetPropertiesForNewRow(string rowName, int indentLevel = 0, string numberFormat = null, string columnAFormat = null,
            bool bottomBorder = false, bool? topBorder = null, Color? rowFontColor = null,
            XlHorizontalAlignment workingRangeAlignment = XlHorizontalAlignment.Left, bool bold = false,
            bool italic = false, string columnAComment = null, string columnAText = null)
        {
            // A missing row name is reported and stops the method before ModifyRow is reached.
            if (lanvoraWorkbook.Workbook.GetRangeByName(rowName) == null)
            {
                this.ResultRecorder.Failure($"Could not update properties for {rowName} because it does not exist.");
                return false;
            }

            // The parameters are mostly non-nullable, so every attribute is written and any
            // attribute the caller omits is set to its default. For example,
            // SetPropertiesForNewRow("X") gives indent 0, no bottom border, left alignment, not
            // bold or italic, the default font colour, and DefaultNumberFormat for both the
            // working range and column A.
            this.ModificationTools.ModifyRow(
                rowName: rowName, indentLevel: indentLevel, numberFormat: numberFormat ?? this.DefaultNumberFormat,
                bottomBorder: bottomBorder, topBorder: topBorder,
                rowFontColor:
                rowFontColor ?? LanvoraDefaultFont
                    .DefaultValue,
                workingRangeAlignment: workingRangeAlignment, rowFontBold: bold, rowFontItalic: italic,
                columnAItalic: null, columnAColorEnteredCellBlue: false, columnAFormat: columnAFormat ?? this.DefaultNumberFormat,
                columnAText: columnAText,
                columnAComment: columnAComment,
                rowInteriorColor: null, forecastingOption: TemplateModificationTools.ModifyRowForecastingOption.None, assumeQPeriodInQhfyAreBlank: true,
                resultsToStderr: false);

            return true;
        }

        /// <summary>
        /// Every optional argument defaults to null and is passed to ModifyRow as given. Unlike
        /// SetPropertiesForNewRow, no default number format or font colour is substituted, and
        /// group and columnAFormula can be set here.
        /// </summary>
        public bool ModifyRowProperties(string rowName, int? indentLevel = null, string numberFormat = null, string columnAFormat = null,
            bool? bottomBorder = null, bool? topBorder = null, Color? rowFontColor = null, Color? rowInteriorColor = null, XlHorizontalAlignment? workingRangeAlignment = null,
            bool? bold = null, bool? italic = null, bool? group = null, string columnAFormula = null, string columnAComment = null, string columnAText = null)
        {
            if (lanvoraWorkbook.Workbook.GetRangeByName(rowName) == null)
            {
                this.ResultRecorder.Failure($"Could not update properties for {rowName} because it does not exist.");
                return false;
            }

            this.ModificationTools.ModifyRow(
                rowName: rowName, columnAFormula: columnAFormula, indentLevel: indentLevel, numberFormat: numberFormat,
                rowFontBold: bold, rowFontItalic: italic,
                columnAItalic: null, columnAColorEnteredCellBlue: false, columnAFormat: columnAFormat,
                columnAText: columnAText,
                columnAComment: columnAComment, topBorder: topBorder, bottomBorder: bottomBorder,
                rowFontColor: rowFontColor, rowInteriorColor: rowInteriorColor, workingRangeAlignment: workingRangeAlignment, group: group,
                forecastingOption: TemplateModificationTools.ModifyRowForecastingOption.None, assumeQPeriodInQhfyAreBlank: true,
                resultsToStderr: false);

            return true;
        }

        /// <summary>
        /// The delegate receives the workbook and an int and returns an R1C1 formula for the
        /// working range. The row is checked first and the dependencies second, so nothing is
        /// modified unless both checks pass.
        /// </summary>
        public bool SetRowFormula(string rowName, Func<LanvoraWorkbook, int, string> workingRangeFormulas, IEnumerable<string> dependencies = null, bool assumeQPeriodInQhfyAreBlank = true)
        {
            if (lanvoraWorkbook.Workbook.GetRangeByName(rowName) == null)
            {
                this.ResultRecorder.Failure($"Could not update properties for {rowName} because it does not exist.");
                return false;
            }

            if (!this.TestIfDependencyExistsElseRecordError(dependencies))
            {
                return false;
            }

            // Only the working range formula is supplied. All three assumption cell formula
            // variants and the formatting arguments are null.
            this.ModificationTools.ModifyRow(
                rowName: rowName, workingRangeFormulasR1C1: workingRangeFormulas,
                assumptionCellsFormulaA1: null, assumptionCellsFormulaR1C1: null, assumptionCellsFormulaNone: null,
                numberFormat: null, rowFontBold: null, rowFontItalic: null,
                columnAItalic: null, columnAColorEnteredCellBlue: false, columnAFormat: null,
                columnAText: null,
                columnAComment: null,
                forecastingOption: TemplateModificationTools.ModifyRowForecastingOption.None, assumeQPeriodInQhfyAreBlank: assumeQPeriodInQhfyAreBlank,
                resultsToStderr: false);

            return true;
        }

        /// <summary>
        /// This mirrors SetRowFormula but sends the delegate as the R1C1 assumption cell formula
        /// and leaves the working range formula null.
        /// </summary>
        public bool SetAssumptionCellsInRowFormula(string rowName, Func<LanvoraWorkbook, int, string> assumptionCellsFormula, IEnumerable<string> dependencies = null, bool assumeQPeriodInQhfyAreBlank = true)
        {
            if (lanvoraWorkbook.Workbook.GetRangeByName(rowName) == null)
            {
                this.ResultRecorder.Failure($"Could not update properties for {rowName} because it does not exist.");
                return false;
            }

            if (!this.TestIfDependencyExistsElseRecordError(dependencies))
            {
                return false;
            }

            this.ModificationTools.ModifyRow(
                rowName: rowName, workingRangeFormulasR1C1: null,
                assumptionCellsFormulaA1: null, assumptionCellsFormulaR1C1: assumptionCellsFormula, assumptionCellsFormulaNone: null,
                numberFormat: null, rowFontBold: null, rowFontItalic: null,
                columnAItalic: null, columnAColorEnteredCellBlue: false, columnAFormat: null,
                columnAText: null,
                columnAComment: null,
                forecastingOption: TemplateModificationTools.ModifyRowForecastingOption.None, assumeQPeriodInQhfyAreBlank: assumeQPeriodInQhfyAreBlank,
                resultsToStderr: false);

            return true;
        }

        /// <summary>
        /// Loads a StandardRowDefinition by name and updates the row with its full formula and properties
        /// </summary>
        public bool SetStandardRowFormula(string standardRowDefinitionName, IEnumerable<string> dependencies = null)
        {
            // No row name is checked here because the row is identified through the definition.
            // Dependencies are checked before the definition is loaded.
            if (!this.TestIfDependencyExistsElseRecordError(dependencies))
            {
                return false;
            }

            StandardRowDefinition standardRowDefinition;
            // Loading and updating have separate try blocks, so the failure message shows which
            // step threw. Any exception type is caught and its message is recorded.
            try
            {
                standardRowDefinition = StandardRowHandler.LoadStandardRow(standardRowDefinitionName);
            }
            catch (Exception ex)
            {
                this.ResultRecorder.Failure($"Could not find standard row {standardRowDefinitionName}: {ex.Message}");
                return false;
            }

            try
            {
                StandardRowHandler.UpdateRow(standardRowDefinition, this.lanvoraWorkbook.Model, this.qhfyPeriodCollectionType);
            }
            catch (Exception ex)
            {
                this.ResultRecorder.Failure($"Could not update the standard row {standardRowDefinitionName}: {ex.Message}");
                return false;
            }


            return true;
        }
        /// <summary>
        /// The value is passed as an object, with totalColumns left null.
        /// </summary>
        public bool SetForecast(string rowName, object value, bool forecastInHPeriodsInQhfy)
        {
            var forecastRange = this.lanvoraWorkbook.Workbook.GetRangeByName(rowName);
            if (forecastRange == null)
            {
                this.ResultRecorder.Failure($"Could not update forecasts for {rowName} because it does not exist.");
                return false;
            }

            this.ModificationTools.SetForecastValue(forecastRange, value, totalColumns: null, forecastInHPeriodsInQhfy);
            return true;
        }

        /// <summary>
        /// roundToDecimal is passed on unchanged, and its default is 2 decimal places.
        /// </summary>
        public bool SetForecastBasedOnLatestHistoricalValue(string rowName, bool forecastInHPeriodsInQhfy, int roundToDecimal = 2)
        {
            var forecastRange = this.lanvoraWorkbook.Workbook.GetRangeByName(rowName);
            if (forecastRange == null)
            {
                this.ResultRecorder.Failure($"Could not update forecasts for {rowName} because it does not exist.");
                return false;
            }
            this.ModificationTools.SetForecastValueBasedOnLatestHistoricalValue(forecastRange, roundToDecimal:roundToDecimal, forecastInHPeriodsInQhfy);
            return true;
        }

        /// <summary>
        /// The delegates run in a fixed order (formulas, properties, forecasts), and a false result
        /// from one does not stop the next. A null or false step is left out of the message. For
        /// example, formulas returning true, properties returning false and no forecasts delegate
        /// records "Updated formulas for Revenue". If no step returns true, no success is recorded,
        /// and the failures are left to the steps themselves.
        /// </summary>
        public void SetupRow(string rowName, Func<bool> setRowFormulas = null, Func<bool> setRowProperties = null, Func<bool> setRowForecasts = null)
        {
            List<string> updates = new List<string>();
            if (setRowFormulas != null && setRowFormulas())
            {
                updates.Add("formulas");
            }
            if (setRowProperties != null && setRowProperties())
            {
                updates.Add("properties");
            }
            if (setRowForecasts != null && setRowForecasts())
            {
                updates.Add("forecasts");
            }

            if (updates.Any())
            {
                ResultRecorder.Success($"Updated {string.Join(", ", updates)} for {rowName}");
            }
        }

        /// <summary>
        /// Null dependencies count as satisfied, and so does an empty sequence, because nothing is
        /// missing. All missing names are gathered and reported in one call. For example, with
        /// ["A","B"] where only B is absent, it reports ["B"] and returns false.
        /// </summary>
        private bool TestIfDependencyExistsElseRecordError(IEnumerable<string> dependencies)
        {
            if (dependencies == null)
            {
                return true;
            }
            var missingDependencies = dependencies.Where(d => this.lanvoraWorkbook.Workbook.GetRangeByName(d) == null).ToArray();
            if (missingDependencies.Any())
            {
                this.ResultRecorder.MissingNamedRangeDependency(missingDependencies);
                return false;
            }
            return true;
        }
    }
}
