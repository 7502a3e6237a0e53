/*
 * Decides how a formula from a source cell is carried into its result cell. It translates the
 * formula with the source workbook, then runs a fixed sequence of checks in which the first match
 * wins. Some checks keep the translated formula but attach a comment, some discard it and ask for
 * the cell to be cleared, and one keeps the source formula verbatim. customChanges supplies the
 * worksheet names that count as supported references.
 */
using QuavaNix.RelationalTranslating.Constructs;


using System;
using System.Collections.Generic;
using System.Linq;


using ToolkitUtilities;
using Updater.Constructs.UpdaterIndexedCells;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using Updater.Utilities;
using XlInterface;

namespace Updater.CellResolutions
{
    public class FormulaResolutionDecisionGen
    {
        private readonly CustomWorkbookDetectedChanges customChanges;

        public FormulaResolutionDecisionGen(CustomWorkbookDetectedChanges customChanges)
        {
            this.customChanges = customChanges;
        }

        public FormulaResolutionDecision ConvertFormula(
            FormulaResolution resolution)
        {
            var translationResult = resolution.SourceIndexedCell.UpdaterWorkbook.TranslateFormula(resolution.SourceIndexedCell.Cell, resolution.TargetIndexedCell.Cell, resolution.TargetIndexedCell.UpdaterWorkbook);

            // Circular references and references to rows not on the sheet still write the
            // translated formula and only add a comment. They are tested before the https check,
            // so such formulas get these comments too.
            if (translationResult.RelationalFormula.Precedents.Any(x => x.ParseError.Equals(Precedent.ParseErrors.CircularReference)))
            {
                return new FormulaResolutionDecision(CellComments.UnableToUpdateFormula, translationResult.Result);
            }

            if (translationResult.RelationalFormula.Precedents.Any(x => x.ParseError.Equals(Precedent.ParseErrors.NotOnSheet)))
            {
                return new FormulaResolutionDecision(CellComments.ReferencedRowDeleted, translationResult.Result);
            }

            // NOTE: There are cell updates that contain "https" which matches the regex WorksheetNameRegex
            // so we will keep it simple and avoid this extra check if there is a cell reference with "https" in the formula
            if (SourceCellFormulaContainsHttps(resolution))
            {
                // Returns the source formula text untranslated and skips every later check,
                // including the translation success test.
                return UseSourceCellFormulaForFormulaResolution(resolution);
            }

            if (CheckIfFormulaHasAmpersandWorksheetNameIssue(translationResult.RelationalFormula.Precedents))
            {
                return new FormulaResolutionDecision(CellComments.UnableToUpdateFormula, translationResult.Result);
            }

            // From here on, a matched check clears the cell in place of writing a formula. The one
            // exception is the constant check below, which keeps the translated formula and adds a
            // comment.
            if (IsTransitionRollForward(translationResult, resolution))
            {
                return new FormulaResolutionDecision(CellComments.UnableToSetFormulaDueToPrecedentsInTransition, true);
            }

            if (ReferencesUnsupportedStandardWorksheets(translationResult) && IsRollForwardConversion(resolution))
            {
                // The comment lists every worksheet name found in customChanges, not only the
                // referenced ones.
                return new FormulaResolutionDecision(CellComments.FormulasReferenceOtherWorksheets(customChanges.WorksheetDetectedChanges.Keys.ToList()), true);
            }

            // Failure is tested only after the checks above, so a failed translation can still be
            // written when an earlier comment-only case matches first.
            if (!translationResult.Success)
            {
                return new FormulaResolutionDecision(CellComments.UnableToUpdateFormula, true);
            }

            if (IsCustomConstantRollForward(resolution))
            {
                return new FormulaResolutionDecision(CellComments.ConstantsInCustomFormula, translationResult.Result);
            }

            return new FormulaResolutionDecision(translationResult.Result);
        }

        private bool SourceCellFormulaContainsHttps(FormulaResolution resolution)
        {
            var sourceFormula = resolution.SourceIndexedCell.Cell.Formula?.ToString();

            return sourceFormula != null && sourceFormula.Contains("https:");
        }


        private FormulaResolutionDecision UseSourceCellFormulaForFormulaResolution(FormulaResolution resolution)
        {
            return new FormulaResolutionDecision(resolution.SourceIndexedCell.Cell.Formula?.ToString());
        }

        /// <summary>
        /// True only when all of these hold: the column is at or before the target workbook's MRQ,
        /// the source is custom, the source formula is non-empty, the column changes, and the
        /// formula contains a literal number. For example, the 100 in =B5+100 counts, while the 5
        /// in B5 is part of an address.
        /// </summary>
        private bool IsCustomConstantRollForward(FormulaResolution resolution)
        {
            return resolution.TargetIndexedCell.Column.CompareTo(resolution.TargetIndexedCell.UpdaterWorkbook.MrqPeriod) <= 0
                    && resolution.TakingCustom
                    && resolution.SourceIndexedCell.Cell.HasFormula
                    && !string.IsNullOrEmpty(resolution.SourceIndexedCell.Cell.Formula.ToString())
                    && IsRollForwardConversion(resolution)
                    && ConstantInFormulaDetector.CheckIfConstantInFormula(resolution.SourceIndexedCell.Cell.Formula.ToString());
        }

        private bool IsTransitionRollForward(RelationalTranslateResult translationResult, FormulaResolution resolution)
        {
            return translationResult.RelationalFormula.ReferencesTransitionPeriods
                    && IsRollForwardConversion(resolution);
        }

        private bool ReferencesUnsupportedStandardWorksheets(RelationalTranslateResult translationResult)
        {
            // Worksheet names are checked only when some precedent failed to parse, but then every
            // precedent's address is scanned. Any name missing from customChanges' worksheet keys
            // makes the result true.
            if (!translationResult.RelationalFormula.AllPrecedentsParsed)
            {
                bool containsUnsupportedReferencedWorksheet = translationResult.RelationalFormula.Precedents.Any(precedent =>
                    AddressParser.GetWorksheetNameMatches(precedent.Address).Any(worksheetMatch =>
                        !customChanges.WorksheetDetectedChanges.ContainsKey(worksheetMatch.Value)
                    ));
                if (containsUnsupportedReferencedWorksheet){ return true; }
            }
            return false;
        }
        private bool IsRollForwardConversion(FormulaResolution resolution)
        {
            // A roll-forward here means the target column is not equal, by !=, to the source
            // column; several checks above require it.
            return resolution.TargetIndexedCell.Column != resolution.SourceIndexedCell.Column;
        }

        private bool CheckIfFormulaHasAmpersandWorksheetNameIssue(List<Precedent> precedents)
        {
            foreach (var currentPrecedence in precedents)
            {
                var worksheetNameMatches = AddressParser.GetWorksheetNameMatches(currentPrecedence.Address);
                foreach (var worksheetNameMatch in worksheetNameMatches)
                {
                    // Example: a worksheet name match &Sheet1 flags the formula, while &'Sheet 1'
                    // does not.
                    if (worksheetNameMatch.Value.StartsWith("&") && !worksheetNameMatch.Value.StartsWith("&'"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
