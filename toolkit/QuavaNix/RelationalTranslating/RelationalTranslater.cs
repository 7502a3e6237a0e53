/*
 * Rewrites a cell's formula so it works in a target cell while keeping the relational meaning it
 * had in the source cell. The source parser turns the source cell into a RelationalFormula. Each
 * precedent is then resolved against the target parser's workbook: its row is looked up by name,
 * and its column is found either relative to the target cell's period or as a fixed header column.
 * Each precedent yields exactly one TranslatedPrecedent, and failed ones keep their original
 * address plus an error message. FormulaBuilder then reassembles those addresses with the
 * formula's non-address pieces.
 */
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using QuavaNix.MiscUtilities;
using QuavaNix.RelationalTranslating.Constructs;
using System;
using System.Collections.Generic;
using System.Linq;
using XlInterface;

namespace QuavaNix.RelationalTranslating
{
    /// <summary>
    /// A class to translate a relational formula in one Excel location to
    /// another.
    /// </summary>
    internal class RelationalTranslater
    {
        /// <summary>
        /// Gets the source <see cref="RelationalParser"/>.
        /// </summary>
        public RelationalParser SourceParser { get; }

        /// <summary>
        /// Gets the target <see cref="RelationalParser"/>.
        /// </summary>
        public RelationalParser TargetParser { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelationalTranslater"/>
        /// class.
        /// </summary>
        /// <param name="sourceWorksheet">
        /// The <see cref="StandardWorksheet"/> being copied from.
        /// </param>
        /// <param name="targetWorksheet">
        /// The <see cref="StandardWorksheet"/> being copied to.
        /// </param>
        internal RelationalTranslater(
            StandardWorksheet sourceWorksheet, StandardWorksheet targetWorksheet)
        {
            SourceParser = sourceWorksheet.RelationalParser;
            TargetParser = targetWorksheet.RelationalParser;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelationalTranslater"/>
        /// class.
        /// </summary>
        /// <param name="sourceParser">
        /// The source <see cref="RelationalParser"/>.
        /// </param>
        /// <param name="targetParser">
        /// The target <see cref="RelationalParser"/>.
        /// </param>
        internal RelationalTranslater(RelationalParser sourceParser, RelationalParser targetParser)
        {
            SourceParser = sourceParser;
            TargetParser = targetParser;
        }

        /// <summary>
        /// Creates a new formula for <paramref name="targetCell"/> based on
        /// <paramref name="sourceCell"/>'s relational structure.
        /// </summary>
        /// <param name="sourceCell">
        /// The cell being copied from.
        /// </param>
        /// <param name="targetCell">
        /// The cell being copied to.
        /// </param>
        /// <returns>
        /// The <see cref="RelationalTranslateResult"/> of the translation.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="sourceCell"/> or <paramref
        /// name="targetCell"/> is null.
        /// </exception>
        internal RelationalTranslateResult CreateNewFormula(IRange sourceCell, IRange targetCell)
        {
            // Both cells are checked before any parsing, so a null argument fails here with
            // ArgumentNullException rather than somewhere inside the parser or the column lookups.
            if (sourceCell == null)
            {
                throw new ArgumentNullException(nameof(sourceCell));
            }

            if (targetCell == null)
            {
                throw new ArgumentNullException(nameof(targetCell));
            }

            // Parsing is done by the source parser but is handed the target parser's workbook. The
            // resulting RelationalFormula is then translated by the overload below.
            return this.CreateNewFormula(
                targetCell, this.SourceParser.CreateRelationalFormula(sourceCell, this.TargetParser.Workbook));
        }

        /// <summary>
        /// Creates a new formula for <paramref name="targetCell"/> from the
        /// given <paramref name="relationalFormula"/>.
        /// </summary>
        /// <param name="targetCell">
        /// The cell being copied new formula is being generated for.
        /// </param>
        /// <param name="relationalFormula">
        /// The relational formula being translated.
        /// </param>
        /// <returns>
        /// The <see cref="RelationalTranslateResult"/> of the translation.
        /// </returns>
        internal RelationalTranslateResult CreateNewFormula(
            IRange targetCell, RelationalFormula relationalFormula)
        {
            // The target period comes from the target cell's column number and is null when the
            // target parser has no column manager. A null period later makes
            // GetCorrespondingColumn use fixed header lookups instead of relative offsets.
            var translatedPrecedents = this.TranslatePrecedents(
                this.TargetParser.ColumnManager?.GetPeriodByColumnNumber(targetCell.Column),
                targetCell.Worksheet,
                relationalFormula);

            // A formula with no precedents, e.g. =1+2, has nothing to substitute, so its
            // OriginalFormula is returned as the result without calling FormulaBuilder.
            if (translatedPrecedents.Count == 0)
            {
                return new RelationalTranslateResult(
                    relationalFormula.OriginalFormula, relationalFormula, translatedPrecedents);
            }

            // FormulaBuilder receives NonAddresses and, for each translated precedent, its address
            // and range flag in formula order. Failed precedents still supply an address, usually
            // their original one, so the formula can always be built.
            var newFormula = FormulaBuilder
                .BuildFormula(
                    relationalFormula.NonAddresses, translatedPrecedents.Select(p => (p.Address, p.IsRangeAddress)).ToList())
                .ToString();
            return new RelationalTranslateResult(
                newFormula, relationalFormula, translatedPrecedents);
        }

        private List<TranslatedPrecedent> TranslatePrecedents(
            Period targetCellPeriod,
            IWorksheet targetCellWorksheet,
            RelationalFormula relationalFormula)
        {
            var translatedPrecedents = new List<TranslatedPrecedent>();
            // No precedent is skipped, even on failure, so the returned list has the same count
            // and order as relationalFormula.Precedents.
            foreach (var precedent in relationalFormula.Precedents)
            {
                translatedPrecedents.Add(
                    this.TranslatePrecedent(targetCellPeriod, targetCellWorksheet, precedent));
            }

            return translatedPrecedents;
        }

        private TranslatedPrecedent TranslatePrecedent(
            Period targetCellPeriod,
            IWorksheet targetCellWorksheet,
            Precedent precedent)
        {
            // This is checked before IsRelational because precedents built with this error have no
            // RowName and would otherwise take the non-indexable branch. NotOnSheet shares this
            // enum value, so those precedents come here too.
            if (precedent.ParseError == Precedent.ParseErrors.RowNameDeletedError)
            {
                return this.TranslateRowNameDeletedRelationalCell(targetCellWorksheet.Name, precedent);
            }

            // A non-relational precedent keeps its address verbatim and is marked as failed.
            // RelationalTranslateResult.Success ignores it, so it simply reappears unchanged in
            // the new formula.
            if (!precedent.IsRelational)
            {
                return new TranslatedPrecedent(
                    precedent,
                    precedent.Address,
                    "The precedent is non-indexable.");
            }

            // The row is resolved by its name in the target workbook, so a row that sits at a
            // different position in the target is still found. A null result means the name does
            // not resolve there.
            var correspondingRow = this.GetCorrespondingRow(precedent);

            if (correspondingRow != null)
            {
                // The row's worksheet must be a standard worksheet, because its column manager is
                // needed to find the precedent's column.
                var precedentStandardWorksheet = this.TargetParser.Workbook.GetStandardWorksheetByRange(correspondingRow);

                if (precedentStandardWorksheet != null)
                {

                    // A whole-row precedent such as sme!1:1 needs no column, so the named row
                    // range itself is used. The worksheet name is added only when that row is on a
                    // different sheet from the target cell.
                    if (precedent.IsEntireRowRange)
                    {
                        return new TranslatedPrecedent(
                            correspondingRow,
                            precedent,
                            precedentStandardWorksheet.Name != targetCellWorksheet.Name);
                    }

                    // Columns are looked up with the column manager of the precedent's own
                    // worksheet, not the target cell's, since the two sheets can have different
                    // column layouts.
                    var correspondingColumn = this.GetCorrespondingColumn(
                        precedent, targetCellPeriod, precedentStandardWorksheet.ColumnManager);

                    // The pattern rejects a missing header cell and captures its column number in
                    // one step.
                    if (correspondingColumn?.Column is int columnInt)
                    {
                        // A whole-column precedent such as sme!A:A uses the entire column under
                        // the found header.
                        if (precedent.IsEntireColumnRange)
                        {
                            return new TranslatedPrecedent(
                                correspondingColumn.EntireColumn,
                                precedent,
                                (precedentStandardWorksheet.Name != targetCellWorksheet.Name));
                        }

                        // The cell sits where the named row meets the header column. For example,
                        // row 12 with column 7 gives G12 on the precedent's worksheet.
                        var correspondingCell = precedentStandardWorksheet.Worksheet.GetCell(
                            correspondingRow.Row, columnInt);
                        if (correspondingCell != null)
                        {
                            return new TranslatedPrecedent(
                                correspondingCell,
                                precedent,
                                (precedentStandardWorksheet.Name != targetCellWorksheet.Name));
                        }

                        var errorMessage =
                            $"Unable to get the cell at row {correspondingRow.Row} and " +
                            $"column {columnInt} " +
                            $"from worksheet '{this.TargetParser.Worksheet.Name}'.";

                        var address = precedent.Address;
                        return new TranslatedPrecedent(precedent, address, errorMessage);
                    }

                    // No header column was found. A null target period means a fixed-column lookup
                    // was attempted, otherwise a relative period lookup failed, so the messages
                    // differ.
                    if (targetCellPeriod == null)
                    {
                        var errorMessage =
                            $"Unable to get the fixed target column of '{precedent.Column}' " +
                            $"from worksheet '{this.TargetParser.Worksheet.Name}'.";

                        return new TranslatedPrecedent(precedent, precedent.Address, errorMessage);
                    }
                    else
                    {
                        var errorMessage =
                            $"Unable to get the precedent column for '{precedent.Column}'" +
                            $" with offset of '{precedent.NegativeOffset}' and fixed period setting " +
                            $"of '{precedent.ColumnIsAbsolute}' from" +
                            $" worksheet '{this.TargetParser.Worksheet.Name}'.";

                        var address = precedent.Address;
                        return new TranslatedPrecedent(precedent, address, errorMessage);
                    }
                }

                // The name resolved to a range, but its worksheet is not a standard worksheet in
                // the target workbook, so no column manager is available for it.
                var error = "The worksheet " +
                    correspondingRow.Worksheet.Name + " is not a Standard Worksheet in the target workbook.";

                var preAddress = precedent.Address;
                return new TranslatedPrecedent(precedent, preAddress, error);
            }

            // The row name has no range in the target workbook.
            var message = "Unable to get the row object from the rowname " + precedent.RowName;
            var addr = precedent.Address;
            return new TranslatedPrecedent(precedent, addr, message);
        }

        private TranslatedPrecedent TranslateRowNameDeletedRelationalCell(
            string targetWorksheetName,
            Precedent precedent)
        {
            // The worksheet the deleted row pointed into is read from the loaded cell of the
            // precedent's Column.
            var precedentCellWorksheet = precedent.Column.LoadedCell.Worksheet.Name;

            string translatedAddress;
            // On another sheet the sheet prefix is kept, e.g. Model!#REF!, so the reference still
            // shows where it pointed. On the same sheet the result is just #REF!.
            if (targetWorksheetName != precedentCellWorksheet)
            {
                // The address needs to include the worksheet name.
                translatedAddress =
                    precedentCellWorksheet.WrapInSingleQuotesIfNecessary() + "!" + Precedent.RefErrorAddress;
            }
            else
            {
                translatedAddress = Precedent.RefErrorAddress;
            }

            // The parse error message is carried over; when it is non-empty, this precedent
            // reports itself as not successfully translated even though it supplies an address.
            var errorMessage = precedent.ErrorMessage;
            return new TranslatedPrecedent(precedent, translatedAddress, errorMessage);
        }

        /// <summary>
        /// Gets the corresponding row within the <see cref="TargetParser"/>'s
        /// <see cref="IWorkbook"/>.
        /// </summary>
        /// <param name="precedent">The precedent being indexed for.</param>
        private IRange GetCorrespondingRow(Precedent precedent)
        {
            // Only the row name is passed, with no worksheet qualifier.
            return this.TargetParser.Workbook.Workbook.GetRangeByName(precedent.RowName);
        }

        private IRange GetCorrespondingColumn(
            Precedent precedent,
            Period targetCellPeriod,
            ColumnManagement.ColumnManager columnManager)
        {
            // With a target period, the column is found by stepping from that period. Without one,
            // the precedent's own column is looked up as a fixed header.
            if (targetCellPeriod != null)
            {
                return GetPrecedentColumn(precedent, targetCellPeriod, columnManager);
            }
            else if (precedent.Column is AddedColumn added && precedent.Column.Identifier.Contains("Scratchwork"))
            {
                // Using the one-to-one correspondence on scratchwork panels.
                return columnManager.GetHeaderCellByIdentifierString(
                    (precedent.Column as AddedColumn).Identifier);
            }

            // Added columns whose identifier contains Scratchwork are matched by identifier string
            // above; every other column, including a null one, goes through GetHeaderCellByColumn.
            return columnManager.GetHeaderCellByColumn(precedent.Column);
        }

        private IRange GetPrecedentColumn(
            Precedent precedent,
            Period targetFormulaPeriod,
            ColumnManagement.ColumnManager columnManager)
        {
            // Fixed precedents (no period in the source, an absolute column, or a transition
            // column) ignore the target period and look up their own header column.
            if (precedent.ShouldFixPrecedent)
            {
                // Here the address carries a title column instead of a period. For example,
                // {GLOBAL|A-ColumnB} makes TitleColumnRegex match ColumnB, which is then used as
                // the header identifier.
                if (precedent.Column is null && !precedent.SourceHasPeriod)
                {
                    // We are dealing with a non-indexed precedent that 
                    // relies on the GLOBAL-A-QuarterN pattern of referencing
                    // rather than {GLOBAL|Q-2020Q2}.
                    var titleMatch = Precedent.TitleColumnRegex.Match(precedent.RelationalAddress);
                    if (titleMatch.Success)
                    {
                        return columnManager.GetHeaderCellByIdentifierString(titleMatch.Value);
                    }

                    // No title column in the address gives null, which TranslatePrecedent reports
                    // as an unresolved column.
                    return null;
                }
                else
                {
                    return columnManager.GetHeaderCellByColumn(precedent.Column);
                }

            }
            else
            {
                // NegativeOffset holds the negated period offset. For example, {Revenue|Q-1}
                // stores 1, so -1 is passed and the quarter before the target period is returned.
                // If no such period exists, the result is null.
                return columnManager
                    .GetRelativePeriod(
                        targetFormulaPeriod,
                        -precedent.NegativeOffset,
                        precedent.PeriodTypeRelation.PeriodTypeString)
                    ?.LoadedCell;
            }
        }

    }
}
