/*
 * Converts row formulas on standard worksheets between two spellings: compact bracketed DSL calls
 * such as [SameCol(x)], and relational precedents such as {row|Q-1} or {self.row|self.column}. In
 * the forward direction, TranslateStandardFormulaToExcelFormula expands each bracketed call
 * through its apply function in DslFunctions. It then puts real row names and period tokens back
 * in place of the self-references and hands the relational result to the workbook's formula
 * translator. In the reverse direction, TransformFormulaToCompleteStandardFormula swaps shorthand
 * and row-specific names for self-references, then runs every parse function over several passes.
 * Each parse function collapses a pattern it recognises into a bracketed call, so later parsers
 * can build on earlier output. Both directions rely on the DslFunctions table built in the
 * constructor and on a tools object created from the same workbook.
 */
using ModelModification.Exceptions;
using ModelModification.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Exceptions;
using CC = QuavaNix;
using XlInterface;

namespace ModelModification.WorkingRangeFormulas
{
    /// <summary>
    /// Each instance is bound to one workbook and keeps a per-column period cache, so one instance
    /// serves cells of that workbook only.
    /// </summary>
    public class StandardRowFormulaTranslator
    {
        /// <summary>
        /// The lazy quantifier stops at the first closing bracket, so "[A(x)]+[B(y)]" yields two
        /// matches, each handed separately to Translate.
        /// </summary>
        public static readonly Regex DslFormulaRegex = new Regex(@"\[.*?\]");

        /// <summary>
        /// Cache filled by GetPeriodFromCell. The key is the column number alone, so all worksheets
        /// handled by one instance share an entry per column, and a null period is cached like any
        /// other.
        /// </summary>
        private readonly Dictionary<int, Period> ColIdxToPeriodMapping = new Dictionary<int, Period>();
        /// <summary>
        /// Upper bound on full passes of all parse functions in
        /// TransformFormulaToCompleteStandardFormula. Patterns that need more rewriting rounds than
        /// this are returned partly collapsed.
        /// </summary>
        private const int MaxRelationalFormulaToDslConversionIterations = 3;

        /// <summary>
        /// Written in place of a cell's own row name inside "{...|" by
        /// ReplaceNamesWithSelfReferenceStrings, and turned back into a real name by
        /// ReplaceSelfReferenceStringsWithNames.
        /// </summary>
        private const string SelfReferenceRow = "self.row";
        private const string SelfReferenceRowMatch = @"self\.row";
        /// <summary>
        /// Written in place of the "&lt;PeriodType[0]&gt;0" token of the cell's own period, e.g.
        /// "|Q0}" becomes "|self.column}" for a period whose PeriodType starts with 'Q'.
        /// </summary>
        private const string SelfReferenceColumn = "self.column";
        private const string SelfReferenceColumnMatch = @"self\.column";

        /// <summary>
        /// A relational precedent: an opening brace, text without '}', a pipe, more text and a
        /// closing brace, e.g. "{Sales|F-1}".
        /// </summary>
        private static readonly string RelationalPrecedentMatchString = @"{[^}]+\|[^}]+}";
        /// <summary>
        /// Same shape, but the row part must be the literal self.row, e.g. "{self.row|Q-3}"; used
        /// to capture sub-period cells in the conditional sub-period sum.
        /// </summary>
        private static readonly string RelationalPrecedentWithSelfRow = @"{self\.row\|[^}]+}";
        /// <summary>
        /// A single character class; callers append "+?". The dot is included so that "self.row"
        /// also matches as a row name.
        /// </summary>
        private static readonly string RowNameMatchString = @"[\w\d_\.]";
        /// <summary>
        /// Matches text such as "SUM([SameCol(A)]:[SameCol(B)])", capturing A and B for the
        /// [VerticalSum(A,B)] rewrite.
        /// </summary>
        private static readonly string ParseToSameColumnContinuousVerticalSumRegex =
            $@"SUM\(\[SameCol\((?<FirstRow>{RowNameMatchString}+?)\)\]:\[SameCol\((?<SecondRow>{RowNameMatchString}+?)\)\]\)";

        private static readonly Regex RelationalPrecedentRegex = new Regex(RelationalPrecedentMatchString);
        /// <summary>
        /// One or more precedents, each optionally followed by a comma, so
        /// "{self.row|Q-1},{self.row|Q0}" is a single match that ParseToCellListOfSubPeriods can
        /// split back into its items.
        /// </summary>
        private static readonly Regex PrecedentListRegex = new Regex($@"({RelationalPrecedentMatchString},?)+");

        /// <summary>
        /// Builds the Excel text for each apply function; created from the same workbook passed to
        /// the constructor.
        /// </summary>
        private readonly TemplateModificationTools tools;
        private readonly CC.LanvoraWorkbook lanvoraWorkbook;

        /// <summary>
        /// Keyed by DSL function name as written inside brackets. ApplyFunction expands a call into
        /// Excel text for a given cell and its comma-split args. ParseToStandardFormulaFunction
        /// recognises the expanded form in a standard formula and collapses it back; entries whose
        /// parser is null are only ever expanded.
        /// </summary>
        internal readonly Dictionary<string, (
            Func<IRange, string[], string> ApplyFunction,
            Func<IRange, Period, string, ParsedToStandardFormulaFunctionResult> ParseToStandardFormulaFunction)> DslFunctions;

        /// <summary>
        /// Replaces all shorthand row names ('z_...' or 'y_...') in relational precedents with another name of the same row
        /// that is not a shorthand name, e.g. '{z_GrossProfit|F0}' becomes '{GrossProfit|F0}'.
        /// </summary>
        /// <param name="standardWorksheet"></param>
        /// <param name="relationalFormula"></param>
        public static void ReplaceCompanySpecificNamesWithLibraryWideNames(
            StandardWorksheet standardWorksheet,
            StringBuilder relationalFormula)
        {
            // Pairs are collected first and applied afterwards, so every match is read from the
            // same snapshot of the formula.
            var replacements = new List<(string, string)>();
            var matches = RelationalPrecedentRegex.Matches(relationalFormula.ToString());

            foreach (var match in matches)
            {
                // For the match "{z_GrossProfit|F0}", Split('|')[0] is "{z_GrossProfit" and
                // Remove(0, 1) strips the brace, giving "z_GrossProfit".
                var relationalPrecedent = match.ToString().Split('|')[0].Remove(0, 1);
                // Only shorthand names are rewritten; all other precedents stay as written.
                if (!relationalPrecedent.StartsWith("z_") && !relationalPrecedent.StartsWith("y_"))
                {
                    continue;
                }

                var rowNames = standardWorksheet.WorksheetNamesManager
                    .GetRowNamesByRowName(relationalPrecedent);
                // Takes the first alternative name of the same row that is not itself a shorthand.
                // The null-conditional chain yields null when the row is unknown or has no such
                // name, and the precedent is then left unchanged.
                var replacement = rowNames?.OtherNames
                    .Where(n => !n.Identifier.StartsWith("z_") && !n.Identifier.StartsWith("y_"))
                    .FirstOrDefault()?
                    .Identifier;

                if (replacement != null)
                {
                    replacements.Add((relationalPrecedent, replacement));
                }
            }

            // The search text includes the opening brace and the pipe, so "{z_A|" rewrites only
            // the row part of a precedent and cannot hit "{z_AB|". A name collected twice is
            // harmless, because its second Replace finds nothing left to change.
            replacements.ForEach(r =>
            {
                relationalFormula.Replace("{" + r.Item1 + "|", "{" + r.Item2 + "|");
            });
        }

        /// <summary>
        /// Replaces all column-and-row-specific relational formulas with library-wide self-referencial formulas. E.g.,
        /// '{Property, Plant, &amp;...|F0}' becomes '{self.row|F0}'
        /// '{Property, Plant, &amp;...|F-1}' becomes '{self.row|F-1}'
        /// '{GPPE,PropertyLeasedMemberC|Q0}' becomes '{self.row|Q0}'
        /// </summary>
        /// <param name="standardWorksheet"></param>
        /// <param name="cell"></param>
        /// <param name="relationalFormula"></param>
        public static void ReplaceNamesWithSelfReferenceStrings(
            StandardWorksheet standardWorksheet,
            IRange cell,
            StringBuilder relationalFormula)
        {
            // A null period means the cell's column has no period in the column manager; the
            // column step is then skipped and only row names are rewritten.
            var period = standardWorksheet.ColumnManager.GetPeriodByColumnNumber(cell.Column);
            if (period != null)
            {
                // This is plain text, not a pattern, and StringBuilder.Replace is literal. If
                // PeriodType[0] is 'Q', this builds "|Q0}", so "{Sales|Q0}" becomes
                // "{Sales|self.column}" before the row step turns it into
                // "{self.row|self.column}".
                var periodRegex = $"|{period.PeriodType[0]}0}}";
                relationalFormula.Replace(periodRegex, $@"|{SelfReferenceColumn}}}");
            }

            // Every identifier attached to the cell's row is replaced, so a precedent written with
            // any alias of the row becomes self.row. Other relative tokens such as "|F-1}" keep
            // their column part.
            standardWorksheet.WorksheetNamesManager.GetAllNamesByRow(cell.Row)
                .Select(n => n.Identifier)
                .ToList()
                .ForEach(n =>
                {
                    relationalFormula.Replace("{" + n + "|", "{" + SelfReferenceRow + "|");
                });

        }



        /// <summary>
        /// Applies a regex replacement for each arg encountered in the  given 'formula'. 
        /// </summary>
        /// <param name="standardWorksheet"></param>
        /// <param name="cell"></param>
        /// <param name="formula"></param>
        /// <returns></returns>
        public static string ReplaceSelfReferenceStringsWithNames(StandardWorksheet standardWorksheet, IRange cell, string formula)
        {
            var replacedFormula = formula;

            // The column and row placeholders are resolved independently; a formula may contain
            // either, both or neither.
            if (replacedFormula.Contains(SelfReferenceColumn))
            {
                // A formula that uses self.column cannot be resolved without a period for the
                // cell's column, so this throws instead of leaving the placeholder in the formula.
                var period = standardWorksheet.ColumnManager.GetPeriodByColumnNumber(cell.Column)
                    ?? throw new ArgumentException($"The period for the provided cell could not be identified, since it is likely not in a standard working range.");

                // Reverses the forward step: "|self.column}" becomes "|Q0}" when PeriodType[0] is
                // 'Q'.
                var regexSub = $@"|{period.PeriodType[0]}0}}";
                replacedFormula = formula.Replace($"|{SelfReferenceColumn}}}", regexSub);
            }

            if (replacedFormula.Contains(SelfReferenceRow))
            {
                // Sorting before FirstOrDefault makes the chosen alias the same on every call for
                // a given row, whatever order the names manager returns them in.
                var rowName = standardWorksheet.WorksheetNamesManager.GetAllNamesByRow(cell.Row)
                            .Select(n => n.Identifier)
                            .OrderBy(n => n)
                            .FirstOrDefault();

                if (rowName == null)
                {
                    throw new ArgumentException("The given cell did not have any row names, which are required for standard formula unpacking.");
                }
                // Only "{self.row|" is rewritten. A self.row that appears as a bracketed DSL
                // argument is not touched here; Translate has already expanded those before this
                // method runs.
                replacedFormula = replacedFormula.Replace("{" + SelfReferenceRow + "|", "{" + rowName + "|");
            }

            return replacedFormula;
        }

        /// <summary>
        /// Builds the tools helper and the DslFunctions table. The table holds delegates bound to
        /// this instance, so they share its workbook, tools object and period cache.
        /// </summary>
        public StandardRowFormulaTranslator(CC.LanvoraWorkbook lanvoraWorkbook)
        {
            tools = new TemplateModificationTools(lanvoraWorkbook);
            this.lanvoraWorkbook = lanvoraWorkbook;

            // The arg for each function are the args resulting from splitting it by the ',' characters
            DslFunctions = new Dictionary<string, (Func<IRange, string[], string>, Func<IRange, Period, string, ParsedToStandardFormulaFunctionResult>)>
            {
                { "PreviousCol", (PreviousColumnReferenceSingleCell, ParseToPrevCol) },
                { "SameCol", (SameColumnReferenceSingleCell, ParseToSameCol) },
                { "SamePeriodPrevYear", (SamePeriodPreviousYear, ParseToSamePeriodPrevYear) },
                { "SubPeriodListSameRow", (CellListOfSubPeriods, ParseToCellListOfSubPeriods) },
                { "VerticalSum", (SameColumnContinuousVerticalSum, ParseToSameColumnContinuousVerticalSum) },
                { "ConditionalSumSubPeriodsSameRow", (ConditionalSumOfSubPeriods, ParseToConditionalSumOfSubPeriods) },
                { "YoYChange", (YoYChangeFormula, null) },
                { "YoYGrowth", (YoYGrowthFormula, ParseToYoYGrowth) },
                { "QoQGrowth", (QoQGrowthFormula, ParseToQoQGrowth) },
                { "HoHGrowth", (HoHGrowthFormula, ParseToHoHGrowth) },
                { "NegSafeYoYGrowth", (NegativeSafeYoYGrowthFormula, ParseToNegSafeYoYGrowth) },
                { "ConditionalVerticalSum", (SameColumnContinuousConditionalVerticalSum, ParseSameColumnContinuousConditionalVerticalSum) },
                { "VerticalBackout", (VerticalBackoutFormula, ParseVerticalBackoutFormula) },

                // These transformations are non-decompositional, hence the parseTo...Func is null
                { "BeginningOfPeriod", (BeginningOfPeriod, null) },
                { "SubPeriodsInYear", (SubPeriodsInYear, null) },
                { "MonthsInPeriod", (MonthsInPeriod, null) },
                { "ProportionYearInSubPeriod", (ProportionYearInSubPeriod, null) },
            };
        }

        /// <summary>
        /// Translates a FDS string to an Excel formula using the Relational-Translator. 
        /// This algorithm works by first performing string replacements for DSL functions, e.g.
        /// [BeginningOfPeriod(wr_row)]. After this, it replaces the self-references with the row's name
        /// and translates the resulting relational formula.
        /// </summary>
        /// <param name="standardRowDefinitionFormula"></param>
        /// <param name="cellToApply"></param>
        /// <returns></returns>
        public string TranslateStandardFormulaToExcelFormula(string standardRowDefinitionFormula, IRange cellToApply, bool throwException = false)
        {
            // Cells outside a standard worksheet have no row names or periods to resolve against.
            var modelToApplyTo = lanvoraWorkbook.GetStandardWorksheetByRange(cellToApply);
            if (modelToApplyTo == null)
            {
                // With throwException false, every expected failure in this method ends in a null
                // return instead of an exception.
                if (throwException)
                {
                    throw new ArgumentException($"Standard formulas are only available for cells on Standard Worksheets.");
                }
                return null;
            }

            // First we apply string DSL formulas
            var relationalFormula = "";
            try
            {
                // First expands each bracketed DSL call into Excel text, leaving relational
                // precedents such as {self.row|F-1} in place.
                relationalFormula = TranslateDslFormula(standardRowDefinitionFormula, cellToApply);
            }
            catch (StandardRowDefinitionException)
            {
                // TranslateDslFormula wraps every error from the apply functions in
                // StandardRowDefinitionException, so this single catch covers unknown function
                // names, missing arguments and tool failures.
                if (throwException)
                {
                    throw;
                }
                // We return null if we get an expected exception
                return null;
            }

            // Using the relational formula, we will use the given translator and repeatedly call its Translate method 
            // in order to fully decompose the relational formula.
            // This should end up being a series of applications of DSL formula unpackings followed by a relational-algebra decoding.
            if (relationalFormula == null)
            {
                return null;
            }
            // This call sits outside the try block, so its ArgumentException for a missing period
            // or row name reaches the caller whatever throwException is set to.
            relationalFormula = ReplaceSelfReferenceStringsWithNames(modelToApplyTo, cellToApply, relationalFormula);
            // By now the formula holds Excel text plus relational precedents with real row names
            // and period tokens; the workbook translator resolves those precedents for
            // cellToApply.
            var relationalFormulaObj = RelationalFormulaTools.CreateRelationalFormulaObj(relationalFormula);
            var xlTranslateResult = lanvoraWorkbook.TranslateFormula(cellToApply, relationalFormulaObj);

            // A failed relational translation is reported as null rather than as an exception.
            if (!xlTranslateResult.Success)
            {
                return null;
            }

            return xlTranslateResult.Result;
        }


        /// <summary>
        /// Takes a row definition like [YoYChange(Estimates,CurrentPriceCAGRFC4yr)]/{self.row|F-1} and 
        /// changes it to something like 
        /// [SameCol(z_CurrentPriceCAGRFC4yr)]/([SameCol(z_Estiamtes)]/[SameCol([CurrentDollarPriceCAGRFC4yr)])-1.
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="cell"></param>
        /// <returns></returns>
        public string TransformFormulaToCompleteStandardFormula(string formula, IRange cell)
        {
            // Unlike TranslateStandardFormulaToExcelFormula, this direction always throws for a
            // cell outside a standard worksheet.
            var worksheet = lanvoraWorkbook.GetStandardWorksheetByRange(cell);
            if (worksheet == null)
            {
                throw new ArgumentException($"The provided cell was not located in a StandardWorksheet.");
            }

            // All rewriting below edits this builder in place, so each step sees the output of the
            // previous one.
            var fullyReplacedFormula = new StringBuilder(formula);

            // First we replace all shorthands with library-known row names.
            ReplaceCompanySpecificNamesWithLibraryWideNames(worksheet, fullyReplacedFormula);

            // Then, when we translate the row into something with a self.row| reference, 
            // we can be sure that it's a standard row def formula.
            ReplaceNamesWithSelfReferenceStrings(worksheet, cell, fullyReplacedFormula);

            // Now we get the period of the cell's column for the parse functions.
            var cellPeriod = GetPeriodFromCell(cell);

            // Then we automatically replace all function-indexed string formulas like
            // {self.row|F-1} with [PreviousCol(self.row)]
            //
            // We continue trying to replace these things until either:
            // * we've reached a maximum specified number of iterations
            // * the formula no longer changes.
                
            // Get the parse-functions we want to apply to the entire thing.
            var standardFormulaParsers = DslFunctions.Where(kvp => kvp.Value.ParseToStandardFormulaFunction != null).ToList();
            // Holds the state before each pass, so a pass that changes nothing can be detected by
            // string comparison.
            string oldFormulaStr = fullyReplacedFormula.ToString();

            // We have multiple base concepts to which this rule applies:
            // 
            //   For DSL-rich standard formulae, this could be multi-pass conversion, e.g.:
            //     [YoYChange(Estimates,CurrentPriceCAGRFC4yr)]/{self.row|F-1} => [SameCol(z_CurrentPriceCAGRFC4yr)]/([SameCol(z_Estiamtes)]/[SameCol([CurrentDollarPriceCAGRFC4yr)])-1
            // 
            //   For model-specific growth rates, this could be singular-pass conversion, e.g.:
            //     {Property, Plant, &...|Q0}/{Property, Plant, &...|Q-1]-1 => [SameCol(z_PPOEGrossCF)]/[PrevCol(z_PPOEGrossCF)]-1
            //     (1) {self.row|Q0}/{self.row|Q-1]-1 => 
            //     (2) {self.row|Q0}/[PrevCol({self.row})]-1 => 
            //     (3) [SameCol(z_PPOEGrossCF)]/[PrevCol(z_PPOEGrossCF)]-1
            // 
            // Both scenarios can be resolved by repeated application of the Parse...() functions in StandardRowFormulaTranslator.
            // However, the way we want to handle infinite loops is to limit on the number of iterations, not in whether they explicitly
            // change or not. So we want to only break the for-loop if either:
            //
            // * Iteration == MAX_ITER
            // * No change found in the string.
            for (int i = 0; i < MaxRelationalFormulaToDslConversionIterations; i++)
            {
                // Within one pass, parsers run in the table's enumeration order and each one sees
                // the text left by the ones before it. A composite pattern such as YoYGrowth can
                // therefore complete in the same pass as SameCol and SamePeriodPrevYear if it
                // comes after them, or in the next pass if not.
                foreach (var kvp in standardFormulaParsers)
                {
                    var function = kvp.Value.ParseToStandardFormulaFunction;
                    // The parser only inspects a string snapshot; the builder is changed only
                    // through the returned result's ApplyReplacements.
                    function(cell, cellPeriod, fullyReplacedFormula.ToString())
                        .ApplyReplacements(fullyReplacedFormula);
                }

                var newFormulaStr = fullyReplacedFormula.ToString();
                // Example: if passes one and two change the formula and pass three changes
                // nothing, the loop breaks during pass three. If every pass changes something, the
                // loop simply stops after the third.
                if (oldFormulaStr == newFormulaStr)
                {
                    break;
                }
                oldFormulaStr = newFormulaStr;
            }

            // After both a break and a finished loop, oldFormulaStr equals the builder's final
            // text.
            return oldFormulaStr;
        }

        #region DSL TRANSLATION FUNCTIONS
        /// <summary>
        /// Converts every exception from Translate into StandardRowDefinitionException, which is
        /// the type TranslateStandardFormulaToExcelFormula catches.
        /// </summary>
        internal string TranslateDslFormula(string standardRowDefinitionFormula, IRange cellToApply)
        {
            try
            {
                return Translate(standardRowDefinitionFormula, cellToApply);
            }
            catch (Exception e)
            {
                // The message carries the absolute address of the whole row, and the underlying
                // exception is kept as the inner exception.
                throw new StandardRowDefinitionException(
                    $"{cellToApply.EntireRow.GetAddress(true, true)}: " +
                    $"Could not translate the DSL component of the standard row definition formula {standardRowDefinitionFormula}.",
                    e);
            }
        }


        /// <summary>
        /// Returns the formula with every bracketed DSL call expanded, or null as soon as any apply
        /// function returns null.
        /// </summary>
        private string Translate(string standardRowDefinitionFormula, IRange cellToApply)
        {
            // Matches are taken once from the input string, so text inserted by earlier
            // replacements is never re-scanned for brackets.
            foreach (var match in DslFormulaRegex.Matches(standardRowDefinitionFormula))
            {
                var matchString = match.ToString();
                // Spaces are removed along with the brackets, so "[VerticalBackout(A, B)]" becomes
                // "VerticalBackout(A,B)", giving the name "VerticalBackout" and the args ["A",
                // "B"].
                matchString = matchString.Replace("[", string.Empty).Replace("]", string.Empty).Replace(" ", string.Empty);
                var functionCall = matchString.Split('(');
                var functionName = functionCall[0];
                // The name must equal a key exactly. An unknown name throws KeyNotFoundException,
                // which TranslateDslFormula then wraps.
                var applyFunction = DslFunctions[functionName].ApplyFunction;

                // Text after the first '(' has every ')' removed and is split on ','. A call
                // without parentheses, such as "[SubPeriodListSameRow]", gets an empty array.
                var args = functionCall.Length > 1 ?
                    matchString.Split('(')[1].Replace(")", string.Empty).Split(',') :
                    new string[] { };

                var applyResult = applyFunction(cellToApply, args);
                // One unresolved call makes the whole formula untranslatable, so partial output is
                // never returned.
                if (applyResult == null)
                {
                    return null;
                }

                // String.Replace rewrites every occurrence of the bracketed text, so a call
                // repeated in the formula is expanded everywhere by its first match.
                standardRowDefinitionFormula = standardRowDefinitionFormula.Replace(
                    match.ToString(),
                    applyResult);
            }

            return standardRowDefinitionFormula;
        }

        #region ApplicationFunctions
        /// <summary>
        /// Ignores args and builds the reference list from the cell's own sub-periods.
        /// </summary>
        private string CellListOfSubPeriods(IRange cell, string[] args)
        {
            return tools.GetCellListOfSubPeriodAddresses(cell);
        }

        private string SameColumnContinuousVerticalSum(IRange cell, string[] args)
        {
            // Both args are workbook range names. Only their row numbers are used, combined with
            // the cell's worksheet and column, so fewer than two args fails with an index error.
            var beginRow = lanvoraWorkbook.Workbook.GetRangeByName(args[0]);
            var endRow = lanvoraWorkbook.Workbook.GetRangeByName(args[1]);
            return tools.GetSameColumnVerticalContinuousSumString(
                cell.Worksheet, cell.Column,
                beginRow.Row, endRow.Row);
        }

        /// <summary>
        /// Ignores args; the sub-periods come from the cell itself.
        /// </summary>
        private string ConditionalSumOfSubPeriods(IRange cell, string[] args)
        {
            return tools.GetConditionalSumOfSubPeriodString(cell);
        }

        private string SameColumnContinuousConditionalVerticalSum(IRange cell, string[] args)
        {
            // Same argument handling as SameColumnContinuousVerticalSum, with the sum built by the
            // conditional tool method.
            var beginRow = lanvoraWorkbook.Workbook.GetRangeByName(args[0]);
            var endRow = lanvoraWorkbook.Workbook.GetRangeByName(args[1]);
            return tools.GetSameColumnConditionalVerticalContinuousSumString(
                cell.Worksheet, cell.Column,
                beginRow.Row, endRow.Row);
        }

        private string BeginningOfPeriod(IRange cell, string[] args)
        {
            // The named row is moved to the cell's column before the tools look up its
            // beginning-of-period cell.
            var targetRow = lanvoraWorkbook.Workbook.GetRangeByName(args[0]);
            // A null cell from the tools propagates as null, which makes Translate abandon the
            // whole formula.
            return tools.GetBopValueCell(targetRow.ChangeColumns(cell.Column))
                ?.GetAddress(false, false);
        }

        private string SameColumnReferenceSingleCell(IRange cell, string[] args)
        {
            var targetRow = lanvoraWorkbook.Workbook.GetRangeByName(args[0]);
            // A single-row reference in the cell's own column on the named row.
            return tools.GetCellReferenceString(cell.Worksheet, cell.Column, new[] { targetRow.Row }, false);
        }

        private string PreviousColumnReferenceSingleCell(IRange cell, string[] args)
        {
            // No argument, or the literal self.row, means the cell's own row; any other value must
            // be a workbook range name.
            if (args.Length == 0 || args[0].Equals(SelfReferenceRow))
            {
                return ApplyPreviousCellReferenceString(cell, new[] { cell.Row });
            }

            var targetRow = lanvoraWorkbook.Workbook.GetRangeByName(args[0]);
            return ApplyPreviousCellReferenceString(cell, new[] { targetRow.Row });
        }

        /// <summary>
        /// Picks the column to reference: the cell's own column at or before column 3, otherwise
        /// the column to its left.
        /// </summary>
        private string ApplyPreviousCellReferenceString(IRange cell, int[] rowsToBeApplied)
        {
            // Example: a cell in column 3 references column 3, while a cell in column 7 references
            // column 6.
            if (CellColumnIsBeforeOrFirstOfWorkingRange(cell))
            {
                return tools.GetCellReferenceString(cell.Worksheet, cell.Column, rowsToBeApplied, false);
            }

            return tools.GetCellReferenceString(cell.Worksheet, cell.Column - 1, rowsToBeApplied, false);
        }

        /// <summary>
        /// Annual templates don't have transition periods, and hence cannot have a previous column/row reference string
        /// (as the very first columns of the model represent V periods!).
        /// 
        /// Additionally, if we have a quarterly template, we also need to protect going to the previous column if we are in the 
        /// Q0 column; applying a PreviousCol function after applying the SameCol function is not relevant.
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        private bool CellColumnIsBeforeOrFirstOfWorkingRange(IRange cell)
        {
            // The threshold is a fixed column index and does not depend on the worksheet's period
            // layout.
            return cell.Column <= 3;
        }

        private string SubPeriodsInYear(IRange cell, string[] args)
        {
            // Like the next two methods, this ignores args and depends only on the cell's column
            // number.
            return tools.GetDaysInYearDividedByDaysInPeriodString(cell.Column);
        }

        private string MonthsInPeriod(IRange cell, string[] args)
        {
            return tools.GetMonthsInPeriodString(cell.Column);
        }

        private string ProportionYearInSubPeriod(IRange cell, string[] args)
        {
            return tools.GetDaysInPeriodDividedByDaysInYearString(cell.Column);
        }

        private string VerticalBackoutFormula(IRange cell, string[] args)
        {
            // The first name gives the base row; every further name gives a row taken away from
            // it. All names resolve through workbook range names to row numbers.
            var row1 = lanvoraWorkbook.Workbook.GetRangeByName(args[0]).Row;
            var row2ThroughN = args.Skip(1).Select(n => lanvoraWorkbook.Workbook.GetRangeByName(n).Row).ToArray();

            return tools.GetVerticalBackoutFormula(cell.Worksheet, cell.Column, row1, row2ThroughN);
        }

        /// <summary>
        /// Passes the raw first argument as a name to the tools; only args[0] is used, so extra
        /// arguments are ignored.
        /// </summary>
        private string YoYChangeFormula(IRange cell, string[] args)
        {
            var numeratorRowName = args[0];
            return tools.GetYoYChangeString(numeratorRowName, cell);
        }

        private string YoYGrowthFormula(IRange cell, string[] args)
        {
            var numeratorRowName = args[0];
            return tools.GetYoYGrowthString(numeratorRowName, cell);
        }

        private string QoQGrowthFormula(IRange cell, string[] args)
        {
            var numeratorRowName = args[0];
            return tools.GetPeriodOverPeriodGrowthString(numeratorRowName, cell);
        }

        /// <summary>
        /// Builds the same tool call as QoQGrowthFormula; the period difference is left to the
        /// tools, which receive the cell.
        /// </summary>
        private string HoHGrowthFormula(IRange cell, string[] args)
        {
            var numeratorRowName = args[0];
            return tools.GetPeriodOverPeriodGrowthString(numeratorRowName, cell);
        }

        private string SamePeriodPreviousYear(IRange cell, string[] args)
        {
            // FirstOrDefault yields null for an argument-less call such as "[SamePeriodPrevYear]",
            // which is the form ParseToSamePeriodPrevYear writes for self.row.
            var rowOffset = args.FirstOrDefault();
            return tools.GetSamePeriodPreviousYearAddress(cell, rowOffset);
        }

        private string NegativeSafeYoYGrowthFormula(IRange cell, string[] args)
        {
            var numeratorRowName = args[0];
            return tools.GetNegativeSafeYoYGrowthString(numeratorRowName, cell);
        }
        #endregion

        #region ParseFunctions
        /// <summary>
        /// Rewrites "{Sales|self.column}" into "[SameCol(Sales)]". Only precedents whose column
        /// part is the self.column placeholder match, which ReplaceNamesWithSelfReferenceStrings
        /// writes for the cell's own period.
        /// </summary>
        internal ParsedToStandardFormulaFunctionResult ParseToSameCol(IRange cell, Period period, string standardFormula)
        {
            var regex = new Regex($@"{{(?<RowRef>{RowNameMatchString}+?)\|self\.column\}}");
            var matches = regex.Matches(standardFormula);
            var replacements = new List<(string, string)>();

            foreach (Match match in matches)
            {
                replacements.Add((
                    match.ToString(),
                    $@"[SameCol({match.Groups["RowRef"].Value})]"));
            }

            return new ParsedToStandardFormulaFunctionResult(replacements);
        }

        /// <summary>
        /// Chooses the relative column token that names the column to the left of this period, then
        /// collapses precedents with that token into PreviousCol calls.
        /// </summary>
        internal ParsedToStandardFormulaFunctionResult ParseToPrevCol(IRange cell, Period period, string standardFormula)
        {
            // The model's first column is a V-period (in quarterly models), so the previous-column doesn't make sense.
            // Also, protect from annual (V-only) models doing this transformation as well.
            if (period == null)
            {
                return new ParsedToStandardFormulaFunctionResult();
            }

            string prevColumnReference;
            // The token depends on layout and period number. For QuarterlyAnnual, period 1 looks
            // for "F-1", period 5 for "Q0", and any other period for "Q-1".
            switch (period.ColumnManager.PeriodLayout)
            {
                case CC.ColumnManagement.Constants.PeriodLayout.QuarterlyAnnual:
                    prevColumnReference = period.PeriodNumber == 1 ? "F-1" : period.PeriodNumber == 5 ? "Q0" : "Q-1";
                    break;
                case CC.ColumnManagement.Constants.PeriodLayout.HalfYear:
                    prevColumnReference = period.PeriodNumber == 1 ? "F-1" : period.PeriodNumber == 5 ? "H0" : "H-1";
                    break;
                case CC.ColumnManagement.Constants.PeriodLayout.QuarterlyHalfYearFY:
                    // In this layout, periods 1 and 2 depend on whether the period is a half-year,
                    // period 3 always maps to "H-1" and period 5 to "H0".
                    switch (period.PeriodNumber)
                    {
                        case 5:
                            prevColumnReference = "H0";
                            break;
                        case 1:
                            prevColumnReference = period.IsHalfYear ? "Q0" : "F-1";
                            break;
                        case 2:
                            prevColumnReference = period.IsHalfYear ? "Q0" : "Q-1";
                            break;
                        case 3:
                            prevColumnReference = "H-1";
                            break;
                        default:
                            prevColumnReference = "Q-1";
                            break;
                    }
                    break;
                default:
                    // Layouts other than the three handled above cannot be parsed; the exception
                    // escapes through TransformFormulaToCompleteStandardFormula.
                    throw new NotImplementedException("PeriodLayout Not Supported in ParseToPrevCol.");
            }

            // Requires one character before the brace that is not ',', '(' or ':', so precedents
            // that sit in a comma list, an argument list or a range are not turned into
            // PreviousCol.
            var regex = new Regex($@"[^,(:]{{(?<RowRef>{RowNameMatchString}+?)\|{prevColumnReference}\}}");
            var matches = regex.Matches(standardFormula);
            var replacements = new List<(string, string)>();

            foreach (Match match in matches)
            {
                // Substring(1) drops that leading context character, so it stays in the formula
                // and only the precedent itself is replaced.
                replacements.Add((
                    match.ToString().Substring(1),
                    $@"[PreviousCol({match.Groups["RowRef"].Value})]"));
            }

            return new ParsedToStandardFormulaFunctionResult(replacements);
        }

        internal ParsedToStandardFormulaFunctionResult ParseToSamePeriodPrevYear(IRange cell, Period period, string standardFormula)
        {
            // Without a period there is no way to tell how far back the same period of the
            // previous year lies.
            if (period == null)
            {
                return new ParsedToStandardFormulaFunctionResult();
            }

            // Quarters look four quarters back, half-years two halves back, and annual periods one
            // year back; any other period kind throws.
            var periodReference = period.IsQuarter ? "Q-4" : period.IsHalfYear ? "H-2" :
                period.IsAnnual ? "F-1" : throw new ArgumentException(
                    $"Expected to only find Quarter, Half-Year, or Annual periods, but period was {period}.");
            var regex = new Regex($@"{{(?<RowRef>{RowNameMatchString}+?)\|{periodReference}\}}");
            var matches = regex.Matches(standardFormula);
            var replacements = new List<(string, string)>();

            foreach (Match match in matches)
            {
                var rowRef = match.Groups["RowRef"].Value;
                // For self.row the call is written without parentheses, e.g. "{self.row|Q-4}"
                // becomes "[SamePeriodPrevYear]". A named row keeps its name, e.g.
                // "[SamePeriodPrevYear(Sales)]".
                var rowRefInFormula = rowRef == SelfReferenceRow ? null : $"({rowRef})";
                replacements.Add((
                    match.ToString(),
                    $@"[SamePeriodPrevYear{rowRefInFormula}]"));
            }

            return new ParsedToStandardFormulaFunctionResult(replacements);
        }

        internal ParsedToStandardFormulaFunctionResult ParseToCellListOfSubPeriods(IRange cell, Period period, string standardFormula)
        {
            // The model's first column is a V-period (in quarterly models), so the previous-column doesn't make sense.
            // Also, protect from annual (V-only) models doing this transformation as well.
            if (period == null)
            {
                return new ParsedToStandardFormulaFunctionResult();
            }

            // Only Quarterly and Semi-Annual periods have subPeriod formulas that may or may not need to be consolidated.
            if (!period.HasSubPeriods)
            {
                // Periods without sub-periods have no list to collapse.
                return new ParsedToStandardFormulaFunctionResult();
            }

            // Set equals on the relational formulas.
            var subPeriodsRelationalSet = new HashSet<string>(
                GetExpectedSubPeriodRelationalColumns(period)
                    .Select(c => $@"{{self.row|{c}}}"));
            // An empty expected set would never be meant to match, so it returns no replacements.
            if (!subPeriodsRelationalSet.Any())
            {
                return new ParsedToStandardFormulaFunctionResult();
            }

            // Each run of comma-separated precedents is one candidate list.
            var matches = PrecedentListRegex.Matches(standardFormula);
            var replacements = new List<(string, string)>();
            foreach (var match in matches)
            {
                // Spaces are removed before splitting on ',', so "{self.row|Q-1}, {self.row|Q0}"
                // yields the same two items as the unspaced form.
                var precedentsInStandardFormula = new HashSet<string>(match.ToString().Replace(" ", null).Split(','));
                // Set equality ignores order and repeats, so
                // "{self.row|Q0},{self.row|Q-3},{self.row|Q-2},{self.row|Q-1}" also collapses in a
                // QuarterlyAnnual model.
                if (precedentsInStandardFormula.SetEquals(subPeriodsRelationalSet))
                {
                    replacements.Add((match.ToString(), $@"[SubPeriodListSameRow]"));
                }
            }

            return new ParsedToStandardFormulaFunctionResult(replacements);
        }

        internal ParsedToStandardFormulaFunctionResult ParseToSameColumnContinuousVerticalSum(IRange cell, Period period, string standardFormula)
        {
            // Row names are captured lazily, one or more characters each; the result passes them
            // on unchanged as the two VerticalSum arguments.
            var regex = new Regex(ParseToSameColumnContinuousVerticalSumRegex);

            var matches = regex.Matches(standardFormula);
            var replacements = new List<(string, string)>();

            foreach (Match match in matches)
            {
                replacements.Add((
                    match.ToString(),
                    $@"[VerticalSum({match.Groups["FirstRow"].Value},{match.Groups["SecondRow"].Value})]"));
            }

            return new ParsedToStandardFormulaFunctionResult(replacements);
        }


        internal ParsedToStandardFormulaFunctionResult ParseToConditionalSumOfSubPeriods(IRange cell, Period period, string standardFormula)
        {
            // The model's first column is a V-period (in quarterly models), so the previous-column doesn't make sense.
            // Also, protect from annual (V-only) models doing this transformation as well.
            if (period == null || !period.HasSubPeriods)
            {
                // The same guard as ParseToCellListOfSubPeriods; without sub-periods there is no
                // count to build the pattern from.
                return new ParsedToStandardFormulaFunctionResult();
            }

            // We only want to work with sub periods; not accidentally add sub-period formulas together for different periods
            var subPeriodCount = period.SubPeriods.Count;

            // This only matches after ParseToCellListOfSubPeriods has already written
            // "[SubPeriodListSameRow]" into the SUM. With four sub-periods, the repeated group
            // takes {3}, giving four ISBLANK tests in total.
            var regex = new Regex(
                $@"IF\(OR\(" +
                $@"(ISBLANK\((?<SubPeriodAddress>{RelationalPrecedentWithSelfRow})\),){{{subPeriodCount - 1}}}" +
                $@"ISBLANK\((?<SubPeriodAddress>{RelationalPrecedentWithSelfRow})\)\)," +
                $@"""n/a""," +
                $@"SUM\(\[SubPeriodListSameRow\]\)\)");

            // Set equals on the relational formulas.
            var subPeriodsRelationalSet = new HashSet<string>(GetExpectedSubPeriodRelationalColumns(period));
            // The expected set holds bare column tokens such as "Q-3", not whole precedents,
            // matching what the loop below extracts.
            var matches = regex.Matches(standardFormula);
            var replacements = new List<(string, string)>();

            foreach (Match match in matches)
            {
                var subPeriodsInStandardFormula = new HashSet<string>();
                // A .NET named group repeated in a pattern keeps one capture per occurrence, so
                // this collection holds every ISBLANK address in the match.
                var subPeriodLocationsInStdFormula = match.Groups["SubPeriodAddress"].Captures;
                foreach (var subPeriodLocation in subPeriodLocationsInStdFormula)
                {
                    // {self.row|Q-3} => Q-3
                    subPeriodsInStandardFormula.Add(
                        ((Capture)subPeriodLocation).Value.Split(new[] { '|' })[1].TrimEnd('}'));
                }

                // The IF is collapsed only when the ISBLANK tests name exactly the expected
                // sub-period columns, in any order.
                if (subPeriodsInStandardFormula.SetEquals(subPeriodsRelationalSet))
                {
                    replacements.Add((match.ToString(), $@"[ConditionalSumSubPeriodsSameRow]"));
                }
            }

            return new ParsedToStandardFormulaFunctionResult(replacements);
        }

        /// <summary>
        /// Shared by the growth parsers. Their patterns capture RowRef twice, and a match is
        /// collapsed only when both captures are the same row.
        /// </summary>
        private static ParsedToStandardFormulaFunctionResult PeriodOverPeriodGrowth(string stdFormulaName, MatchCollection matches)
        {
            var replacements = new List<(string, string)>();

            foreach (Match match in matches)
            {
                var rowRefs = match.Groups["RowRef"].Captures;
                // Example: "[SameCol(Sales)]/[SamePeriodPrevYear(Sales)]-1" becomes
                // "[YoYGrowth(Sales)]", while "[SameCol(Sales)]/[SamePeriodPrevYear(Cost)]-1" is
                // left as is.
                var rowRefsMatch = rowRefs[0].Value == rowRefs[1].Value;
                if (rowRefsMatch)
                {
                    replacements.Add((match.ToString(), $@"[{stdFormulaName}({rowRefs[0].Value})]"));
                }
            }

            return new ParsedToStandardFormulaFunctionResult(replacements);
        }

        internal ParsedToStandardFormulaFunctionResult ParseToYoYGrowth(IRange cell, Period period, string standardFormula)
        {
            // Needs a parenthesised row in SamePeriodPrevYear, so it matches only the named-row
            // form ParseToSamePeriodPrevYear writes, not the bare self.row form.
            var regex = new Regex($@"\[SameCol\((?<RowRef>{RowNameMatchString}+?)\)\]\/\[SamePeriodPrevYear\((?<RowRef>{RowNameMatchString}+?)\)\]-1");
            var matches = regex.Matches(standardFormula);
            return PeriodOverPeriodGrowth("YoYGrowth", matches);
        }

        internal ParsedToStandardFormulaFunctionResult ParseToQoQGrowth(IRange cell, Period period, string standardFormula)
        {
            // The layout comes from the workbook's model, not from the period passed in.
            var periodLayout = lanvoraWorkbook.Model.ColumnManager.PeriodLayout;
            if (period == null || periodLayout == CC.ColumnManagement.Constants.PeriodLayout.HalfYear)
            {
                return new ParsedToStandardFormulaFunctionResult();
            }

            System.Text.RegularExpressions.Regex regex;
            switch (periodLayout)
            {
                case CC.ColumnManagement.Constants.PeriodLayout.QuarterlyAnnual:
                    // Period 1 in this layout keeps a raw "{row|Q-1}" denominator, because
                    // ParseToPrevCol maps period 1 to "F-1" and never turns Q-1 into PreviousCol
                    // there.
                    regex = period.PeriodNumber == 1 ?
                        new Regex($@"\[SameCol\((?<RowRef>{RowNameMatchString}+?)\)\]\/\{{(?<RowRef>{RowNameMatchString}+?)\|Q-1}}-1") :
                        new Regex($@"\[SameCol\((?<RowRef>{RowNameMatchString}+?)\)\]\/\[PreviousCol\((?<RowRef>{RowNameMatchString}+?)\)\]-1");
                    break;
                case CC.ColumnManagement.Constants.PeriodLayout.QuarterlyHalfYearFY:
                    // Periods 1 and 3 keep a raw Q-1 denominator, because ParseToPrevCol maps them
                    // to "Q0"/"F-1" and "H-1", not "Q-1"; other periods expect a PreviousCol call.
                    regex = period.PeriodNumber == 1 || period.PeriodNumber == 3 ?
                        new Regex($@"\[SameCol\((?<RowRef>{RowNameMatchString}+?)\)\]\/\{{(?<RowRef>{RowNameMatchString}+?)\|Q-1}}-1") :
                        new Regex($@"\[SameCol\((?<RowRef>{RowNameMatchString}+?)\)\]\/\[PreviousCol\((?<RowRef>{RowNameMatchString}+?)\)\]-1");
                    break;
                default:
                    throw new NotImplementedException($"PeriodLayout={periodLayout} is not implemented for ParseToQoQGrowth.");
            }

            var matches = regex.Matches(standardFormula);
            return PeriodOverPeriodGrowth("QoQGrowth", matches);
        }

        internal ParsedToStandardFormulaFunctionResult ParseToHoHGrowth(IRange cell, Period period, string standardFormula)
        {
            var periodLayout = lanvoraWorkbook.Model.ColumnManager.PeriodLayout;
            if (period == null || periodLayout == CC.ColumnManagement.Constants.PeriodLayout.QuarterlyAnnual)
            {
                return new ParsedToStandardFormulaFunctionResult();
            }

            System.Text.RegularExpressions.Regex regex;
            switch (periodLayout)
            {
                case CC.ColumnManagement.Constants.PeriodLayout.HalfYear:
                    // Period 1 keeps a raw "{row|H-1}" denominator, since ParseToPrevCol maps
                    // period 1 to "F-1"; later half-years expect PreviousCol.
                    regex = period.PeriodNumber == 1 ?
                        new Regex($@"\[SameCol\((?<RowRef>{RowNameMatchString}+?)\)\]\/\{{(?<RowRef>{RowNameMatchString}+?)\|H-1}}-1") :
                        new Regex($@"\[SameCol\((?<RowRef>{RowNameMatchString}+?)\)\]\/\[PreviousCol\((?<RowRef>{RowNameMatchString}+?)\)\]-1");
                    break;
                case CC.ColumnManagement.Constants.PeriodLayout.QuarterlyHalfYearFY:
                    // In this layout the denominator is always expected as a raw H-1 precedent.
                    regex = new Regex($@"\[SameCol\((?<RowRef>{RowNameMatchString}+?)\)\]\/\{{(?<RowRef>{RowNameMatchString}+?)\|H-1}}-1");
                    break;
                default:
                    throw new NotImplementedException($"PeriodLayout={periodLayout} is not implemented for ParseToHoHGrowth.");
            }

            var matches = regex.Matches(standardFormula);
            return PeriodOverPeriodGrowth("HoHGrowth", matches);
        }

        internal ParsedToStandardFormulaFunctionResult ParseToNegSafeYoYGrowth(IRange cell, Period period, string standardFormula)
        {
            // Matches IF([SamePeriodPrevYear(x)]>0,[YoYGrowth(x)],-([YoYGrowth(x)])), so it can
            // only succeed after ParseToYoYGrowth has produced the YoYGrowth calls.
            var regex = new Regex(
                @"IF\(\[SamePeriodPrevYear\((?<RowRef>" + RowNameMatchString + @"+?)\)\]>0,\[YoYGrowth\((?<RowRef>" + RowNameMatchString + @"+?)\)\],-\(\[YoYGrowth\((?<RowRef>" + RowNameMatchString + @"+?)\)\]\)\)");

            var matches = regex.Matches(standardFormula);
            var replacements = new List<(string, string)>();

            foreach (Match match in matches)
            {
                var rowRefs = match.Groups["RowRef"].Captures;
                // All three captures must name the same row; a mix of rows is left untouched.
                var rowRefsMatch = rowRefs[0].Value == rowRefs[1].Value && rowRefs[0].Value == rowRefs[2].Value;
                if (rowRefsMatch)
                {
                    replacements.Add((match.ToString(), $@"[NegSafeYoYGrowth({rowRefs[0].Value})]"));
                }
            }
            return new ParsedToStandardFormulaFunctionResult(replacements);
        }

        internal ParsedToStandardFormulaFunctionResult ParseSameColumnContinuousConditionalVerticalSum(IRange cell, Period period, string standardFormula)
        {
            // This regexp matches the AND clause first
            var regex = new Regex(
                $@"IF\(AND\(" +
                $@"(ISNUMBER\(\[SameCol\((?<Address>{RowNameMatchString}+?)\)\]\),?)+\)," +
                $@"\[VerticalSum\((?<FirstRow>{RowNameMatchString}+?),(?<SecondRow>{RowNameMatchString}+?)\)\],""n/a""\)");

            var replacements = new List<(string, string)>();
            var matches = regex.Matches(standardFormula);

            foreach (Match match in matches)
            {
                var firstRow = match.Groups["FirstRow"].Value;
                var secondRow = match.Groups["SecondRow"].Value;

                // The set of same-column cells lying between the two named rows, as computed by
                // the tools, is what the ISNUMBER tests must cover.
                var expectedConditionalSumCells = tools.GetSameColumnCellsBetweenTwoRows(
                    cell.Worksheet, cell.Column, firstRow, secondRow);

                var actualConditionalSumCells = new HashSet<string>();
                // Each captured row name resolves through a workbook range name to a row, then to
                // the cell in the current column, and is stored as a relative address.
                foreach (var addressCaptureAsRow in match.Groups["Address"].Captures)
                {
                    actualConditionalSumCells.Add(
                        cell.Worksheet
                        .GetCell(lanvoraWorkbook.Workbook.GetRangeByName(((Capture)addressCaptureAsRow).Value).Row, cell.Column)
                        .GetAddress(false, false));
                }

                // Only an exact cover, ignoring order, becomes a ConditionalVerticalSum; a missing
                // or extra test leaves the IF unchanged.
                if (actualConditionalSumCells.SetEquals(expectedConditionalSumCells))
                {
                    replacements.Add((
                        match.ToString(),
                        $@"[ConditionalVerticalSum({firstRow},{secondRow})]"));
                }
            }

            return new ParsedToStandardFormulaFunctionResult(replacements);
        }

        internal ParsedToStandardFormulaFunctionResult ParseVerticalBackoutFormula(IRange cell, Period period, string standardFormula)
        {
            // Matches one difference of two SameCol calls, such as "[SameCol(A)]-[SameCol(B)]".
            var regex = new Regex($@"\[SameCol\((?<RowName1>{RowNameMatchString}+?)\)\]-\[SameCol\((?<RowName2>{RowNameMatchString}+?)\)\]");
            var matches = regex.Matches(standardFormula);
            var replacements = new List<(string, string)>();

            if (matches.Count == 0)
            {
                return new ParsedToStandardFormulaFunctionResult(replacements);
            }

            // Rewrites every match on a copy of the whole formula and returns a single pair that
            // replaces the entire old formula with the new one.
            var replacedFormula = new StringBuilder(standardFormula);
            foreach (Match match in matches)
            {
                // The ", " separator is harmless, because Translate removes spaces before it
                // splits arguments.
                replacedFormula.Replace(match.ToString(),
                    $@"[VerticalBackout({match.Groups["RowName1"].Value}, {match.Groups["RowName2"].Value})]");
            }
            replacements.Add((standardFormula, replacedFormula.ToString()));
            return new ParsedToStandardFormulaFunctionResult(replacements);
        }
        #endregion

        #endregion

        #region Helpers

        /// <summary>
        /// Returns the relational column references of the sub-periods of the given period,
        /// or null if its sub-periods are neither quarters nor half-years.
        /// </summary>
        /// <param name="period"></param>
        /// <returns></returns>
        private List<string> GetExpectedSubPeriodRelationalColumns(Period period)
        {
            // Callers check HasSubPeriods first; the kind of the first sub-period decides the
            // token list.
            if (period.SubPeriods.First().IsQuarter)
            {
                if (period.ColumnManager.PeriodLayout == CC.ColumnManagement.Constants.PeriodLayout.QuarterlyAnnual)
                {
                    // Tokens are relative to the period's own column, e.g. "Q-3" is three quarter
                    // columns back and "Q0" is the current one.
                    return new List<string> { "Q-3", "Q-2", "Q-1", "Q0" };
                }
                if (period.ColumnManager.PeriodLayout == CC.ColumnManagement.Constants.PeriodLayout.QuarterlyHalfYearFY)
                {
                    return new List<string> { "Q-1", "Q0" };
                }

                // Quarter sub-periods under any other layout are treated as a column-manager
                // error.
                throw new CC.Exceptions.ColumnManagerException($"Expected to only find Q periods in QHFY or QFY models, but encountered it in {period.ColumnManager.PeriodLayout}.");
            }
            else if (period.SubPeriods.First().IsHalfYear)
            {
                // Half-year sub-periods give the same two tokens regardless of layout.
                return new List<string> { "H-1", "H0" };
            }

            return null;
        }

        /// <summary>
        /// Returns the cached Period if it was found, otherwise, constructs
        /// the period and then sets the cache, then returns.
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        private Period GetPeriodFromCell(IRange cell)
        {
            // Only the column number is looked up, so the first cell seen in a column fixes its
            // period for this instance.
            if (!ColIdxToPeriodMapping.TryGetValue(cell.Column, out var period))
            {
                // A cell outside a standard worksheet yields null, and that null is cached as
                // well.
                period = lanvoraWorkbook.GetStandardWorksheetByRange(cell)?
                    .ColumnManager.GetPeriodByColumnNumber(cell.Column);
                ColIdxToPeriodMapping.Add(cell.Column, period);
            }

            return period;
        }

        private Period GetPreviousPeriodFromCell(IRange cell)
        {
            // Looks one column to the left and resolves it through the same cache, so it returns
            // null where that column has no period.
            var prevPeriodColIdx = cell.Column - 1;
            var newCell = cell.ChangeColumns(prevPeriodColIdx);

            return GetPeriodFromCell(newCell);
        }

        #endregion
    }
}
