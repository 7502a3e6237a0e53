/*
 * Rewrites the cell references in a formula or chart series string so they point at the same
 * logical cells in the target workbook. TranslateAddresses cuts the expression into reference and
 * non-reference text, HandleAddressMatch routes each reference by its sheet, and
 * GetNewCellAddresses and its row and column helpers find the matching target cell. That match
 * uses the source cell's column object and the identifier of the source row's name, falling back
 * to a sheet-qualified "#REF!". Unmapped references go into a shared list and chart problems raise
 * a flag; neither is reset in this class, so both accumulate over every call on one instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolkitUtilities;
using ToolkitUtilities.Helpers;
using QuavaNix;
using QuavaNix.ColumnManagement;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using QuavaNix.NamesManagement;
using QuavaNix.RelationalTranslating;
using Serilog;
using Updater.Constructs;
using XlInterface;
using Updater.Utilities;

namespace Updater.WorkExtrapolator
{
    public class CellIndexTranslator
    {
        /// <summary>
        /// Marker searched for in translated pieces to detect a chart reference that could not be
        /// mapped.
        /// </summary>
        private const string RefAddress = "#REF!";
        private readonly LanvoraWorkbook targetWorkbook;
        private readonly LanvoraWorkbook sourceWorkbook;
        private readonly ILogger logger;
        /// <summary>
        /// Worksheets whose references are remapped, besides any sheet the target lists in
        /// StandardSupplementalWorksheets; references to other named sheets keep their cell text
        /// and are only sheet-qualified.
        /// </summary>
        private readonly List<string> supportedWorksheets = new List<string>
        {
            "Model",
            "Drivers"
        };

        /// <summary>
        /// Collects each reference that became "#REF!" or pointed at an unsupported sheet; this
        /// same list instance is handed to every result.
        /// </summary>
        private readonly List<string> nonParseableAddresses = new List<string>();
        /// <summary>
        /// Set when a chart series has to keep a "#REF!" it could not drop; once set it stays true
        /// for later calls.
        /// </summary>
        private bool isChartValueInvalid;

        public CellIndexTranslator(LanvoraWorkbook sourceWorkbook, LanvoraWorkbook targetWorkbook, ILogger logger)
        {
            this.sourceWorkbook = sourceWorkbook;
            this.targetWorkbook = targetWorkbook;
            this.logger = logger;
        }

        /// <summary>
        /// Translates cell references in the specified source cell so that they reference the same cells in the new workbook being updated.
        /// </summary>
        /// <param name="sourceCell">Cell whose formula references must be translated.</param>
        /// <returns></returns>
        public CellIndexTranslatorResult CreateNewFormula(IRange sourceCell)
        {
            try
            {
                var sourceCellString = sourceCell.Formula.ToString();
                return new CellIndexTranslatorResult(TranslateAddresses(sourceCellString), nonParseableAddresses, false);
            }
            catch (Exception e)
            {
                // On any failure the cell is highlighted and commented in the workbook, and its
                // untranslated formula is returned so the caller still gets a result.
                logger.Error(e, "Unable to translate formula. Cell Address: " + sourceCell.GetAddress() + ". Cell Formula: " + sourceCell.Formula);
                CellCommentHandler.HighlightAndComment(sourceCell, ToolkitUtilities.CellComments.UnhandledFormulaSettingError());
                return new CellIndexTranslatorResult(sourceCell.Formula.ToString(), nonParseableAddresses, false);
            }
        }

        /// <summary>
        /// Results in "Data Source not found" instead of "Invalid Data Source Formula" warning, which prevents data from refreshing.
        /// </summary>
        public CellIndexTranslatorResult TranslateChartValues(string seriesValues)
        {
            try
            {
                // Chart mode lets an unmappable single reference be dropped from the series
                // instead of leaving "#REF!" in it.
                return new CellIndexTranslatorResult(TranslateAddresses(seriesValues, true), nonParseableAddresses, isChartValueInvalid);
            }
            catch (Exception e)
            {
                logger.Error(e, "Unable to translate chart values.");
                return new CellIndexTranslatorResult(seriesValues, nonParseableAddresses, isChartValueInvalid);
            }
        }

        /// <summary>
        /// Finds all addresses within an expression that are pointing to the same workbook, and if they are supported, translates
        /// them to reference the new index workbook and rebuilds the expression.
        /// </summary>
        private string TranslateAddresses(string expression, bool isChartSeries = false)
        {
            // Null input and any text containing "https:" are returned unchanged.
            if (expression != null && !expression.Contains("https:"))
            {
                // Each match carries its Index and Length in the expression, which the loop uses
                // to cut out the text lying between references.
                var allRangeReferences = AddressParser.GetFullCellRangeReferences(expression).ToList();
                // Translated reference pieces, each with a flag passed on to FormulaBuilder
                // together with the text pieces.
                var inputWithinFormulaSeparatedByAddress = new List<(string, bool)>();
                // Text lying between references, which FormulaBuilder combines with the translated
                // pieces.
                var inputsNotWithinFormula = new List<string>();

                var lastIndexProcessed = 0;
                // When false, the text between a dropped chart reference and the next reference is
                // not kept, so the separator after a dropped reference disappears with it.
                var skipNonFormulaPortion = true;
                for (var i = 0; i < allRangeReferences.Count; i++)
                {
                    if (skipNonFormulaPortion)
                    {
                        inputsNotWithinFormula.Add(expression.Substring(lastIndexProcessed, allRangeReferences[i].Index - lastIndexProcessed));
                    }

                    lastIndexProcessed = allRangeReferences[i].Index + allRangeReferences[i].Length;

                    var addresses = AddressParser.GetCellAddresses(allRangeReferences[i].Value).Select(r => r.Value);
                    // Since && binds tighter than ||, this is true for two cell addresses joined
                    // by a colon, such as Model!A1:B2, or for one address holding its own colon,
                    // such as a whole-row 3:5 or whole-column A:C reference.
                    var isRangeAddress = addresses.Count() == 2 && allRangeReferences[i].Value.Contains(":") || addresses.Count() == 1 && addresses.First().Contains(":");

                    // References into another workbook are kept verbatim.
                    if (AddressParser.HasWorkbookName(allRangeReferences[i].Value))
                    {
                        inputWithinFormulaSeparatedByAddress.Add((allRangeReferences[i].Value, false));
                        continue;
                    }
                    var addressesInSupportedWorksheet = HandleAddressMatch(allRangeReferences[i].Value, addresses, isRangeAddress);
                    // Only in chart mode is a reference that mapped to "#REF!" dropped where
                    // possible rather than kept.
                    if (isChartSeries && addressesInSupportedWorksheet.Any(p => p.Item1.Contains(RefAddress)))
                    {
                        // A broken range cannot be dropped; it stays and the series is marked
                        // invalid.
                        if (isRangeAddress)
                        {
                            isChartValueInvalid = true;
                        }
                        else if (i == allRangeReferences.Count - 1)
                        {
                            // Trace for "(Model!A1,Model!B2)" with B2 unmappable: the text list
                            // holds "(" and ","; removing "," and skipping the reference leaves
                            // ")" to be appended after the loop, so only the first reference
                            // remains.
                            if (inputsNotWithinFormula[inputsNotWithinFormula.Count - 1] == ",")
                            {
                                inputsNotWithinFormula.RemoveAt(inputsNotWithinFormula.Count - 1);
                                continue;
                            }
                            else
                            {
                                // A broken last reference not preceded by a lone comma cannot be
                                // removed cleanly, so it stays and the series is marked invalid.
                                isChartValueInvalid = true;
                            }
                        }
                        else
                        {
                            // A broken middle reference is skipped and, through the flag, so is
                            // the text after it up to the next reference:
                            // "(Model!A1,Model!B2,Model!C3)" with B2 broken keeps "(", A1, ",", C3
                            // and ")".
                            skipNonFormulaPortion = false;
                            lastIndexProcessed = allRangeReferences[i].Index;
                            continue;
                        }
                    }

                    inputWithinFormulaSeparatedByAddress.AddRange(addressesInSupportedWorksheet);
                    // Resume keeping inter-reference text for the next reference.
                    skipNonFormulaPortion = true;
                }

                // Appends whatever follows the last reference; with no references found at all
                // this is the whole expression.
                if (lastIndexProcessed < expression.Length)
                {
                    inputsNotWithinFormula.Add(expression.Substring(lastIndexProcessed));
                }
                expression = FormulaBuilder.BuildFormula(inputsNotWithinFormula, inputWithinFormulaSeparatedByAddress).ToString();
            }

            return expression;
        }

        private List<(string, bool)> HandleAddressMatch(string fullAddressString, IEnumerable<string> singleAddresses, bool isRangeAddress)
        {
            var referencedWorksheetName = GetReferencedWorksheet(fullAddressString);
            if (string.IsNullOrEmpty(referencedWorksheetName))
            {
                // Unqualified references are left as they are; a piece with its own colon gets
                // false, any other gets the range flag.
                return singleAddresses.Select(s => s.Contains(":") ? (s, false) : (s, isRangeAddress)).ToList();
            }
            // Only these sheets are looked up by column and row name in the target.
            if (supportedWorksheets.Contains(referencedWorksheetName) || targetWorkbook.StandardSupplementalWorksheets.ContainsKey(referencedWorksheetName))
            {
                return GetNewCellAddresses(referencedWorksheetName, singleAddresses, isRangeAddress);
            }
            // Other sheets are recorded as unmapped but still rebuilt below with their sheet
            // prefix and the original cell text.
            nonParseableAddresses.Add(fullAddressString);
            var worksheetNameIncludingExclamationMark = WorksheetNameHelper.WrapInSingleQuotesIfRequired(referencedWorksheetName);
            // Example: "Other!A1:B2" yields ("Other!A1", true) and ("B2", true), and "Other!3:5"
            // yields ("Other!3", true) and ("5", true); only the first piece carries the sheet
            // name, quoted when needed.
            if (isRangeAddress)
            {
                var listOfAddresses = new List<(string, bool)>();
                if (singleAddresses.First().Contains(":"))
                {
                    var firstAddresses = singleAddresses.First().Split(':');
                    listOfAddresses.Add((worksheetNameIncludingExclamationMark + "!" + firstAddresses[0], isRangeAddress));
                    listOfAddresses.Add((firstAddresses[1] ?? "", isRangeAddress));
                }
                else
                {
                    listOfAddresses.Add((worksheetNameIncludingExclamationMark + "!" + singleAddresses.First(), isRangeAddress));
                }
                if (singleAddresses.Count() > 1)
                {
                    if (singleAddresses.ElementAt(1).Contains(":"))
                    {
                        var secondAddresses = singleAddresses.ElementAt(1).Split(':');
                        listOfAddresses.Add((worksheetNameIncludingExclamationMark + "!" + secondAddresses[0], isRangeAddress));
                        listOfAddresses.Add((secondAddresses[1] ?? "", isRangeAddress));
                    }
                    else
                    {
                        listOfAddresses.Add((singleAddresses.ElementAt(1), isRangeAddress));
                    }
                }
                return listOfAddresses;
            }
            // A single cell gets the sheet prefix; if the parser found no cell address the full
            // reference text is kept.
            return singleAddresses.Any() ? new List<(string, bool)> { (worksheetNameIncludingExclamationMark + "!" + singleAddresses.First(), isRangeAddress) } : new List<(string, bool)> { (fullAddressString, isRangeAddress) };
        }

        private List<(string, bool)> GetNewCellAddresses(string worksheetName, IEnumerable<string> singleAddresses, bool isRangeAddress)
        {
            // The source sheet's column manager and names manager supply the identity of each
            // referenced cell.
            var sourceStandardWorksheet = sourceWorkbook.GetLanvoraWorksheetByWorksheetName(worksheetName) as QuavaNix.Construct.StandardWorksheet;
            var listOfNewAddressTuple = new List<(string, bool)>();

            foreach (var singleAddress in singleAddresses)
            {
                // A piece with a colon is a whole-row or whole-column span and yields two pieces,
                // start and end.
                if (singleAddress.Contains(":"))
                {
                    listOfNewAddressTuple.AddRange(GetEntireRangeAddresses(singleAddress, worksheetName, sourceStandardWorksheet));
                }
                else
                {
                    var range = sourceStandardWorksheet.Worksheet.GetRange(singleAddress);
                    var sourceColumn = sourceStandardWorksheet.ColumnManager.GetColumnByColumnNumber(range.Column);
                    // Only a CompanySpecific row name that refers to a range gives an identifier
                    // that can be looked up in the target.
                    var sourceRowName = sourceStandardWorksheet.WorksheetNamesManager.GetRowNamesByRow(range.Row);
                    if (sourceColumn != null && sourceRowName?.CompanySpecific?.RefersToRange != null)
                    {
                        listOfNewAddressTuple.Add((GetCellAddressFromTargetWorkbook(sourceColumn, sourceRowName.CompanySpecific.Identifier, singleAddress, worksheetName), isRangeAddress));
                    }
                    else
                    {
                        // Without a known column or row name the cell becomes "#REF!" on its own
                        // sheet.
                        nonParseableAddresses.Add(singleAddress);
                        var replacementString = WorksheetNameHelper.WrapInSingleQuotesIfRequired(worksheetName) + "!#REF!";
                        listOfNewAddressTuple.Add((replacementString, isRangeAddress));
                    }
                }
            }

            return listOfNewAddressTuple;
        }

        private List<(string, bool)> GetEntireRangeAddresses(string singleAddress, string worksheetName, QuavaNix.Construct.StandardWorksheet sourceStandardWorksheet)
        {
            string startRowAddress, endRowAddress;
            var rowNumberString = singleAddress.Split(':');

            // Digits on the left after removing "$" mean a row span such as $3:$5; anything else,
            // such as A:C, is handled as a column span.
            if (int.TryParse(rowNumberString[0]?.Replace("$", string.Empty), out var startRowNumber))
            {
                // Each end row is mapped separately through its own row name.
                var endRowNumber = int.Parse(rowNumberString[1]?.Replace("$", string.Empty));
                startRowAddress = GetEntireRowAddress(worksheetName, singleAddress, startRowNumber, sourceStandardWorksheet);
                endRowAddress = GetEntireRowAddress(worksheetName, singleAddress, endRowNumber, sourceStandardWorksheet);
            }
            else
            {
                // For a column span the first and last columns of the source range are mapped
                // separately.
                var sourceRange = sourceStandardWorksheet.Worksheet.GetRange(singleAddress).EnumerableColumns;
                startRowAddress = GetEntireColumnAddress(sourceRange.First(), worksheetName, sourceStandardWorksheet, singleAddress);
                endRowAddress = GetEntireColumnAddress(sourceRange.Last(), worksheetName, sourceStandardWorksheet, singleAddress);
            }

            // Ends that resolve to different worksheets are both replaced with "#REF!" and the
            // span is recorded as unmapped.
            if (IsWorksheetChanged(startRowAddress, endRowAddress))
            {
                endRowAddress = startRowAddress = WorksheetNameHelper.WrapInSingleQuotesIfRequired(worksheetName) + "!#REF!";
                nonParseableAddresses.Add(singleAddress);
            }
            // Both pieces are flagged true, whatever range flag the caller computed.
            return new List<(string, bool)>
            {
                (startRowAddress, true), (endRowAddress, true)
            };
        }

        private bool IsWorksheetChanged(string startAddress, string endAddress)
        {
            // When neither end has a worksheet name, both are null and count as unchanged.
            var startWorksheetName = AddressParser.GetWorksheetNameMatches(startAddress).FirstOrDefault()?.Value;
            var endWorksheetName = AddressParser.GetWorksheetNameMatches(endAddress).FirstOrDefault()?.Value;

            if (startWorksheetName != endWorksheetName)
                return true;
            
            return false;
        }

        private string GetEntireColumnAddress(IRange sourceRange, string worksheetName,
            QuavaNix.Construct.StandardWorksheet sourceStandardWorksheet, string singleAddress)
        {
            // Whole-column mapping uses only the column object, so the row name is passed as null.
            var sourceColumn = sourceStandardWorksheet.ColumnManager.GetColumnByColumnNumber(sourceRange.Column);
            if (sourceColumn != null)
            {
                return GetCellAddressFromTargetWorkbook(sourceColumn, null, singleAddress, worksheetName);
            }

            nonParseableAddresses.Add(singleAddress);
            return WorksheetNameHelper.WrapInSingleQuotesIfRequired(worksheetName) + "!#REF!";
        }

        private string GetEntireRowAddress(string worksheetName, string singleAddress, int row, QuavaNix.Construct.StandardWorksheet standardWorksheet)
        {
            var sourceRowName = standardWorksheet.WorksheetNamesManager.GetRowNamesByRow(row);
            if (sourceRowName?.CompanySpecific?.RefersToRange != null)
            {
                return GetCellAddressFromTargetWorkbook(
                    null,
                    sourceRowName.CompanySpecific.Identifier, singleAddress, worksheetName);
            }

            nonParseableAddresses.Add(singleAddress);
            return WorksheetNameHelper.WrapInSingleQuotesIfRequired(worksheetName) + "!#REF!";
        }

        private string GetReferencedWorksheet(string fullCellReference)
        {
            var worksheetNames = AddressParser.GetWorksheetNameMatches(fullCellReference);
            // An empty string here makes HandleAddressMatch treat the reference as unqualified.
            return worksheetNames.Count() > 0 ? worksheetNames.First().Value : string.Empty;
        }

        /// <summary>
        /// A null row name maps a whole column, a null column maps a whole row, and both given map
        /// a single cell; each failure returns a sheet-qualified "#REF!" and records the source
        /// address.
        /// </summary>
        private string GetCellAddressFromTargetWorkbook(Column column, string rowName, string address, string worksheetName)
        {
            if (rowName == null)
            {
                // The column is found among the target sheet's column headers, keyed by the source
                // column object.
                var columnManager = targetWorkbook.GetColumnManagerByWorksheet(worksheetName);
                if (columnManager.ColumnHeaders.ContainsKey(column))
                {
                    var targetRange = columnManager.ColumnHeaders[column].EntireColumn;
                    // The absolute flag comes from the source address text, so its column $ marker
                    // carries over.
                    return targetRange.GetAddress(true, AddressParser.IsColumnAbsolute(address));
                }
                else
                {
                    nonParseableAddresses.Add(address);
                    return WorksheetNameHelper.WrapInSingleQuotesIfRequired(worksheetName) + "!#REF!";
                }
            }
            else
            {
                // Rows are matched by workbook-level name, so the target row may sit on a
                // different sheet than the source.
                var foundRow = targetWorkbook.Workbook.GetRangeByName(rowName);
                if (foundRow == null)
                {
                    nonParseableAddresses.Add(address);
                    return WorksheetNameHelper.WrapInSingleQuotesIfRequired(worksheetName) + "!#REF!";
                }

                if (column == null)
                {
                    return foundRow.EntireRow.GetAddress(AddressParser.IsRowAbsolute(address));
                }

                // The column is looked up on the sheet that actually holds the named row.
                var targetStandardWorksheet = targetWorkbook.GetStandardWorksheetByRange(foundRow);
                var columnManagerTarget = targetStandardWorksheet.ColumnManager;
                if (columnManagerTarget.ColumnHeaders.ContainsKey(column))
                {
                    var targetRowColumn = columnManagerTarget.ColumnHeaders[column].Column;
                    var targetRowNumber = foundRow.Row;
                    // Row number from the named range and column from the target header; both $
                    // markers are copied from the source address.
                    return targetStandardWorksheet.Worksheet.GetCell(targetRowNumber, targetRowColumn).GetAddress(AddressParser.IsRowAbsolute(address), AddressParser.IsColumnAbsolute(address));
                }

                nonParseableAddresses.Add(address);
                return WorksheetNameHelper.WrapInSingleQuotesIfRequired(worksheetName) + "!#REF!";
            }
        }
    }
}
