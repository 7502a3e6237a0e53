/*
 * Holds a row's standard formulas and forecast assumptions keyed by period collection, and writes
 * them back into a row. Apply translates each stored relational formula into an Excel formula for
 * its target cell through StandardRowFormulaTranslator. It can optionally make column B and two
 * common rows absolute, then writes formulas or numbers with a font colour that marks formula or
 * assumption. Translation failures become alerts in the returned result rather than exceptions.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using GardaNia;
using Irony.Parsing;
using ResearchUtilities.Operations.Constructs;
using ResearchUtilities.ModelModifications.UserMessages;
using ResearchUtilities.WorkingRangeFormulas;
using XlInterface;

namespace ResearchUtilities.ModelModifications.RowDefinitions
{
    public class RowWorkingRangeDefinition
    {
        public Dictionary<PeriodCollection, string> PeriodCollectionToStandardFormula { get; set; }

        public Dictionary<PeriodCollection, string> PeriodCollectionToForecastAssumption { get; set; }

        public RowWorkingRangeDefinition(PeriodCollectionOrganizer periodCollectionOrganizer, int row)
        {
            PeriodCollectionToStandardFormula = PeriodCollectionUtilities.CollectSameStandardFormulasByWidestPeriodCollection(periodCollectionOrganizer, row);
            PeriodCollectionToForecastAssumption = PeriodCollectionUtilities.CollectSameForecastAssumptionsByWidestPeriodCollection(periodCollectionOrganizer, row);            
        }

        public RowWorkingRangeDefinition()
        {
        }

        private void ColumnBCellReplaceWithAbsoluteReference(StringBuilder formula)
        {
            // Each match includes the character before B, which must not be an uppercase letter or
            // $, so AB12 and $B2 are left alone while "+B12" becomes "+$B12". Replace on the
            // builder changes every copy of the matched text at once.
            Regex r = new Regex(@"[^A-Z$]B[0-9]+"); //we don't want R$B$2 for example
            var matches = r.Matches(formula.ToString());
            if (matches.Count == 0)
            {
                return;
            }
            foreach (Match match in matches)
            {
                formula.Replace(match.Value, match.Value.Replace("B", "$B"));
            }
        }
        
        private void RowCellReplaceWithAbsoluteReference(StringBuilder formula, int rowNumber)
        {
            // Matches one or two uppercase letters followed by exactly rowNumber, not preceded by
            // a letter, _ or $ and not followed by a digit. For row 7 in "=D7*E$7+F70", only D7
            // matches and it becomes D$7.
            Regex r = new Regex(@"(?<![A-Za-z_$])[A-Z]{1,2}" + $@"{rowNumber}" + @"(?![0-9])");
            var matches = r.Matches(formula.ToString());
            if (matches.Count == 0)
            {
                return;
            }
            foreach (Match match in matches)
            {
                formula.Replace(match.Value, match.Value.Replace($"{rowNumber}", $"${rowNumber}"));
            }
        }

        public OpResult Apply(PeriodCollectionOrganizer periodCollectionOrganizer, int row,
             bool absoluteColumnB = false, bool absoluteCommonRows = false)
        {
            var lanvoraWorkbook = ((LanvoraWorksheet)periodCollectionOrganizer.StandardWorksheet).LanvoraWorkbook;
            var translator = new StandardRowFormulaTranslator(lanvoraWorkbook);
            var alertMessages = new List<Alert>();

            // Writes one map into the row: for each period the organizer yields, the stored text
            // is translated for that period's cell in this row.
            void Canalize(Dictionary<PeriodCollection, string> periodCollectionToContent, Color fontColor)
            {
                PeriodCollectionUtilities.IteratePeriodCollection(periodCollectionToContent,
                    new PeriodCollectionOrganizer(periodCollectionOrganizer.StandardWorksheet),
                    (p, relationalFormula) =>
                    {
                        // Periods with no stored text leave their cell untouched.
                        if (string.IsNullOrEmpty(relationalFormula))
                        {
                            return;
                        }

                        var cellToApplyFormula = p.GetRowCell(row);
                        var excelFormula = TryTranslateFormula(translator, relationalFormula, 
                            cellToApplyFormula, alertMessages);

                        // Translation failed and the alert is already recorded, so this cell keeps
                        // its current content and colour.
                        if (excelFormula == null)
                        {
                            return;
                        }

                        StringBuilder excelFormulaBuilder = new StringBuilder(excelFormula);

                        if (absoluteColumnB)
                        {
                            ColumnBCellReplaceWithAbsoluteReference(excelFormulaBuilder);
                        }
                        // Pins references to the rows of MO_Common_FPDays and MO_Common_QEndDate;
                        // both names are looked up again for every cell.
                        if (absoluteCommonRows)
                        {
                            RowCellReplaceWithAbsoluteReference(excelFormulaBuilder,
                                lanvoraWorkbook.Workbook.GetNotNullRangeByName("MO_Common_FPDays").Row);
                            RowCellReplaceWithAbsoluteReference(excelFormulaBuilder,
                                lanvoraWorkbook.Workbook.GetNotNullRangeByName("MO_Common_QEndDate").Row);
                        }

                        string formulaCleaned = excelFormulaBuilder.ToString();
                        // Text starting with = is written as a formula; any other text is written
                        // only if it parses as a double, e.g. "0.05" is stored as the number 0.05.
                        if (formulaCleaned.StartsWith("="))
                        {
                            cellToApplyFormula.Formula = formulaCleaned;
                        }
                        else
                        {
                            if (double.TryParse(formulaCleaned, out var val))
                            {
                                cellToApplyFormula.Value = val;
                            }
                        }
                        // Runs even when non-numeric text left the cell unwritten, so such a cell
                        // still gets the colour.
                        cellToApplyFormula.FontColor = fontColor;
                    });
            }

            // Assumptions are written second, so where both maps reach the same cell, the
            // assumption and its colour are what remain.
            Canalize(PeriodCollectionToStandardFormula, ColorLibrary.LanvoraDefaultFont.DefaultValue);
            Canalize(PeriodCollectionToForecastAssumption, ColorLibrary.LanvoraDefaultFont.AssumptionValue);

            // Always reports success; any translation failures travel as alerts.
            return new OpResult(alertMessages, true);
        }

        /// <summary>
        /// Returns the Excel formula, or null on any exception. An alert is added only if none with
        /// the same message exists yet, so a formula failing in many periods yields one alert.
        /// </summary>
        private static string TryTranslateFormula(StandardRowFormulaTranslator translator,
            string relationalFormula, IRange cellToApplyFormula, List<Alert> alertMessages)
        {
            try
            {
                return translator.TranslateStandardFormulaToExcelFormula(relationalFormula, cellToApplyFormula, true);
            }
            catch (System.Exception e)
            {
                if (alertMessages.Any(m => m.Message == e.Message))
                {
                    return null;
                }
                alertMessages.Add(new WorkingRangeDefinitionNotAddedAlert(e));
            }
            return null;
        }
    }
}
