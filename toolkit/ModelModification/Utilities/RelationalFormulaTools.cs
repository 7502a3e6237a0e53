/*
 * Builds RelationalFormula objects from formula strings whose cell references are wrapped in
 * braces. It also rewrites a cell's relational formula so each referenced row name is replaced by
 * that row's single library-wide name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.RelationalTranslating.Constructs;
using ModelModification.Exceptions;
using XlInterface;

namespace ModelModification.Utilities
{
    public static class RelationalFormulaTools
    {
        public static readonly Regex RelationalFormulaRegex = new Regex(@"{.*?}");

        /// <summary>
        /// Splits the string into literal parts and brace-delimited precedents. A lone ":" between
        /// two precedents is not kept as a part; instead both neighbouring precedents are flagged
        /// as range endpoints.
        /// </summary>
        public static RelationalFormula CreateRelationalFormulaObj(string relationalFormulaString)
        {
            var relationalPrecedents = new List<Precedent>();

            // Each brace is paired with its index among braces only. Requiring '{' at even and '}'
            // at odd positions forces strict alternation starting with '{'. "{a}+{b}" passes
            // (0,1,2,3), while "{{a}}" fails because the second '{' sits at 1.
            var brackets = relationalFormulaString.Where(c => c == '{' || c == '}').Select((c, i) => (c, i)).ToList();
            var leftBracketsI = brackets.Where(c => c.c == '{').ToList();
            var rightBracketsI = brackets.Where(c => c.c == '}').ToList();
            if (leftBracketsI.Count != rightBracketsI.Count ||
                leftBracketsI.Any(c => c.i % 2 != 0) || rightBracketsI.Any(c => c.i % 2 == 0))
                throw new ArgumentException(
                    $"{nameof(relationalFormulaString)}'s formula is invalid. It should have an equal amount of '{{' and '}}' characters where each pair of '{{' and '}}' encompass a Precedent",
                    nameof(relationalFormulaString));

            var m = RelationalFormulaRegex.Matches(relationalFormulaString);
            List<string> formulaParts = new List<string>();
            int idx = 0;
            foreach (Match match in m)
            {
                // Text before the first match is added even when empty, so a formula starting with
                // '{' gets an empty first part.
                var r = relationalFormulaString.Substring(idx, match.Index - idx);
                if (r != ":") formulaParts.Add(r);
                idx = match.Index + match.Length;
                // A precedent counts as part of a range when a colon directly precedes or follows
                // it, as in "{a}:{b}".
                var isRangeAddress = match.Index > 0 && relationalFormulaString[match.Index - 1] == ':' ||
                                     idx < relationalFormulaString.Length && relationalFormulaString[idx] == ':';
                relationalPrecedents.Add(GetPrecedent(match.ToString(), isRangeAddress));
            }

            // Trailing text is added only when non-empty, unlike the leading part.
            if (idx < relationalFormulaString.Length) formulaParts.Add(relationalFormulaString.Substring(idx));
            
            return new RelationalFormula(relationalFormulaString, relationalFormulaString, formulaParts, relationalPrecedents);
        }

        /// <summary>
        /// Returns an empty string when the cell has no formula, or when any precedent's row lacks
        /// a name starting with RowNameStartConvention. It throws when a row has more than one such
        /// name, because the replacement would be ambiguous.
        /// </summary>
        public static string GetLibraryWideRelationalFormula(StandardWorksheet standardWorksheet, XlInterface.IRange cell)
        {
            if (!cell.HasFormula) return string.Empty;
            var relationalFormula = standardWorksheet.LanvoraWorkbook.ParseFormula(cell);
            var formula = relationalFormula.RelationalFormulaString;
            foreach (var precedent in relationalFormula.RelationalPrecedents)
            {
                var libraryWideNames = standardWorksheet.WorksheetNamesManager.GetRowNamesByRowName(precedent.RowName)
                    .OtherNames.Where(n => n.Identifier.StartsWith(standardWorksheet.RowNameStartConvention)).ToList();
                if (!libraryWideNames.Any()) return string.Empty;
                if (libraryWideNames.Count > 1)
                {
                    throw new StandardRowDefinitionException($"The relational formula in cell {cell.GetAddress(true,true,false,true)} is referencing a row ({libraryWideNames.First().RefersToRange.GetAddress(true,true,false,true)}) which has multiple library-wide row names. This makes it not possible to generate a library-wide relational formula.");
                }
                // The lookahead requires '|' or '}' after the name, so replacing "Rev" rewrites
                // "{Rev}" and "{Rev|…" but leaves "{Revenue}" untouched.
                formula = Regex.Replace(formula, @"\{" + Regex.Escape(precedent.RowName) + @"(?=[|}])", m => "{" + libraryWideNames.Single().Identifier);
            }

            return formula;
        }

        private static Precedent GetPrecedent(string relationalCellString, bool isRangeAddress) =>
            new Precedent(relationalCellString, isRangeAddress);
    }
}
