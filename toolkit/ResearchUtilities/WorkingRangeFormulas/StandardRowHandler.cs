/*
 * Loads standard row definitions and rows-to-add from JSON resources embedded in this assembly. It
 * builds definitions from existing worksheet rows and writes definitions back into worksheets.
 * Building reads each period's library-wide relational formula for the row and compresses periods
 * sharing one formula into the broadest PeriodCollection. Writing sets the title cell, translates
 * each stored formula into an Excel formula for every period cell of the matching collections,
 * and, when adding a row, names the entire row. AddRow with a RowToAdd inserts a blank row first
 * and then delegates to the lower-level AddRow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuavaNix;
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.Construct;
using Newtonsoft.Json;
using ResearchUtilities.WorkingRangeFormulas.Constructs;
using ModelModification.Exceptions;
using ModelModification.RowDefinitions;
using ModelModification.WorkingRangeFormulas;
using ModelModification.Utilities;
using XlInterface;

namespace ResearchUtilities.WorkingRangeFormulas {
    public class StandardRowHandler {
        /// <summary>
        /// A name such as "X" resolves to this prefix plus "X.json". Embedded resources in
        /// subfolders appear with dot-separated folder segments, so the name passed in must include
        /// them.
        /// </summary>
        private static readonly string BaseResourceNamespace =
            "ResearchUtilities.WorkingRangeFormulas.StandardRowDefinitions.";

        /// <summary>
        /// Built once per handler for its workbook and used for every cell SetWorkingRangeFormulas
        /// writes.
        /// </summary>
        private readonly StandardRowFormulaTranslator standardRowFormulaTranslator;
        private readonly LanvoraWorkbook lanvoraWorkbook;

        public StandardRowHandler(LanvoraWorkbook lanvoraWorkbook) {
            this.lanvoraWorkbook = lanvoraWorkbook;
            this.standardRowFormulaTranslator = new StandardRowFormulaTranslator(lanvoraWorkbook);
        }

        public static RowToAdd LoadRowToAdd(string rowToAddName) {
            // Static and independent of any workbook; the JSON property names must match the
            // public properties of RowToAdd.
            return JsonConvert.DeserializeObject<RowToAdd>(GetJsonFileString(rowToAddName));
        }

        public static StandardRowDefinition LoadStandardRow(string standardRowName) {
            // Json.NET fills any of the definition's dictionaries present in the JSON, including
            // DefaultQhfyRelationalFormulasByPeriodCollection, which the constructor never sets.
            return JsonConvert.DeserializeObject<StandardRowDefinition>(GetJsonFileString(standardRowName));
        }

        private static string GetJsonFileString(string fileName) {
            string resourcePath = BaseResourceNamespace + fileName + ".json";

            // An unknown resource name makes GetManifestResourceStream return null, which the
            // StreamReader constructor rejects with an ArgumentNullException.
            return new System.IO.StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath))
                .ReadToEnd();
        }

        /// <summary>
        ///     Adds the standard row to today's working worksheet defined by rowToAdd
        /// </summary>
        public void AddRow(RowToAdd rowToAdd,
                           StandardRowDefinition.QhfyPeriodCollectionType qhfyPeriodCollectionType) {
            // A missing anchor name, or an anchor off any standard worksheet, makes this return
            // silently without inserting anything.
            IRange rowAbove = lanvoraWorkbook.Workbook.GetRangeByName(rowToAdd.RowDirectlyAbove);

            if (rowAbove == null)
                return;

            StandardWorksheet standardWorksheet = lanvoraWorkbook.GetStandardWorksheetByRange(rowAbove);

            if (standardWorksheet == null)
                return;

            // The new row goes directly below the anchor. With the anchor on row 12, row 13 is
            // inserted and the definition is written to that new blank row 13.
            int newRowNumber = rowAbove.Row + 1;
            rowAbove.Worksheet.InsertRow(newRowNumber);
            AddRow(rowToAdd.StandardRowDefinition, standardWorksheet, newRowNumber, qhfyPeriodCollectionType);
        }

        /// <summary>
        ///     Adds the standard row to worksheetToAddRow on rowNumberToAddRow
        /// </summary>
        public void AddRow(StandardRowDefinition standardRowDefinition,
                           StandardWorksheet worksheetToAddRow,
                           int rowNumberToAddRow,
                           StandardRowDefinition.QhfyPeriodCollectionType qhfyPeriodCollectionType) {
            // Period collections come from the target worksheet, so formulas are written only to
            // periods that sheet actually has.
            Dictionary<PeriodCollection,
                IEnumerable<Period>> periodCollections =
                new PeriodCollectionOrganizer(worksheetToAddRow).PeriodCollectionDict;

            // Column 1 holds the row title.
            IRange newRowTitleCell = worksheetToAddRow.Worksheet.GetCell(rowNumberToAddRow, 1);
            SetTitleCell(newRowTitleCell, standardRowDefinition);
            SetWorkingRangeFormulas(rowNumberToAddRow, standardRowDefinition, periodCollections,
                                    qhfyPeriodCollectionType);

            // The name is added last and covers the whole new row, so the definition's RowName can
            // later find it through UpdateRow or CreateStandardRowDefinition.
            lanvoraWorkbook.Workbook
                            .AddName(standardRowDefinition.RowName, newRowTitleCell.EntireRow, false);
        }

        /// <summary>
        ///     Updates the standard row on worksheetToUpdateRow with the values defined by the passed
        ///     standardRowDefinition
        /// </summary>
        public void UpdateRow(StandardRowDefinition standardRowDefinition,
                              StandardWorksheet worksheetToUpdateRow,
                              StandardRowDefinition.QhfyPeriodCollectionType qhfyPeriodCollectionType) {
            // The row is located by the definition's RowName rather than by a row number; a
            // missing name means no update.
            IRange rowThatWillBeUpdated = lanvoraWorkbook.Workbook.GetRangeByName(standardRowDefinition.RowName);

            if (rowThatWillBeUpdated == null)
                return;

            // The passed worksheet supplies the period collections, while the row position comes
            // from the name lookup.
            Dictionary<PeriodCollection,
                IEnumerable<Period>> worksheetPeriodCollections =
                new PeriodCollectionOrganizer(worksheetToUpdateRow).PeriodCollectionDict;

            // Title cell and formulas are overwritten in place; no row is inserted and no name is
            // added.
            IRange currentCell = rowThatWillBeUpdated.ChangeColumns(1);
            SetTitleCell(currentCell, standardRowDefinition);
            SetWorkingRangeFormulas(currentCell.Row, standardRowDefinition, worksheetPeriodCollections,
                                    qhfyPeriodCollectionType);
        }

        public StandardRowDefinition CreateStandardRowDefinition(StandardWorksheet standardWorksheet,
                                                                 int row,
                                                                 StandardRowDefinition.
                                                                     QhfyPeriodCollectionType
                                                                     defaultQhfyPeriodCollectionType =
                                                                     StandardRowDefinition.
                                                                         QhfyPeriodCollectionType.
                                                                         QhfyAllStatementsEmptyInQ) {
            // Only row names starting with the worksheet's RowNameStartConvention count as
            // library-wide. Exactly one must exist; otherwise one of the two checks below throws
            // with the count in its message.
            List<IName> libraryWideRowNames =
                standardWorksheet.WorksheetNamesManager.GetRowNamesByRow(row).OtherNames
                                 .Where(n => n.Identifier
                                              .StartsWith(standardWorksheet.RowNameStartConvention)).ToList();

            if (!libraryWideRowNames.Any())
                throw new StandardRowDefinitionException
                (
                 "A StandardRowDefinition must be on a row with a single library-wide name. " +
                 $"Row {row} on the {standardWorksheet.Name} worksheet does not have a library-wide name.");

            if (libraryWideRowNames.Count > 1)
                throw new StandardRowDefinitionException
                (
                 "A StandardRowDefinition must be on a row with a single library-wide name. " +
                 $"Row {row} on the {standardWorksheet.Name} worksheet has {libraryWideRowNames.Count} library-wide" +
                 " names.");

            string rowName = libraryWideRowNames.Single().Identifier;
            IRange titleCell = standardWorksheet.Worksheet.GetCell(row, 1);

            // Formulas are filed under the worksheet's own period layout. The Qhfy type only
            // matters when that layout is Qhfy, and it defaults to QhfyAllStatementsEmptyInQ.
            return new StandardRowDefinition(rowName,
                                             titleCell,
                                             GetRelationalFormulasByPeriodCollection(standardWorksheet, row),
                                             standardWorksheet.ColumnManager.PeriodLayout,
                                             defaultQhfyPeriodCollectionType);
        }

        public StandardRowDefinition CreateStandardRowDefinition(string rowName,
                                                                 StandardRowDefinition.
                                                                     QhfyPeriodCollectionType
                                                                     defaultQhfyPeriodCollectionType =
                                                                     StandardRowDefinition.
                                                                         QhfyPeriodCollectionType.
                                                                         QhfyAllStatementsEmptyInQ) {
            // Unlike the row-number overload, this one returns null instead of throwing when the
            // name is missing or not on a standard worksheet. It does not check how many
            // library-wide names the row carries.
            IRange currentRowCell = lanvoraWorkbook.Workbook.GetRangeByName(rowName);

            if (currentRowCell == null)
                return null;

            StandardWorksheet standardWorksheet = lanvoraWorkbook.GetStandardWorksheetByRange(currentRowCell);

            if (standardWorksheet == null)
                return null;


            return new StandardRowDefinition(rowName, currentRowCell.ChangeColumns(1),
                                             GetRelationalFormulasByPeriodCollection(standardWorksheet,
                                                                                     currentRowCell.Row),
                                             standardWorksheet.ColumnManager.PeriodLayout,
                                             defaultQhfyPeriodCollectionType);
        }

        /// <summary>
        /// The map is keyed by formula so that one formula ends up under a single collection. A
        /// collection whose periods do not all share exactly one non-empty formula is left out of
        /// the result.
        /// </summary>
        private Dictionary<PeriodCollection,
            string> GetRelationalFormulasByPeriodCollection(StandardWorksheet standardWorksheet, int row) {
            //Need to account for the same relational formula being used for two different sets of periods. In this
            //case, we want to compress the period collection to be the broadest relevant collection.
            Dictionary<string, PeriodCollection> relationalFormulasByPeriodCollection =
                new Dictionary<string, PeriodCollection>();

            Dictionary<PeriodCollection,
                IEnumerable<Period>> periodCollections =
                new PeriodCollectionOrganizer(standardWorksheet).PeriodCollectionDict;

            Dictionary<Period, string> relationalFormulasByPeriod = GetRelationalFormulasForRow(standardWorksheet, row);

            foreach (KeyValuePair<PeriodCollection, IEnumerable<Period>> periodCollection in periodCollections) {
                string distinctFormula = TryGetDistinctFormula(relationalFormulasByPeriod, periodCollection.Value);

                if (!string.IsNullOrEmpty(distinctFormula)) {
                    // A formula already met under another collection keeps whichever collection
                    // contains the other. Say the existing one has 4 periods and the current one
                    // has 8 including those 4: the intersection is 4, so the current one replaces
                    // it. Swap the sizes, or make them equal with the same periods, and the
                    // existing one stays. Partly overlapping or disjoint collections, such as 3
                    // and 3 periods sharing 1, throw.
                    if (relationalFormulasByPeriodCollection.TryGetValue(distinctFormula, out PeriodCollection existingPc

                    )) {
                        int currentPcCount = periodCollection.Value.Count();
                        int existingPcCount = periodCollections[existingPc].Count();
                        int intersectionCount = periodCollections[existingPc].Intersect(periodCollection.Value).Count();
                        
                        //That second part of the conditional statement below is because all the tests are gonna run and
                        //the different bs pcs are going to be set with the same formula 
                        if (intersectionCount != currentPcCount || existingPcCount < currentPcCount) {
                            if (intersectionCount == existingPcCount && currentPcCount >= existingPcCount)
                                relationalFormulasByPeriodCollection[distinctFormula] = periodCollection.Key;
                            else
                                throw new StandardRowDefinitionException
                                (
                                 $"The PeriodCollections ('{existingPc}' & '{periodCollection.Key}') " +
                                 $"representing a single relational formula ('{distinctFormula}') are mutually " +
                                 "exclusive, when they should be overlapping.");
                        }
                    }
                    else {
                        relationalFormulasByPeriodCollection.Add(distinctFormula, periodCollection.Key);
                    }
                }
            }

            //Invert back so that we have the same formulas.
            return relationalFormulasByPeriodCollection.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);
        }


        private string TryGetDistinctFormula(Dictionary<Period, string> relationalFormulasByPeriod,
                                             IEnumerable<Period> periodCollection) {
            // Every period in the collection must be a PeriodHeaders key, or the indexer throws
            // KeyNotFoundException. Null formulas count as a distinct value.
            IEnumerable<string> relationalFormulas = periodCollection.Select(p => relationalFormulasByPeriod[p])
                                                                     .Distinct();

            // Two or more different formulas, or an empty collection, give an empty string. If
            // every period's formula is null, Single returns null. Both results are skipped by the
            // caller.
            return relationalFormulas.Count() != 1 ? string.Empty : relationalFormulas.Single();
        }


        private Dictionary<Period, string> GetRelationalFormulasForRow(StandardWorksheet standardWorksheet, int row) {
            Dictionary<Period, string>
                relationalFormulasByPeriod = new Dictionary<Period, string>();

            // One entry per period header, read from that period's cell on the given row.
            foreach (Period period in standardWorksheet.ColumnManager.PeriodHeaders.Keys) {
                relationalFormulasByPeriod.Add(period,
                                               RelationalFormulaTools.GetLibraryWideRelationalFormula(
                                                    standardWorksheet, period.GetRowCell(row)));
            }

            return relationalFormulasByPeriod;
        }

        private void SetWorkingRangeFormulas(int newRow,
                                             StandardRowDefinition standardRowDefinition,
                                             Dictionary<PeriodCollection,
                                                 IEnumerable<Period>> periodCollections,
                                             StandardRowDefinition.QhfyPeriodCollectionType qhfyPeriodCollectionType) {
            //Allows us to use determine which period collections the formulas for the row will be set on
            Dictionary<PeriodCollection,
                    string> activeRelationalFormulasByPeriodCollection =
                GetRelationalFormulasByPeriodCollectionFromStandardRowDef(standardRowDefinition,
                                                                          lanvoraWorkbook.Model.ColumnManager
                                                                                          .PeriodLayout,
                                                                          qhfyPeriodCollectionType);

            // Finding no formulas at all for this layout and Qhfy type is an error rather than a
            // silent no-op.
            if (activeRelationalFormulasByPeriodCollection == null ||
                !activeRelationalFormulasByPeriodCollection.Any())
                throw new StandardRowDefinitionException
                (
                 $"The row {standardRowDefinition.RowName} does not have a set of relational formulas" +
                 $" for the {nameof(PeriodLayout)} {lanvoraWorkbook.Model.ColumnManager.PeriodLayout} and the" +
                 $" {nameof(qhfyPeriodCollectionType)} value of {qhfyPeriodCollectionType}.");

            foreach (KeyValuePair<PeriodCollection, string> periodCollReleFormula in
                     activeRelationalFormulasByPeriodCollection) {
                // Empty formulas and collections the sheet does not have are skipped without
                // error.
                if (string.IsNullOrEmpty(periodCollReleFormula.Value) ||
                    !periodCollections.TryGetValue(periodCollReleFormula.Key, out IEnumerable<Period> periodList))
                    continue;

                foreach (Period period in periodList) {
                    IRange cell = period.GetRowCell(newRow);

                    // Each formula is translated against its own target cell. A null translation
                    // leaves that cell's existing content untouched.
                    string excelFormula =
                        standardRowFormulaTranslator.TranslateStandardFormulaToExcelFormula(
                            periodCollReleFormula.Value, cell, false);

                    if (excelFormula != null)
                        cell.Formula = excelFormula;
                }
            }
        }

        private Dictionary<PeriodCollection,
                string>
            GetRelationalFormulasByPeriodCollectionFromStandardRowDef(StandardRowDefinition standardRowDefinition,
                                                                      PeriodLayout periodLayout,
                                                                      StandardRowDefinition.
                                                                          QhfyPeriodCollectionType
                                                                          qhfyPeriodCollectionType) {
            // For Qhfy, the specific dictionary wins and the default dictionary is the fallback
            // when it is null. An unhandled layout or type returns null, which
            // SetWorkingRangeFormulas turns into an exception.
            switch (periodLayout) {
            case PeriodLayout.QuarterFiscalYear:
                return standardRowDefinition.QfyRelationalFormulasByPeriodCollection;
            case PeriodLayout.HalfFiscalYear:
                return standardRowDefinition.HfyRelationalFormulasByPeriodCollection;
            case PeriodLayout.Qhfy:
                switch (qhfyPeriodCollectionType) {
                case StandardRowDefinition.QhfyPeriodCollectionType.QhfyAllStatementsEmptyInQ:
                    return standardRowDefinition.QhfyAllStatementsEmptyInQRelationalFormulasByPeriodCollection ??
                           standardRowDefinition.DefaultQhfyRelationalFormulasByPeriodCollection;
                case StandardRowDefinition.QhfyPeriodCollectionType.QhfyBsCfsEmptyInQ:
                    return standardRowDefinition.QhfyBsCfsEmptyInQRelationalFormulasByPeriodCollection ??
                           standardRowDefinition.DefaultQhfyRelationalFormulasByPeriodCollection;
                default:
                    return null;
                }
            default:
                return null;
            }
        }

        private void SetTitleCell(IRange newRowTitleCell, StandardRowDefinition standardRowDefinition) {
            // The description takes precedence over the formula. When both are empty the cell
            // keeps whatever it held, which for a freshly inserted row is nothing.
            if (!string.IsNullOrEmpty(standardRowDefinition.TitleCellDescription))
                newRowTitleCell.Value = standardRowDefinition.TitleCellDescription;
            else if (!string.IsNullOrEmpty(standardRowDefinition.TitleCellFormula))
                newRowTitleCell.Formula = standardRowDefinition.TitleCellFormula;
        }
    }
}
