/*
 * Rewrites Summary Page formulas during period insertion. FixSummaryPageHeaderReferences links
 * each Summary Page period header and quarter-end cell to the matching Model cells.
 * ExtrapolateSummaryPageFormula writes a translated formula; when the relational translator left
 * precedents unparsed, it remaps them itself in two passes. The first pass handles ordinary
 * addresses through a lookup table. The second fills #REF! markers, in order, from precedents that
 * fell past the worksheet's left edge. Remapping measures how many periods a precedent lies behind
 * the formula's period and steps the same distance back from the target period.
 */
using QuavaNix;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.RelationalTranslating.Constructs;
using PeriodInserterTool.Comments;
using PeriodInserterTool.Inserters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ToolkitUtilities;
using XlInterface;

namespace PeriodInserterTool
{
    public class SummaryPageUtilities
    {
        /// <summary>
        /// Returned by TranslateCellAddress when the shifted period would fall before the first
        /// period. The regex below finds these markers in a translated formula.
        /// </summary>
        private readonly string refErrorString = "#REF!";
        private readonly Regex refErrorRegex = new Regex("#REF!");

        /// <summary>
        /// Static, so it needs no instance. For every Summary Page period, the header cell gets a
        /// formula pointing at the Model header of the same period. The quarter-end cell in that
        /// column gets a formula pointing at the Model quarter-end cell in that period's Model
        /// column.
        /// </summary>
        public static void FixSummaryPageHeaderReferences(LanvoraWorkbook resultWorkbook, WorkbookMetadataHelper metadataHelper)
        {
            string periodHeaderRowName = metadataHelper.WorksheetToPeriodMetadataRowNames["Summary Page"].ColumnHeaderRowName;
            string qEndRowName = metadataHelper.WorksheetToPeriodMetadataRowNames["Summary Page"].QEndDateRowName;
            string modelQEndDateRowName = metadataHelper.WorksheetToPeriodMetadataRowNames["Model"].QEndDateRowName;

            int headerRow = resultWorkbook.Workbook.GetRangeByName(periodHeaderRowName).Row;
            int qEndRow = resultWorkbook.Workbook.GetRangeByName(qEndRowName).Row;
            int modelQEndDateRow = resultWorkbook.Workbook.GetRangeByName(modelQEndDateRowName).Row;

            foreach (Period period in resultWorkbook.SummaryPage.ColumnManager.PeriodHeaders.Keys)
            {
                IRange addingModel = resultWorkbook.Model.ColumnManager.GetHeaderCellByPeriod(period);
                IRange addingSummary = period.GetRowCell(headerRow);

                addingSummary.Formula = addingModel.GetAddress(false, false, false, true);

                IRange qEnd_resFix = addingSummary.ChangeRows(qEndRow);
                IRange qEnd_oriFix = addingModel.ChangeRows(modelQEndDateRow);

                qEnd_resFix.Formula = qEnd_oriFix.GetAddress(false, false, false, true);

                // Recalculates the header cell immediately so its value reflects the new link.
                addingSummary.Calculate();
            }
        }

        /// <summary>
        /// The else branch depends on its catch. A missing address mapping, an unknown period
        /// prefix or an incomparable pair of periods all end in the fallback, which keeps the
        /// translator's result and adds the UnableToTranslateFormula comment.
        /// </summary>
        public void ExtrapolateSummaryPageFormula(RelationalTranslateResult relationalTranslateResult, IRange sourceCell, IRange targetCell, ColumnManager sourceColumnManager, LanvoraWorkbook targetWorkbook)
        {
            // If all precedents were parsed, the translated result can be used directly
            if (relationalTranslateResult.RelationalFormula.AllPrecedentsParsed)
            {
                targetCell.Formula = relationalTranslateResult.Result;
            } 
            else
            {
                try
                {
                    ColumnManager targetColumnManager = targetWorkbook.SummaryPage.ColumnManager;

                    Period sourceCellPeriod = sourceColumnManager.GetPeriodByColumnNumber(sourceCell.Column);
                    Period targetCellPeriod = targetColumnManager.GetPeriodByColumnNumber(targetCell.Column);

                    // Order matters: the #REF! pass searches this pass's output, so ordinary
                    // addresses are already remapped before the markers are counted.
                    string formulaResultWithRefErrors = TranslateNonRefErrorSummaryPageAddresses(relationalTranslateResult, sourceColumnManager, targetColumnManager, sourceCellPeriod, targetCellPeriod);

                    TranslateRefErrorSummaryPageAddresses(relationalTranslateResult, formulaResultWithRefErrors, targetCell, sourceColumnManager, targetColumnManager, sourceCellPeriod, targetCellPeriod);
                } 
                catch
                {
                    targetCell.Formula = relationalTranslateResult.Result;
                    BasePeriodInserter.AddPeriodInserterComment(PeriodInserterComments.UnableToTranslateFormula, targetCell);
                }
            }
        }

        /// <summary>
        /// Only precedents flagged IsNotLegalAddress are mapped, each distinct address once.
        /// Address matches are then replaced from left to right. A match with no mapping throws
        /// KeyNotFoundException, which ExtrapolateSummaryPageFormula catches.
        /// </summary>
        private string TranslateNonRefErrorSummaryPageAddresses(RelationalTranslateResult relationalTranslateResult, ColumnManager sourceColumnManager, ColumnManager targetColumnManager, Period sourceCellPeriod, Period targetCellPeriod)
        {
            Dictionary<string, string> sourceAndTargetAddressesMapping = new Dictionary<string, string>();
            string resultFormulaString = relationalTranslateResult.Result;

            foreach (Precedent precedent in relationalTranslateResult.RelationalFormula.Precedents)
            {
                if (precedent.ParseError == Precedent.ParseErrors.IsNotLegalAddress)
                {
                    string precedentAddress = precedent.Address;
                    if (!sourceAndTargetAddressesMapping.ContainsKey(precedentAddress))
                    {
                        sourceAndTargetAddressesMapping.Add(precedentAddress, TranslateCellAddress(precedent, sourceColumnManager, targetColumnManager, sourceCellPeriod, targetCellPeriod));
                    }
                }
            }

            StringBuilder resultFormula = new StringBuilder(resultFormulaString);
            int replacementFormulaLengthAdjustment = 0;
            // After a range match, the next match is skipped and treated as the range's end, which
            // was already replaced together with the range.
            bool skipNextMatchBecauseWasEndOfRange = false;

            List<Match> addressMatches = AddressParser.GetFullCellRangeReferences(resultFormulaString, false).ToList();

            for (int i = 0; i < addressMatches.Count(); i++)
            {
                Match match = addressMatches[i];

                if (skipNextMatchBecauseWasEndOfRange)
                {
                    skipNextMatchBecauseWasEndOfRange = false;
                    continue;
                }

                // This skips references to other worksheets
                if (AddressParser.GetWorksheetNameMatches(match.Value).Any())
                {
                    continue;
                }

                // This handles Ranges
                if (match.Value.Contains(":"))
                {
                    skipNextMatchBecauseWasEndOfRange = true;
                    string[] matchComponents = match.Value.Split(':');
                    // Both ends must be in the mapping. Each end is translated on its own, and the
                    // pair is rejoined with a colon.
                    ReplaceAddressOfPrecedent(ref resultFormula, ref replacementFormulaLengthAdjustment, match.Value, match.Index, sourceAndTargetAddressesMapping[matchComponents[0]] + ':' + sourceAndTargetAddressesMapping[matchComponents[1]]);
                    continue;
                }

                // This should handle just regular cells and columns/rows
                ReplaceAddressOfPrecedent(ref resultFormula, ref replacementFormulaLengthAdjustment, match.Value, match.Index, sourceAndTargetAddressesMapping[match.Value]);
            }

            return resultFormula.ToString();
        }

        /// <summary>
        /// Precedents past the left bound are translated in list order, and the i-th #REF! receives
        /// the i-th translation; a translation can itself be #REF! again. If the counts differ, the
        /// markers cannot be paired. In that case the translator's result is used with a comment,
        /// and the first pass's output is dropped.
        /// </summary>
        private void TranslateRefErrorSummaryPageAddresses(RelationalTranslateResult relationalTranslateResult, string translatedFormulaWithRefErrors, IRange targetCell, ColumnManager sourceColumnManager, ColumnManager targetColumnManager, Period sourceCellPeriod, Period targetCellPeriod)
        {
            List<string> targetAddresses = new List<string>();

            RelationalFormula relationalFormula = relationalTranslateResult.RelationalFormula;

            foreach (Precedent precedent in relationalFormula.Precedents.Where(p => p.ParseError == Precedent.ParseErrors.IsPastLeftBoundOfWorksheet))
            {
                targetAddresses.Add(TranslateCellAddress(precedent, sourceColumnManager, targetColumnManager, sourceCellPeriod, targetCellPeriod));
            }

            MatchCollection refErrorMatches = refErrorRegex.Matches(translatedFormulaWithRefErrors);

            if (refErrorMatches.Count == targetAddresses.Count)
            {
                int replacementFormulaLengthAdjustment = 0;
                StringBuilder resultFormulaBuilder = new StringBuilder(translatedFormulaWithRefErrors);

                for (int i = 0; i < refErrorMatches.Count; i++)
                {
                    ReplaceAddressOfPrecedent(ref resultFormulaBuilder, ref replacementFormulaLengthAdjustment, refErrorMatches[i].Value, refErrorMatches[i].Index, targetAddresses[i]);
                }

                targetCell.Formula = resultFormulaBuilder.ToString();
            } 
            else
            {
                targetCell.Formula = relationalTranslateResult.Result;
                BasePeriodInserter.AddPeriodInserterComment(PeriodInserterComments.UnableToTranslateFormula, targetCell);
            }
        }

        /// <summary>
        /// The offset is zero when the column is absolute or the formula cell has no period;
        /// otherwise it is how far the precedent's period lies behind the formula's period. It
        /// steps back that many periods of the precedent's type from the target period. The new
        /// column letters are joined to the precedent's row digits, so precedent C12 whose shifted
        /// period sits in column F becomes F12.
        /// </summary>
        private string TranslateCellAddress(Precedent precedent, ColumnManager sourceColumnManager, ColumnManager targetColumnManager, Period sourceCellPeriod, Period targetCellPeriod)
        {
            string precedentAddress = precedent.Address;
            IRange sourceCell = sourceColumnManager.StandardWorksheet.Worksheet.GetRange(precedentAddress);
            Period precedentPeriod = sourceColumnManager.GetPeriodByColumnNumber(sourceCell.Column);

            bool isColumnAbsolute = AddressParser.IsColumnAbsolute(precedentAddress);
            int negativeOffset = (sourceCellPeriod != null && !isColumnAbsolute) ? FindNegativeOffsetColumn(precedentPeriod, sourceCellPeriod) : 0;

            PeriodTypeRelation precedentColumnPrefix = GetPrecedentColumnPrefix(precedentPeriod, isColumnAbsolute);
            Period offsetColumn = targetColumnManager.GetRelativePeriod(targetCellPeriod, -negativeOffset, precedentColumnPrefix.PeriodTypeString);

            // If the offset column was trying to offset a column past the left boundary of the model
            if (offsetColumn == null)
            {
                return refErrorString;
            }

            // Pull the column letters out of a cell address
            string translatedColumnAddress = Regex.Match(offsetColumn.GetRowCell(5).GetAddress(false), @"[A-Za-z]+").Value;
            // The first run of digits in the precedent address, which is its row number.
            string checkLastChar = Regex.Match(precedentAddress, @"[\d]+").Value;
            return translatedColumnAddress + checkLastChar;
        }

        /// <summary>
        /// Returns how many precedent-type periods the precedent lies behind the formula's period.
        /// Pairs that are neither the same type nor parent and child throw.
        /// </summary>
        private int FindNegativeOffsetColumn(Period precedentPeriod, Period originalFormulaPeriod)
        {
            int precedentYear = precedentPeriod.Year;
            int precedentPeriodNumber = precedentPeriod.PeriodNumber;
            int precedentPeriodsInYear = precedentPeriod.PeriodsInYear;

            // Annual Precedent Column
            if (precedentPeriod.IsAnnual)
            {
                // An annual precedent counts whole years: a formula in year Y that references
                // fiscal year Y-2 gives 2.
                return originalFormulaPeriod.Year - precedentYear;
            }

            // Original Column is Annual but Precedent Column is Subyear
            if (originalFormulaPeriod.IsAnnual)
            {
                // Counts back from the last subperiod of the formula's year. Formula in fiscal
                // year Y with precedent Q2 of Y-1 and 4 periods a year gives (1+1)*4-2 = 6, the
                // quarters from Q4 of Y back to Q2 of Y-1.
                return ((originalFormulaPeriod.Year - precedentYear + 1) * precedentPeriodsInYear) - (precedentPeriodNumber);
            }

            // If the original column and precedent column are the same period type
            if (precedentPeriod.PeriodType == originalFormulaPeriod.PeriodType)
            {
                // For example, a formula in Q1 of Y with precedent Q3 of Y-1 gives (1*4)+(1-3) =
                // 2.
                return CalculateSubPeriodOffset(originalFormulaPeriod, precedentPeriodsInYear, precedentYear, precedentPeriodNumber);
            }

            // If the original column and precedent column are related to each other (original is in the immediate parent chain of the precedent)
            else if (precedentPeriod.ParentPeriod.PeriodType == originalFormulaPeriod.PeriodType)
            {
                // Compares against the largest of the formula period's subperiods, which have the
                // precedent's type.
                return CalculateSubPeriodOffset(originalFormulaPeriod.SubPeriods.Max(), precedentPeriodsInYear, precedentYear, precedentPeriodNumber);
            }

            // If the original column and precedent column are related to each other (precedent is in the immediate parent chain of the original)
            else if (originalFormulaPeriod.ParentPeriod.PeriodType == precedentPeriod.PeriodType)
            {
                // Compares against the formula period's parent, which has the precedent's type.
                return CalculateSubPeriodOffset(originalFormulaPeriod.ParentPeriod, precedentPeriodsInYear, precedentYear, precedentPeriodNumber);
            }

            throw new ArgumentException($"Can't compare offsets of {precedentPeriod} and {originalFormulaPeriod}");
        }

        /// <summary>
        /// Year gap times periods per year plus the gap in period numbers, with both periods
        /// counted in the precedent's type.
        /// </summary>
        private static int CalculateSubPeriodOffset(Period originalComparisonPeriod, int precedentPeriodsInYear, int precedentYear, int precedentPeriodNumber)
        {
            return (((originalComparisonPeriod.Year - precedentYear) * precedentPeriodsInYear) + (originalComparisonPeriod.PeriodNumber - precedentPeriodNumber));
        }

        /// <summary>
        /// A null column also maps to Absolute, because the is check is false for null.
        /// </summary>
        private PeriodTypeRelation GetPrecedentColumnPrefix(Column precedentColumn, bool isAbsolute)
        {
            if (isAbsolute || !(precedentColumn is Period))
            {
                return PeriodTypeRelations.Absolute;
            }
            string periodTypePrefix = (precedentColumn as Period).PeriodPrefix;
            return GetPeriodTypeRelation(periodTypePrefix);
        }

        /// <summary>
        /// Only the Q, F and H prefixes are recognised; any other prefix throws, which ends in the
        /// caller's fallback.
        /// </summary>
        private PeriodTypeRelation GetPeriodTypeRelation(string periodPrefix)
        {
            switch (periodPrefix)
            {
                case "Q":
                    return PeriodTypeRelations.Quarter;

                case "F":
                    return PeriodTypeRelations.FiscalYear;

                case "H":
                    return PeriodTypeRelations.Half;

                default:
                    throw new ArgumentException($"The period type prefix '{periodPrefix}' could not be accurately parsed");
            }
        }

        /// <summary>
        /// Match indices refer to the unmodified formula, so each replacement starts at the index
        /// plus the length change accumulated so far. Replacing C5 with AA5 adds 1, which moves a
        /// later match at 20 to 21. Because the window is exactly the match's length, only that one
        /// occurrence is replaced.
        /// </summary>
        private static void ReplaceAddressOfPrecedent(ref StringBuilder formulaToConvert, ref int formulaLengthAdjustment, string matchValue, int matchIndex, string newAddress)
        {
            formulaToConvert.Replace(matchValue, newAddress, matchIndex + formulaLengthAdjustment, matchValue.Length);
            formulaLengthAdjustment += (newAddress.Length - matchValue.Length);
        }

        public bool CheckIfLastPeriodIsAnnual(ColumnManager columnManager)
        {
            // Uses the final entry of PeriodHeaders; Last throws if there are no entries.
            return columnManager.PeriodHeaders.Last().Key.IsAnnual;
        }
    }
}
