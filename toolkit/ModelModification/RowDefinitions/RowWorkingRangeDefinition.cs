/*
 * Holds a row's working-range content as two maps from PeriodCollection to relational formula
 * text, one for standard formulas and one for forecast assumptions, and writes them back to a row.
 * The constructor reads both maps from a row through PeriodCollectionUtilities; the parameterless
 * one leaves them null so a serializer can fill them. Apply translates each period's formula into
 * Excel form for that period's cell, can make column B and two common rows absolute, then writes a
 * formula or a number and sets the font colour. Translation failures become alerts instead of
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using static GardaNia.ColorLibrary;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using ResearchUtilities.ModelModifications.UserMessages;
using ResearchUtilities.Operations.Constructs;
using ModelModification.Utilities;
using ModelModification.WorkingRangeFormulas;
using XlInterface;

namespace ModelModification.RowDefinitions
{
    /// <summary>
    /// Defines a row's working range formulas
    /// </summary>
    public class RowWorkingRangeDefinition
    {
        /// <summary>
        /// Standard worksheet row working range formulas in relational form
        /// </summary>
        public Dictionary<PeriodCollection, string> PeriodCollectionToStandardFormula { get; set; }
        
        /// <summary>
        /// Manual input row working range formulas in relational form
        /// </summary>
        public Dictionary<PeriodCollection, string> PeriodCollectionToForecastAssumption { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="periodCollectionOrganizer">PeriodCollectionOrganizer instance found in working range formulas</param>
        /// <param name="row">Row for definition creation</param>
        public RowWorkingRangeDefinition(PeriodCollectionOrganizer periodCollectionOrganizer, int row)
        {
            // Both maps are read from the same organizer and row number.
            PeriodCollectionToStandardFormula = PeriodCollectionUtilities.CollectSameStandardFormulasByWidestPeriodCollection(periodCollectionOrganizer, row);
            PeriodCollectionToForecastAssumption = PeriodCollectionUtilities.CollectSameForecastAssumptionsByWidestPeriodCollection(periodCollectionOrganizer, row);
        }

        /// <summary>
        /// Parameterless Constructor for Serialization flexibility
        /// </summary>
        public RowWorkingRangeDefinition()
        {
            
        }

        /// <summary>
        /// Matches B plus digits when the character before it is neither an uppercase letter nor
        /// "$". For "=B5*AB5" only "=B5" matches, giving "=$B5*AB5". The row part stays relative.
        /// </summary>
        private void ColumnBCellReplaceWithAbsoluteReference(StringBuilder formula)
        {
            var regex = new Regex(@"[^A-Z$]B[0-9]+");

            var matches = regex.Matches(formula.ToString());

            if (matches.Count == 0)
            {
                return;
            }

            foreach (Match match in matches)
            {
                // The match includes the character before B, and StringBuilder.Replace changes
                // every copy of that text in the formula.
                formula.Replace(match.Value, match.Value.Replace("B", "$B"));
            }
        }
        
        /// <summary>
        /// With rowNumber 7, "=D7+E17+D70" matches only "D7" and becomes "=D$7+E17+D70". The
        /// look-ahead rejects D70, and "$D7" is skipped by the look-behind.
        /// </summary>
        private void RowCellReplaceWithAbsoluteReference(StringBuilder formula, int rowNumber)
        {
            var regex = new Regex($@"(?<![A-Za-z_$])[A-Z]{{1,2}}{rowNumber}(?![0-9])");

            var matches = regex.Matches(formula.ToString());

            if (matches.Count == 0)
            {
                return;
            }

            foreach (Match match in matches)
            {
                formula.Replace(match.Value, match.Value.Replace($"{rowNumber}", $"${rowNumber}"));
            }
        }

        /// <summary>
        /// Applies row's working range formulas (both standard and manual input) in Excel format to a specific row
        /// </summary>
        /// <param name="periodCollectionOrganizer">PeriodCollectionOrganizer instance found in working range formulas</param>
        /// <param name="row">Destination row for formulas</param>
        /// <param name="absoluteColumnB">Typically used for flat forecasts in which formulas directly refer to Column B</param>
        /// <param name="absoluteCommonRows">Will make relative references to LWQ/LHQ fixed to this row's Working Range</param>
        /// <returns>OpResult instance with any error messages encountered</returns>
        public OpResult Apply(PeriodCollectionOrganizer periodCollectionOrganizer, int row, bool absoluteColumnB = false, bool absoluteCommonRows = false)
        {
            var lanvoraWorkbook = periodCollectionOrganizer.StandardWorksheet.LanvoraWorkbook;

            var translator = new StandardRowFormulaTranslator(lanvoraWorkbook);

            // One list serves both passes, so the duplicate check in TryTranslateFormula spans
            // standard formulas and assumptions.
            var alertMessages = new List<Alert>();
            
            void ApplyFormulasToRow(Dictionary<PeriodCollection, string> periodCollectionToContent, Color fontColor)
            {
                void ApplyFormulaInPeriod(Period p, string relationalFormula)
                {
                    // An empty formula writes nothing, and the cell keeps its current content.
                    if (string.IsNullOrEmpty(relationalFormula))
                    {
                        return;
                    }

                    var rowCell = p.GetRowCell(row);
                    var excelFormula = TryTranslateFormula(translator, relationalFormula, rowCell, alertMessages);
                    // A null result means translation failed and was recorded, so the cell is left
                    // as it was.
                    if (excelFormula == null)
                    {
                        return;
                    }

                    var newExcelFormula = new StringBuilder(excelFormula);
                    // Both absolute-reference steps work on the translated Excel text, not on the
                    // relational form.
                    if (absoluteColumnB)
                    {
                        ColumnBCellReplaceWithAbsoluteReference(newExcelFormula);
                    }

                    if (absoluteCommonRows)
                    {
                        // The named ranges are looked up again for every cell that is written.
                        RowCellReplaceWithAbsoluteReference(newExcelFormula, lanvoraWorkbook.Workbook.GetNotNullRangeByName("MO_Common_FPDays").Row);
                        RowCellReplaceWithAbsoluteReference(newExcelFormula, lanvoraWorkbook.Workbook.GetNotNullRangeByName("MO_Common_QEndDate").Row);
                    }

                    var newFormula = newExcelFormula.ToString();
                    // Text starting with "=" is written as a formula. Other text is written only
                    // if it parses as a double, so "0.05" becomes the value 0.05 and any other
                    // text is not written.
                    if (newFormula.StartsWith("="))
                    {
                        rowCell.Formula = newFormula;
                    }
                    else
                    {
                        if (double.TryParse(newFormula, out var n))
                        {
                            rowCell.Value = n;
                        }
                    }

                    // The font colour is set even when non-numeric constant text was not written.
                    rowCell.FontColor = fontColor;
                }

                PeriodCollectionUtilities.IteratePeriodCollection(periodCollectionToContent,
                    new PeriodCollectionOrganizer(periodCollectionOrganizer.StandardWorksheet),
                    ApplyFormulaInPeriod);
            }

            // Assumptions are written after standard formulas, so if both maps cover the same
            // period cell the assumption wins.
            ApplyFormulasToRow(PeriodCollectionToStandardFormula, LanvoraDefaultFont.DefaultValue);
            ApplyFormulasToRow(PeriodCollectionToForecastAssumption, LanvoraDefaultFont.AssumptionValue);

            // The second argument is true whatever alerts were gathered; failures show up only in
            // the alert list.
            return new OpResult(alertMessages, true);
        }

        private static string TryTranslateFormula(StandardRowFormulaTranslator translator, string relationalFormula, IRange cellToApplyFormula, List<Alert> alertMessages)
        {
            try
            {
                return translator.TranslateStandardFormulaToExcelFormula(relationalFormula, cellToApplyFormula);
            }
            catch (Exception e)
            {                
                // Returns null without adding an alert when an existing alert's Message equals
                // this exception's message.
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
