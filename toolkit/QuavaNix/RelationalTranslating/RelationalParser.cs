using XlInterface;
using QuavaNix.Construct;
using QuavaNix.MiscUtilities;
using QuavaNix.NamesManagement;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.RelationalTranslating.Constructs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Canal = XlInterface;

namespace QuavaNix.RelationalTranslating
{
    /// <summary>
    /// This class is responsible for converting a formula to a relational formula.
    /// 
    /// A relational formula is a formula taken from excel that represents the dependencies as items in a relational database.
    /// This allows a formula to be versioned differently if its dependencies are changed over time.
    /// 
    /// That means the arguments for a formula are as follows:
    /// <formulaCell>: The excel ICell that contains the formula (can't be null)
    /// </summary>
    internal class RelationalParser
    {
        public Canal.IWorksheet Worksheet { get; }
        public StandardWorksheet StandardWorksheet { get; }
        public LanvoraWorkbook Workbook { get; }
        internal WorksheetNamesManager NamesManager { get { return StandardWorksheet?.WorksheetNamesManager; } }
        internal ColumnManager ColumnManager { get { return StandardWorksheet?.ColumnManager; } }

        internal int? NumberOfSubYearPerYear { get { return ColumnManager?.SubYearsToYear; } }

        /// <summary>
        /// Taking the sheet and workbook from the StandardWorksheet means NamesManager,
        /// ColumnManager and NumberOfSubYearPerYear are all available, so period offsets can be
        /// calculated.
        /// </summary>
        internal RelationalParser(StandardWorksheet sourceWorksheet)
        {
            StandardWorksheet = sourceWorksheet;
            Worksheet = sourceWorksheet.Worksheet;
            Workbook = sourceWorksheet.LanvoraWorkbook;
        }

        /// <summary>
        /// StandardWorksheet stays null with this constructor. NamesManager, ColumnManager and
        /// NumberOfSubYearPerYear are then null, every column offset is 0, and precedents on this
        /// parser's own sheet resolve to no StandardWorksheet.
        /// </summary>
        internal RelationalParser(Canal.IWorksheet sourceWorksheet, LanvoraWorkbook sourceWorkbook)
        {
            Worksheet = sourceWorksheet;
            Workbook = sourceWorkbook;

            // The worksheet must belong to the wrapped workbook. The fields are already assigned,
            // but the exception means no instance is returned.
            if (!sourceWorksheet.Workbook.Equals(sourceWorkbook.Workbook))
            {
                throw new ArgumentException("The provided worksheet's workbook (" + sourceWorksheet.Workbook.FullName + ") does not match the provided workbook (" + sourceWorkbook.Workbook.FullName + ")");
            }
        }

        /// <summary>
        /// Take a formula exported from excel and export it to its relational format
        /// </summary>
        /// <param name="sourceCell">The cell that contains the formula to translate</param>
        /// <param name="otherWorkbook">The other workbook where the cell dependencies come from</param>
        internal virtual RelationalFormula CreateRelationalFormula(Canal.IRange sourceCell, LanvoraWorkbook otherWorkbook = null)
        {
            if (sourceCell == null)
            {
                throw new ArgumentNullException("formulaCell");
            }
            // Only the sheet names are compared, not the workbooks the sheets belong to.
            if (sourceCell.Worksheet.Name != Worksheet.Name)
            {
                throw new ArgumentException("The provided cell's worksheet (" + sourceCell.Worksheet.Name + ") does not match the worksheet of this parser instance (" + Worksheet.Name + "). The cell must come from the same worksheet.");
            }
            // A null formula and an empty formula are both rejected, so Parse always gets a
            // formula text.
            if (string.IsNullOrEmpty(sourceCell.Formula?.ToString()))
            {
                throw new ArgumentException("The provided cell must have a formula");
            }

            return Parse(sourceCell, otherWorkbook);
        }

        /// <summary>
        /// Main driver of translating the provided formula cell (could be extended to go beyond single cell to range).
        /// </summary>
        /// <param name="sourceCell">The cell that contains the formula to translate</param>
        /// <param name="otherWorkbook">Other workbook that original formula cell rows look in for matching RowNames</param>
        private RelationalFormula Parse(Canal.IRange sourceCell, LanvoraWorkbook otherWorkbook)
        {
            var formula = sourceCell.Formula?.ToString();
            var precedents = new List<Precedent>();
            var nonAddresses = new List<string>();
            if (formula != null)
            {
                // Null when there is no ColumnManager or the cell's column is not a period.
                // BuildPrecedent then uses an offset of 0.
                Period originalPeriod = ColumnManager?.GetPeriodByColumnNumber(sourceCell.Column);
                int lastAddresssEnd = 0; // need to capture the pieces of the formula that are not addresses so we can forumlate the relational formula

                // Matches must be in ascending Index order and must not overlap. Otherwise the
                // Substring length at the nonAddresses step goes negative and throws.
                var matches = AddressParser.GetFullCellRangeReferences(formula).ToList();
                // Any match repeated with the same value, index and length is taken as double
                // counting, and the formula is re-matched in the mode that drops it.
                if (matches.GroupBy(x => (x.Value, x.Index, x.Length)).Select(y => y.Count()).Any(z => z > 1))
                {
                    // In this case matches found are being doubly counted, the regex 
                    // is picking up both "sheet!address" and "address" as matches
                    // So we need to remove the version without the worksheet reference
                    matches = AddressParser.GetFullCellRangeReferences(formula, true).ToList();
                }

                // Each match adds the text before it to nonAddresses and adds at least one
                // precedent. A range can add two precedents, so precedents and nonAddresses are
                // not paired one to one.
                for (int i = 0; i < matches.Count; i++)
                {
                    // For "=A1+B2*2" the pieces are "=", "+" and, after the loop, "*2". For
                    // "=A1+B2" there is no trailing piece.
                    nonAddresses.Add(formula.Substring(lastAddresssEnd, matches[i].Index - lastAddresssEnd));
                    lastAddresssEnd = matches[i].Index + matches[i].Length;

                    var singleCellAddresses = AddressParser.GetCellAddresses(matches[i].Value);
                    // A range is either two corner addresses joined by ':' in the full match, or a
                    // single match that itself contains ':'.
                    bool isRangeAddress = singleCellAddresses.Count() == 2 && matches[i].Value.Contains(":")
                        || singleCellAddresses.Count() == 1 && singleCellAddresses.First().Value.Contains(":"); // Sometimes a match only is the 'top left corner' of an address

                    // Add external workbook error precedents which cannot be translated
                    if (AddressParser.HasExternalPath(matches[i].Value))
                    {
                        precedents.Add(new Precedent(matches[i].Value,
                            false,
                            "External workbook precedents cannot be translated.",
                            Precedent.ParseErrors.ExternalWorkbookPrecedentsError));
                        // lastAddresssEnd has already moved past this match, so its text never
                        // reaches nonAddresses even though it is not translated.
                        continue;
                    }

                    var parsedAddresses = HandleAddressMatches(originalPeriod, matches[i], singleCellAddresses, isRangeAddress, otherWorkbook);
                    precedents.AddRange(parsedAddresses);
                }

                // Text after the last address, or the whole formula when there are no addresses,
                // becomes the final piece.
                if (lastAddresssEnd < formula.Length)
                {
                    nonAddresses.Add(formula.Substring(lastAddresssEnd));
                }
            }
            // The formula's text, its non-address pieces and its precedents are kept side by side
            // with the rebuilt relational text.
            return new RelationalFormula(WriteRelationalFormula(formula, nonAddresses, precedents), formula, nonAddresses, precedents);
        }

        /// <summary>
        /// For each dependency of a formula we need to get the matching RowName
        /// We need to do this for each dependency in case the dependency references a different worksheet
        /// </summary>
        /// <param name="originalPeriod">The period that the original formula cell came from</param>
        /// <param name="fullAddressMatch">Could be just one cell or could be a range</param>
        /// <param name="singleAddressMatches">Each single cell address matched within full match</param>
        /// <param name="isRangeAddress">Whether the full match is for a whole range</param>
        /// <param name="otherWorkbook">Other workbook that original formula cell rows look in for matching RowNames</param>
        private List<Precedent> HandleAddressMatches(Period originalPeriod,
            Match fullAddressMatch,
            IEnumerable<Match> singleAddressMatches,
            bool isRangeAddress,
            LanvoraWorkbook otherWorkbook = null)
        {
            // Only the first worksheet name found in the match is used to resolve the sheet.
            var worksheetNameMatches = AddressParser.GetWorksheetNameMatches(fullAddressMatch.Value).ToList();
            var filenameMatches = AddressParser.GetFilenameMatches(fullAddressMatch.Value).ToList();
            var cellMatchWorksheet = GetStandardWorksheet(worksheetNameMatches.FirstOrDefault()); // Can be null in the case where we are only exporting a single worksheet
            var precedents = new List<Precedent>();

            // A filename gives one error precedent for the whole match, whatever the number of
            // cell addresses in it.
            if (filenameMatches.Count > 0)
            {
                // Precedent is from another file, can't find it so create error precedent
                precedents.Add(new Precedent(fullAddressMatch.Value,
                    isRangeAddress,
                    "External workbook precedents cannot be translated.",
                    Precedent.ParseErrors.ExternalWorkbookPrecedentsError));
                return precedents;
            }

            foreach (var cellMatch in singleAddressMatches)
            {
                // Null when the named sheet is not a StandardWorksheet of the workbook, or when
                // this parser has no StandardWorksheet of its own.
                if (cellMatchWorksheet != null)
                {
                    var singleCellAddress = cellMatch.Value;

                    // If just the top left cell, need to calculate ending address as well
                    bool isEntireRowRange = false;
                    bool isEntireColumnRange = false;
                    // An address containing ':' is an entire row or column reference. It is
                    // expanded to its first and last row or column instead of being parsed as one
                    // cell.
                    if (singleCellAddress.Contains(":"))
                    {
                        precedents.AddRange(GetEntireRangePrecedents(originalPeriod, fullAddressMatch, otherWorkbook, cellMatchWorksheet, singleCellAddress));
                    }
                    else
                    {
                        precedents.Add(ParseIndividualAddress(cellMatchWorksheet, cellMatch.Value, fullAddressMatch.Value, originalPeriod, isRangeAddress, otherWorkbook, isEntireRowRange, isEntireColumnRange));
                    }
                }
                else
                {
                    // Could not get precedent worksheet so return error precedent
                    string worksheetPrefix = string.Empty;
                    var worksheetNameMatch = worksheetNameMatches.FirstOrDefault();
                    if (worksheetNameMatch != null)
                    {
                        var worksheetName = WorksheetNameUtilities.WrapInSingleQuotesIfNecessary(worksheetNameMatch.Value);
                        worksheetPrefix = worksheetPrefix + worksheetName + "!";
                    }

                    // A ':' address gives two error precedents, one per end, so the same number of
                    // entries appears as on success. For "'My Sheet'!A1:B2" they are "'My
                    // Sheet'!A1" and "'My Sheet'!B2".
                    if (cellMatch.Value.Contains(":"))
                    {
                        string valueWithoutWorksheet;
                        // The prefix is stripped before splitting, so that the name is not left on
                        // the first half and then added again.
                        if (!string.IsNullOrEmpty(worksheetPrefix))
                        {
                            valueWithoutWorksheet = cellMatch.Value.Replace(worksheetPrefix, "");
                        }
                        else
                        {
                            valueWithoutWorksheet = cellMatch.Value;
                        }
                        var splitAddress = valueWithoutWorksheet.Split(':');

                        precedents.Add(new Precedent(worksheetPrefix + splitAddress[0],
                            isRangeAddress,
                            "Could not get a standard worksheet for the dependency.",
                            Precedent.ParseErrors.CouldNotGetStandardWorksheetError));

                        precedents.Add(new Precedent(worksheetPrefix + splitAddress[1],
                        isRangeAddress,
                            "Could not get a standard worksheet for the dependency.",
                            Precedent.ParseErrors.CouldNotGetStandardWorksheetError));
                    }
                    else
                    {
                        worksheetPrefix += cellMatch.Value;

                        precedents.Add(new Precedent(worksheetPrefix,
                            isRangeAddress,
                            "Could not get a standard worksheet for the dependency.",
                            Precedent.ParseErrors.CouldNotGetStandardWorksheetError));
                    }
                }
            }

            return precedents;
        }

        /// <summary>
        /// Handles cases where whole rows or whole columns are the range reference. Need to calculate entire range for a valid reference so that these references
        /// can be updated if the range changes later.
        /// </summary>
        /// <param name="originalPeriod">Original formula period</param>
        /// <param name="fullAddressMatch">Full reference address match</param>
        /// <param name="otherWorkbook">Other workbook, if the precedent is from a different workbook</param>
        /// <param name="cellMatchWorksheet">Worksheet that the range is on</param>
        /// <param name="singleAddress">Single address of the reference</param>
        /// <returns></returns>
        private List<Precedent> GetEntireRangePrecedents(Period originalPeriod, Match fullAddressMatch, LanvoraWorkbook otherWorkbook, StandardWorksheet cellMatchWorksheet, string singleAddress)
        {
            var precedents = new List<Precedent>();

            // Get the row or column start address
            var wholeRange = GetRangeFromWorksheet(singleAddress, cellMatchWorksheet);
            var rows = wholeRange.EnumerableRows;
            var cols = wholeRange.EnumerableColumns;
            // The address is expected to hold exactly one ':', because both addressParts[0] and
            // addressParts[1] are read.
            var addressParts = singleAddress.Split(':');

            // A numeric first part such as "$3" in "$3:$5" means whole rows. A letter part such as
            // "A" in "A:C" means whole columns.
            var isEntireRowRange = int.TryParse(addressParts[0]?.Replace("$", string.Empty), out int x);
            // This is worked out here from the parts, not taken from the caller. "3:3" gives a
            // single precedent, while "3:5" gives one for row 3 and one for row 5.
            bool isRangeAddress = addressParts[0] != addressParts[1];

            var firstRangeAddress = AdjustAddressForRange(singleAddress, rows, cols, isEntireRowRange, isFirstPart: true);
            // Exactly one of the row and column flags is set, because the reference is either
            // whole rows or whole columns.
            precedents.Add(ParseIndividualAddress(cellMatchWorksheet, firstRangeAddress, fullAddressMatch.Value, originalPeriod, isRangeAddress, otherWorkbook, isEntireRowRange, !isEntireRowRange));

            if (isRangeAddress)
            {
                var secondRangeAddress = AdjustAddressForRange(singleAddress, rows, cols, isEntireRowRange, isFirstPart: false);
                precedents.Add(ParseIndividualAddress(cellMatchWorksheet, secondRangeAddress, fullAddressMatch.Value, originalPeriod, isRangeAddress, otherWorkbook, isEntireRowRange, !isEntireRowRange));
            }

            return precedents;
        }

        /// <summary>
        /// Adjusts the address within an entire column or row range. The address will either be adjusted to rows '1:1' or columns 'A1:A1'. This will both strip off any column or row absolute indicators
        /// and adjust the numbering of the row or column so that a reference can be made to entire columns or rows.
        /// </summary>
        /// <param name="singleAddress">Original address of the range</param>
        /// <param name="rows">Enumerable of rows contained in the range</param>
        /// <param name="columns">Enumerable of columns contained in the range</param>
        /// <param name="isEntireRowRange">True if the range refers to entire rows, false if the range refers to entire columns</param>
        /// <param name="isFirstPart">True it the reference to modify is the first part of the range, false if its the second part</param>
        /// <returns></returns>
        private string AdjustAddressForRange(string singleAddress, IEnumerable<Canal.IRange> rows, IEnumerable<Canal.IRange> columns, bool isEntireRowRange, bool isFirstPart)
        {
            // First takes the top row or left column, and Last takes the bottom row or right
            // column. An empty sequence would make First or Last throw.
            IEnumerable<Canal.IRange> rangeSource = isEntireRowRange ? rows : columns;
            var partToUse = isFirstPart ? rangeSource.First() : rangeSource.Last();
            // The $ markers of the original text are carried over, so absolute references stay
            // absolute in the adjusted address.
            return partToUse.GetAddress(rowAbsolute: AddressParser.IsRowAbsolute(singleAddress), columnAbsolute: AddressParser.IsColumnAbsolute(singleAddress), external: false, includeWorksheetName: false);
        }

        /// <summary>
        /// Gets the standard worksheet to resolve the address to
        /// </summary>
        /// <param name="worksheetNameMatch">If provided, will use this worksheet name to resolve. Useful for when the arguments belong to different worksheets.</param>
        private StandardWorksheet GetStandardWorksheet(Match worksheetNameMatch = null)
        {
            // Use the provided worksheet name match to get the worksheet
            if (worksheetNameMatch == null || worksheetNameMatch.Value == Worksheet.Name)
            {
                // Also used when the reference names this parser's own sheet. With the
                // bare-worksheet constructor this returns null.
                return StandardWorksheet;
            }
            // Null if there is no workbook, the name is not found, or the sheet is not a
            // StandardWorksheet.
            return Workbook?.GetLanvoraWorksheetByWorksheetName(worksheetNameMatch.Value) as StandardWorksheet;
        }

        /// <summary>
        /// Parses an individual single-cell address
        /// </summary>
        /// <param name="precedentWorksheet">The standard worksheet the precedent is from</param>
        /// <param name="singleCellAddress">The address of the dependent (precedent)</param>
        /// <param name="originalFullAddress">The original full address with the single cell address as part of it</param>
        /// <param name="originalFormulaPeriod">The original period of the formula</param>
        /// <param name="fullAddressMatchIsRange">Whether the original address is a range (vs a single cell reference)</param>
        /// <param name="otherWorkbook">Other workbook, if the precedent is from a different workbook</param>
        private Precedent ParseIndividualAddress(StandardWorksheet precedentWorksheet, string singleCellAddress,
            string originalFullAddress,
            Period originalFormulaPeriod,
            bool fullAddressMatchIsRange,
            LanvoraWorkbook otherWorkbook = null,
            bool isEntireRowRange = false,
            bool isEntireColumnRange = false)
        {
            // Null when the address cannot be resolved, because any exception is swallowed in
            // GetRangeFromWorksheet.
            var directPrecedent = GetRangeFromWorksheet(singleCellAddress, precedentWorksheet);
            var columnIsAbsolute = AddressParser.IsColumnAbsolute(singleCellAddress); // whether column has '$A1' absolute column reference; independent of row reference ('$A$1')
            var rowIsAbsolute = AddressParser.IsRowAbsolute(singleCellAddress); // whether column has 'A$1' absolute row reference; independent of column reference ('$A$1')
            if (directPrecedent != null)
            {
                // Null when the column is not managed by the ColumnManager. The result is then
                // reported as a period error.
                var precedentColumn = precedentWorksheet.ColumnManager.GetColumnByColumnNumber(directPrecedent.Column);
                if (precedentColumn != null)
                {
                    var precedentRowName = GetRowNameForPrecedent(directPrecedent, precedentWorksheet.WorksheetNamesManager, otherWorkbook);

                    // The checks run in order: a found row name gives success, a deleted name
                    // gives RowNameDeletedError, and anything else gives UnableToGetRowNameError.
                    if (precedentRowName.RowName != null)
                    {
                        return BuildPrecedent(directPrecedent,
                            precedentWorksheet,
                            singleCellAddress,
                            originalFullAddress,
                            originalFormulaPeriod,
                            column: precedentColumn,
                            rowName: precedentRowName.RowName,
                            columnIsAbsolute,
                            rowIsAbsolute,
                            rowNameWasDeleted: false,
                            fullAddressMatchIsRange,
                            isEntireRowRange,
                            isEntireColumnRange);
                    }
                    else if (precedentRowName.WasDeleted)
                    {
                        return BuildPrecedent(directPrecedent,
                            precedentWorksheet,
                            singleCellAddress,
                            originalFullAddress,
                            originalFormulaPeriod,
                            column: precedentColumn,
                            rowName: precedentRowName.RowName,
                            columnIsAbsolute,
                            rowIsAbsolute,
                            rowNameWasDeleted: true,
                            fullAddressMatchIsRange);
                    }
                    else
                    {
                        // The sheet name is only written into the address when the precedent is on
                        // a different sheet from this parser's.
                        var address = directPrecedent.GetAddress(rowAbsolute: rowIsAbsolute,
                            columnAbsolute: columnIsAbsolute,
                            includeWorksheetName: precedentWorksheet.Name != Worksheet.Name,
                            external: false);
                        var error = string.Format("Unable to get the rowname for row '{0}'", directPrecedent.Row) + " in worksheet '" + precedentWorksheet.Name + "'";
                        return new Precedent(address, fullAddressMatchIsRange, error, Precedent.ParseErrors.UnableToGetRowNameError);
                    }
                }
                else
                {
                    var address = directPrecedent.GetAddress(rowAbsolute: rowIsAbsolute,
                        columnAbsolute: columnIsAbsolute,
                        includeWorksheetName: precedentWorksheet.Name != Worksheet.Name,
                        external: false);
                    var error = "Unable to get the Period from '" + precedentWorksheet.Name + "' at '" + singleCellAddress + "'";
                    return new Precedent(address, fullAddressMatchIsRange, error, Precedent.ParseErrors.UnableToGetPeriodError);
                }
            }
            else
            {
                // The address cannot be rebuilt from a range here, so the raw address text is used
                // instead.
                var error = "Unable to get the IRange from '" + precedentWorksheet.Name + "' at '" + singleCellAddress + "'";
                return new Precedent(singleCellAddress, fullAddressMatchIsRange, error, Precedent.ParseErrors.UnableToGetIRangeError);
            }
        }

        /// <summary>
        /// Builds a successful precedent.
        /// </summary>
        private Precedent BuildPrecedent(Canal.IRange directPrecedent,
            StandardWorksheet precedentWorksheet,
            string singleCellAddress,
            string originalFullAddress,
            Period originalFormulaPeriod,
            Column column,
            string rowName,
            bool columnIsAbsolute,
            bool rowIsAbsolute,
            bool rowNameWasDeleted,
            bool fullAddressMatchIsRange,
            bool isEntireRowRange = false,
            bool isEntireColumnRange = false)
        {
            // Get the column offset of the precedent
            bool numOfSubYearsAvailable = originalFormulaPeriod != null && NumberOfSubYearPerYear != null;
            // An offset needs the formula's own period, the sub-year count and a period column. In
            // every other case the offset is 0.
            bool itemIsPeriod = numOfSubYearsAvailable && column is Period;
            // An absolute column keeps a fixed target, so only relative columns get an offset from
            // the formula's period.
            var columnOffset = itemIsPeriod && !columnIsAbsolute
                ? FindNegativeOffsetColumn((Period)column, originalFormulaPeriod)
                : 0;

            // rowName is null in this branch. The precedent still carries the column and offset
            // but is flagged with RowNameDeletedError.
            if (rowNameWasDeleted)
            {
                // If there were other pieces, then we want to make sure we work around those other pieces
                // This can happen if a formula references something like "Sheet2!$A$5+$B$3"
                string address;
                // When the reference named a sheet, the address becomes that sheet's #REF-style
                // address. This leaves the other parts of a mixed formula such as
                // "Sheet2!$A$5+$B$3" intact.
                if (originalFullAddress.Contains('!'))
                {
                    address = WorksheetNameUtilities.WrapInSingleQuotesIfNecessary(precedentWorksheet.Name) + "!" + Precedent.RefErrorAddress;
                    return new Precedent(address,
                        rowName,
                        columnOffset,
                        columnIsAbsolute,
                        rowIsAbsolute,
                        column,
                        itemIsPeriod,
                        fullAddressMatchIsRange,
                        originalTextSnippet: string.Format("The RowName for row '{0}'", directPrecedent.Row)
                            + " in worksheet '" + precedentWorksheet.Name + "' was deleted.",
                        parseError: Precedent.ParseErrors.RowNameDeletedError);
                }
                else
                {
                    return new Precedent(singleCellAddress,
                        rowName,
                        columnOffset,
                        columnIsAbsolute,
                        rowIsAbsolute,
                        column,
                        itemIsPeriod,
                        fullAddressMatchIsRange,
                        originalTextSnippet: string.Format("The RowName for row '{0}'", directPrecedent.Row)
                            + " in worksheet '" + precedentWorksheet.Name + "' was deleted.",
                        parseError: Precedent.ParseErrors.RowNameDeletedError);
                }
            }
            else
            {
                return new Precedent(singleCellAddress,
                    rowName,
                    columnOffset,
                    columnIsAbsolute,
                    rowIsAbsolute,
                    column,
                    itemIsPeriod,
                    fullAddressMatchIsRange,
                    isEntireRowRange,
                    isEntireColumnRange);
            }
        }

        private Canal.IRange GetRangeFromWorksheet(string address, StandardWorksheet worksheet)
        {
            // Any failure to resolve the address turns into null, and callers report that as an
            // error precedent instead of throwing.
            try
            {
                return worksheet.Worksheet.GetRange(address);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the correct RowName of for the precedent given the RowNames used in the current Worksheet
        /// </summary>
        /// <returns>Pair of the RowName for the precedent and whether or not it was deleted</returns>
        private PrecedentRowName GetRowNameForPrecedent(Canal.IRange precedent, WorksheetNamesManager namesManager, LanvoraWorkbook otherWorkbook = null)
        {
            // These names come from the precedent sheet's names manager, which is not necessarily
            // the manager of the formula's sheet.
            var rowNames = namesManager.GetRowNamesByRow(precedent.Row);

            // Only one workbook, just determine if the precedent's row has a rowname already
            if (otherWorkbook == null)
            {
                if (rowNames != null)
                {
                    // A company-specific name takes priority over other names. After that, the
                    // first of the other names is used.
                    if (rowNames.CompanySpecific != null)
                    {
                        return new PrecedentRowName(rowName: rowNames.CompanySpecific.Identifier, wasDeleted: false);
                    }
                    else if (rowNames.OtherNames.Any())
                    {
                        return new PrecedentRowName(rowName: rowNames.OtherNames.First().Identifier, wasDeleted: false);
                    }
                }

                return new PrecedentRowName(rowName: null, wasDeleted: false);
            }

            // When comparing against another workbook, only a company-specific name shared with
            // that workbook's Csin counts as a match.
            var sameRowName = otherWorkbook.NamesManager.GetSharedCompanySpecificName(rowNames, otherWorkbook.Meta.Csin);
            if (sameRowName != null)
            {
                return new PrecedentRowName(rowName: sameRowName, wasDeleted: false);
            }

            // The row has names but none of them is shared with the other workbook, so the row is
            // reported as deleted.
            if (rowNames != null)
            {
                return new PrecedentRowName(rowName: null, wasDeleted: true);
            }

            // The row has no names at all, which leads to UnableToGetRowNameError and not to a
            // deletion.
            return new PrecedentRowName(rowName: null, wasDeleted: false);
        }

        /// <summary>
        /// Constructs the relational formula used to set the value.
        /// </summary>
        /// <param name="originalFormula">The original formula with Excel formatting</param>
        /// <param name="nonAddresses">Address-excluded strings of formula</param>
        /// <param name="precedents">List of Precedent to associate with the non-addressed strings</param>
        private string WriteRelationalFormula(string originalFormula, List<string> nonAddresses, List<Precedent> precedents)
        {
            if (originalFormula == null)
            {
                return null;
            }

            // Each precedent supplies its relational address and its range flag. FormulaBuilder
            // places these between the non-address pieces.
            return FormulaBuilder
                .BuildFormula(
                    nonAddresses,
                    precedents.Select(p => (p.RelationalAddress, p.IsRangeAddress)).ToList())
                .ToString();
        }

        /// <summary>
        /// Calculates and returns the column offset between the original formula period and the precedent's period
        /// </summary>
        private int FindNegativeOffsetColumn(Period precedentPeriod, Period originalFormulaPeriod)
        {
            // The result is the number of columns the precedent lies back from the formula. For
            // example, an annual formula in 2022 and an annual precedent in 2020 give 2. Mixed
            // period types are compared through parent or sub-periods.
            int precedentYear = precedentPeriod.Year;
            int precedentPeriodNumber = precedentPeriod.PeriodNumber;
            int precedentPeriodsInYear = precedentPeriod.PeriodsInYear;

            // Handle easy cases where one of these is annual
            if (precedentPeriod.IsAnnual)
            {
                return originalFormulaPeriod.Year - precedentYear;
            }
            else if (originalFormulaPeriod.IsAnnual)
            {
                // The annual formula is measured from the precedent's last sub-period of the
                // formula's year. For an annual 2022 formula and a precedent in period 3 of a
                // 4-period 2021, the result is (2022-2021+1)*4-3 = 5.
                return ((originalFormulaPeriod.Year - precedentYear + 1) * precedentPeriodsInYear) - precedentPeriodNumber;
            }

            // Handle cases where we can find the difference based on the column index since neither is an annual
            if (precedentPeriod.PeriodType == originalFormulaPeriod.PeriodType)
            {
                // For a formula in period 1 of 2022 and a precedent in period 3 of 2021, with 4
                // periods a year, the result is (1*4)+(1-3) = 2.
                return CalculateSubPeriodOffset(originalFormulaPeriod, precedentPeriodsInYear, precedentYear, precedentPeriodNumber);
            }
            else if (precedentPeriod.ParentPeriod.PeriodType == originalFormulaPeriod.PeriodType)
            {
                // Handle case where precedent period is different between annual and subperiods
                return CalculateSubPeriodOffset(originalFormulaPeriod.SubPeriods.Max(), precedentPeriodsInYear, precedentYear, precedentPeriodNumber);
            }
            else if (originalFormulaPeriod.ParentPeriod.PeriodType == precedentPeriod.PeriodType)
            {
                // Handle case where original formula period is different between annual and subperiods
                return CalculateSubPeriodOffset(originalFormulaPeriod.ParentPeriod, precedentPeriodsInYear, precedentYear, precedentPeriodNumber);
            }
            else
            {
                // Nothing in this class catches this exception, so it escapes
                // CreateRelationalFormula.
                throw new ArgumentException("Can't compare offsets of " + precedentPeriod + " and " + originalFormulaPeriod);
            }
        }

        /// <summary>
        /// The precedent's periods-per-year count is used for both years, so
        /// originalComparisonPeriod must have the same period type as the precedent.
        /// </summary>
        private static int CalculateSubPeriodOffset(Period originalComparisonPeriod, int precedentPeriodsInYear, int precedentYear, int precedentPeriodNumber)
        {
            return ((originalComparisonPeriod.Year - precedentYear) * precedentPeriodsInYear) + (originalComparisonPeriod.PeriodNumber - precedentPeriodNumber);
        }

        /// <summary>
        /// Simple structure to hold precendents for easier clarity and management
        /// </summary>
        internal struct PrecedentRowName
        {
            /// <summary>
            /// A null RowName with WasDeleted false means the row simply has no usable name.
            /// </summary>
            internal string RowName { get; }
            internal bool WasDeleted { get; }

            internal PrecedentRowName(string rowName, bool wasDeleted)
            {
                RowName = rowName;
                WasDeleted = wasDeleted;
            }
        }
    }
}
