/*
 * Applies the outcome of a row comparison to the workbook being updated by rewriting its
 * company-specific defined names. For non-equivalent pairs, the new row's name is pointed at
 * "Deleted". For possible equivalent pairs that match one-to-one, the new row's name is marked
 * deleted and the original row's name is recreated over the new row's entire row. Update runs the
 * non-equivalent stage and then the equivalent stage, reloading the names manager before, between
 * and after them. Each stage's lookups therefore start from the names left by the stage before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ResearchUtilities.StandardWorksheetRows.CompareCompanySpecificRows.Constructs;
using QuavaNix;
using ResearchUtilities.StandardWorksheetRows.Constructs;
using ResearchUtilities.StandardWorksheetRows.Exceptions;

namespace ResearchUtilities.StandardWorksheetRows
{
    public class UpdateCompanySpecificRowIdentifiers
    {
        private readonly LanvoraWorkbook workbookToUpdate;
        private readonly LanvoraWorkbook originalWorkbook;
        private readonly WorkbookRowComparerResult workbookRowComparerResult;

        public UpdateCompanySpecificRowIdentifiers(LanvoraWorkbook workbookToUpdate,
            LanvoraWorkbook originalWorkbook,
            WorkbookRowComparerResult workbookRowComparerResult)
        {
            this.workbookToUpdate = workbookToUpdate;
            this.originalWorkbook = originalWorkbook;
            this.workbookRowComparerResult = workbookRowComparerResult;
        }

        public UpdateCompanySpecificRowIdentifiersResults Update()
        {
            var results = new UpdateCompanySpecificRowIdentifiersResults();
            // The reload comes before any lookup, so the first stage starts from the workbook's
            // current names.
            workbookToUpdate.NamesManager.Reload();
            
            var nonEquivalentRowPairs = UpdateNonEquivalentPairs(workbookRowComparerResult.RowNonEquivalentPairs);
            results.RowNonEquivalentPairs.AddRange(nonEquivalentRowPairs);

            workbookToUpdate.NamesManager.Reload();

            var possibleEquivalentRowPairs = UpdatePossibleEquivalentPairs(workbookRowComparerResult.PossibleRowEquivalentPairs);
            results.RowEquivalentPairs.AddRange(possibleEquivalentRowPairs);

            workbookToUpdate.NamesManager.Reload();

            return results;

        }

        /// <summary>
        /// This is for a second pass. It appends to the given results object and returns that same
        /// instance, and it leaves non-equivalent pairs untouched.
        /// </summary>
        public UpdateCompanySpecificRowIdentifiersResults UpdateOnlyPossibleEquivalentPairs(UpdateCompanySpecificRowIdentifiersResults resultsToAddTo)
        {
            workbookToUpdate.NamesManager.Reload();

            var possibleEquivalentRowPairs = UpdatePossibleEquivalentPairs(workbookRowComparerResult.PossibleRowEquivalentPairs);
            resultsToAddTo.RowEquivalentPairs.AddRange(possibleEquivalentRowPairs);

            workbookToUpdate.NamesManager.Reload();
            
            return resultsToAddTo;
        }

        private List<RowPair> UpdatePossibleEquivalentPairs(List<RowPair> possibleRowEquivalentPairs)
        {
            // Keeps only one-to-one pairs. It first drops every pair whose original row occurs in
            // more than one pair, then drops every remaining pair whose new row occurs more than
            // once. Example: (A,1), (A,2), (B,3), (C,3), (D,4) becomes (B,3), (C,3), (D,4) after
            // the first step, and then only (D,4).
            var doubleCountedNewRows = possibleRowEquivalentPairs.GroupBy(p => p.OriginalRow)
                .Where(g => g.Count() == 1).Select(g => g.Single())
                .GroupBy(p => p.NewRow).Where(g => g.Count() == 1).Select(g => g.Single()).ToList();

            foreach (var rowPair in doubleCountedNewRows)
            {
                // The null-conditional chain means a missing worksheet, missing row names or no
                // company-specific name simply skips the marking.
                var newCompanySpecificRowName = workbookToUpdate.GetLanvoraWorksheetByWorksheetName(rowPair.NewRow.WorksheetName)?.WorksheetNamesManager
                    .GetRowNamesByRow(rowPair.NewRow.RowNumber)?.CompanySpecific;

                if (newCompanySpecificRowName != null)
                {
                    SetRefersToValueToDeleted(newCompanySpecificRowName);
                }

                var originalCompanySpecificRowName = originalWorkbook.GetLanvoraWorksheetByWorksheetName(rowPair.OriginalRow.WorksheetName)?.WorksheetNamesManager
                    .GetRowNamesByRow(rowPair.OriginalRow.RowNumber)?.CompanySpecific;
                
                if (originalCompanySpecificRowName != null)
                {
                    // The method throws rather than create a second name with the same identifier.
                    // The message includes the address the existing name refers to.
                    if (workbookToUpdate.NamesManager.NamedRangeExists(originalCompanySpecificRowName.Identifier))
                    {
                        var refersToRange = workbookToUpdate.NamesManager.GetName(originalCompanySpecificRowName.Identifier).RefersToRange;
                        throw new UpdateCompanySpecificRowIdentifiersException(
                            $"Rows which were deemed equivalent (original row: {rowPair.OriginalRow}, new row: {rowPair.NewRow}) " +
                            $"could not be joined (pulling the original row's company-specific name {originalCompanySpecificRowName.Identifier} onto the new row) " +
                            $"because that company-specific name already exists in the new workbook (new workbook's named range: {refersToRange?.GetAddress(true, true, false, true)})."
                            );
                    }
                    // This lookup has no null check, so the new row's worksheet must exist in the
                    // workbook being updated. The name covers the entire row of that worksheet.
                    workbookToUpdate.Workbook.AddName(originalCompanySpecificRowName.Identifier, 
                        workbookToUpdate.GetLanvoraWorksheetByWorksheetName(rowPair.NewRow.WorksheetName).Worksheet.GetCell(rowPair.NewRow.RowNumber, 1)
                        .EntireRow, true);
                }
            }

            // Only the one-to-one pairs are returned, so the results count leaves out the filtered
            // pairs.
            return doubleCountedNewRows;
        }

        /// <summary>
        /// There are no null checks here, so each pair's new row must lie on an existing worksheet
        /// and carry a company-specific name. Otherwise a NullReferenceException is thrown.
        /// </summary>
        private List<RowPair> UpdateNonEquivalentPairs(List<RowPair> rowNonEquivalentPairs)
        {
            foreach (var rowPair in rowNonEquivalentPairs)
            {
                var newCompanySpecificRow = workbookToUpdate.GetLanvoraWorksheetByWorksheetName(rowPair.NewRow.WorksheetName)
                    .WorksheetNamesManager.GetRowNamesByRow(rowPair.NewRow.RowNumber).CompanySpecific;
                
                SetRefersToValueToDeleted(newCompanySpecificRow);
            }

            return rowNonEquivalentPairs;
        }

        /// <summary>
        /// The name keeps existing but refers to the text "Deleted" instead of a range.
        /// </summary>
        private void SetRefersToValueToDeleted(XlInterface.IName name)
        {
            name.RefersToValue = "Deleted";
        }
    }
}
