/*
 * Inserts, moves, names and formats a block of model rows in a spreadsheet workbook, then reports
 * each row it could not place as a user message. Apply runs in three passes: placement and naming,
 * property application on every row now in the workbook, then a border-driven reapplication.
 * Placement runs in rounds. Each round re-evaluates existence criteria and then walks outward from
 * anchors that already exist and will not move, so rows anchored on rows added earlier in the same
 * round can land too. The shared Rows list is read by all passes, and KeepOriginalFormatInRows
 * changes its format definitions in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.ColumnManagement.Constants;
using ResearchUtilities.Operations.Constructs;
using ResearchUtilities.ModelModifications.UserMessages;
using ModelModification.ModelDefinitions;

namespace ResearchUtilities.ModelModifications.RowInsertionAndModification
{
    public class BlockOfRowsAdder
    {
        private readonly LanvoraWorkbook lanvoraWorkbook;
        private readonly StandardWorksheet standardWorksheet;
        private readonly string workingRangeType;
        /// <summary>
        /// Period layout of the workbook's model, read once in the constructor and used to drop
        /// rows whose existence criteria name other layouts.
        /// </summary>
        private readonly PeriodLayout periodLayout;

        /// <summary>
        /// The worksheet must really be a LanvoraWorksheet and the workbook's Model a
        /// StandardWorksheet, or the casts throw InvalidCastException.
        /// </summary>
        public BlockOfRowsAdder(StandardWorksheet standardWorksheet, List<ModelModificationRow> rows, string workingRangeType = null)
        {
            lanvoraWorkbook = ((LanvoraWorksheet)standardWorksheet).LanvoraWorkbook;
            this.standardWorksheet = standardWorksheet;
            Rows = rows;
            this.workingRangeType = workingRangeType;

            periodLayout = ((StandardWorksheet)lanvoraWorkbook.Model).ColumnManager.PeriodLayout;
        }

        public List<ModelModificationRow> Rows { get; init; }

        public OpResult Apply(bool absoluteColumnB = false, bool absoluteCommonRows = false)
        {
            var result = TryInsertAndNameAllRows();

            // Only rows that now exist get their properties applied, so rows that were skipped,
            // filtered out or reported are left untouched here.
            Rows.Where(r => r.RowExistsInWorkbook(lanvoraWorkbook)).ToList()
                .ForEach(r => result.AddOpResult(r.ApplyProperties(standardWorksheet, workingRangeType, absoluteColumnB, absoluteCommonRows)));

            // Runs after every row's properties are set, so the top rows it picks have their
            // settings applied last.
            result.AddOpResult(ReapplyRowFormat(absoluteColumnB, absoluteCommonRows));

            return result;
        }

        /// <summary>
        /// The returned OpResult is always built with true, however many rows were reported.
        /// </summary>
        internal OpResult TryInsertAndNameAllRows()
        {
            var opResultMessages = new List<UserMessage>();
            // perform initial filtering
            // rows with no placement, just update formatting
            var rowModGroups = Rows.GroupBy(r => r.RowPlacementPosition == null).ToList();
            // Each row with no placement position gets one missing-placement alert and takes no
            // further part in insertion.
            var rowsWithNoPlacement = rowModGroups.SingleOrDefault(grp => grp.Key == true)?.ToList() ?? new List<ModelModificationRow>();
            opResultMessages.AddRange(rowsWithNoPlacement.Select(r => new RowNotPlacedDueToMissingPlacementAlert(r.Identifier.RowName, lanvoraWorkbook.Workbook)));

            var remainingRowsToAdd = rowModGroups.SingleOrDefault(grp => grp.Key == false)?.ToList() ?? new List<ModelModificationRow>();
            var anyRemainingRowsToAdd = remainingRowsToAdd.Any();

            if (anyRemainingRowsToAdd)
            {
                // filter rules that don't apply, out
                remainingRowsToAdd = FilterRowModsBasedOnPeriodLayout(remainingRowsToAdd);

                RecursivelyEvaluateExistenceCriteriaAndPlaceRows(remainingRowsToAdd, opResultMessages);
            }

            // The names manager is reloaded because the rounds above may have added workbook and
            // sheet names.
            lanvoraWorkbook.NamesManager.Reload();

            return new OpResult(opResultMessages, true);
        }

        /// <summary>
        /// A row is kept if it has no existence criteria, lists no layouts, or lists the current
        /// layout; a row listing only other layouts is removed.
        /// </summary>
        private List<ModelModificationRow> FilterRowModsBasedOnPeriodLayout(List<ModelModificationRow> remainingRowsToAdd)
        {
            return remainingRowsToAdd
                .Where(r => r.RowExistenceCriteria == null
                    || r.RowExistenceCriteria.ApplicablePeriodLayout.IsNullOrEmpty()
                    || r.RowExistenceCriteria.ApplicablePeriodLayout.Contains(periodLayout))
                .ToList();
        }

        /// <summary>
        /// Recursion ends only through one of the two early returns, so each round must shrink the
        /// pending list or change the workbook.
        /// </summary>
        private void RecursivelyEvaluateExistenceCriteriaAndPlaceRows(List<ModelModificationRow> remainingRowsToPotentiallyAdd,
            List<UserMessage> messagesToAppendTo)
        {
            // evaluate row existence criteria
            var allPassGroups = remainingRowsToPotentiallyAdd.Select(r => new { Row = r, ExistenceCriteriaResult = r.RowExistenceCriteria?.EvaluateExistenceCriteria(lanvoraWorkbook) ?? new RowExistenceCriteriaResult(true) })
                .GroupBy(r => r.ExistenceCriteriaResult.CriteriaPassed).ToList();
            // A row with no existence criteria counts as passed.
            var criteriaFailedRows = allPassGroups.FirstOrDefault(grp => grp.Key == false)?.Select(grp => (grp.Row, grp.ExistenceCriteriaResult.FailureMessage)).ToList()
                ?? new List<(ModelModificationRow Row, string FailureMessage)>();
            var rowsToPotentiallyAdd = allPassGroups.FirstOrDefault(grp => grp.Key == true)?.Select(grp => grp.Row).ToList() ?? new List<ModelModificationRow>();

            // When no row passes, the failures are reported and the rounds end; failed rows are
            // not reported before this point, because a later round may let them pass.
            if (rowsToPotentiallyAdd.Any() == false)
            {
                var row = criteriaFailedRows.Select(r =>
                    new RowNotInsertedDueToExistenceCriteriaAlert(r.Row.Identifier.RowName, r.FailureMessage));
                messagesToAppendTo.AddRange(row);

                return;
            }

            // When every passing row's anchor is absent, no progress is possible, so both failed
            // and passing rows are reported and the rounds end.
            if (AllRowAnchorsDoNotExist(rowsToPotentiallyAdd))
            {
                messagesToAppendTo.AddRange(criteriaFailedRows.Select(r =>
                    new RowNotInsertedDueToExistenceCriteriaAlert(r.Row.Identifier.RowName, r.FailureMessage)));
                var rememberingRows = rowsToPotentiallyAdd.Select(r =>
                    new RowNotPlacedDueToAlert(r.Identifier.RowName, lanvoraWorkbook.Workbook, $"The anchor {r.RowPlacementPosition.AnchorRowName} does not exist and was not added as part of the block."));
                messagesToAppendTo.AddRange(rememberingRows);

                return;
            }

            // Runs before this round's inserts, so it only clears formats of rows whose names
            // already resolve.
            KeepOriginalFormatInRows();

            // add rows that can be added
            var successfullyAddedRows = AddSetOfRows(rowsToPotentiallyAdd, messagesToAppendTo);
            // limit scope of rows to remove
            var rowsToRemoveFromNext = rowsToPotentiallyAdd.Except(successfullyAddedRows);
            // drop the rows that could not be added from the rows to evaluate next
            remainingRowsToPotentiallyAdd = remainingRowsToPotentiallyAdd.Except(rowsToRemoveFromNext).ToList();

            // AddSetOfRows returns only the rows whose anchors are still missing. Rows placed or
            // reported this round are therefore removed, while those rows and the criteria-failed
            // rows stay for the next round.
            RecursivelyEvaluateExistenceCriteriaAndPlaceRows(remainingRowsToPotentiallyAdd, messagesToAppendTo);
        }

        /// <summary>
        /// Covers the whole Rows list, not only pending rows, and nulls the listed format settings
        /// so the later ApplyProperties call gets no value for them.
        /// </summary>
        private void KeepOriginalFormatInRows()
        {
            foreach (var r in Rows.Where(r => lanvoraWorkbook.Workbook.GetRangeByName(r.Identifier.RowName) != null)
                         .Where(r => r.RowPropertiesDefinition?.RowFormatDefinition?.KeepOriginalFormat == true))
            {
                r.RowPropertiesDefinition.RowFormatDefinition.WorkingRangeNumberFormat = null;
                r.RowPropertiesDefinition.RowFormatDefinition.IsBold = null;
                r.RowPropertiesDefinition.RowFormatDefinition.IsItalics = null;
                r.RowPropertiesDefinition.RowFormatDefinition.IsUnderlined = null;
                r.RowPropertiesDefinition.RowFormatDefinition.IsSectionHeader = null;
                r.RowPropertiesDefinition.RowFormatDefinition.HasTopBorder = null;
                r.RowPropertiesDefinition.RowFormatDefinition.HasBottomBorder = null;
                r.RowPropertiesDefinition.RowFormatDefinition.HalveRowHeightOfRowAbove = null;
            }
        }

        /// <summary>
        /// Example: rows named at sheet rows 10 and 11 are contiguous. If the row at 10 has a
        /// bottom border and the one at 11 has no top border set to true, the row at 10 is
        /// reapplied.
        /// </summary>
        private OpResult ReapplyRowFormat(bool absoluteColumnB = false, bool absoluteCommonRows = false)
        {
            var workbook = lanvoraWorkbook.Workbook;
            // Ordering by sheet row number makes neighbours in the list also neighbours on the
            // sheet whenever their row numbers differ by one.
            var sortedRows = Rows.Where(r => r.RowExistsInWorkbook(lanvoraWorkbook)).OrderBy(r => workbook.GetRangeByName(r.Identifier.RowName)!.Row);
            // Zipping the list with itself shifted by one pairs each row with the next; a list of
            // n rows gives n - 1 pairs and none when n is 0 or 1.
            var rowsWhereBorderInsertionRemoved = sortedRows.Zip(sortedRows.Skip(1), (topRow, bottomRow) => (topRow, bottomRow))
                .Aggregate(new List<ModelModificationRow>(), (accum, next) =>
                {
                    var topRow = next.topRow;
                    var bottomRow = next.bottomRow;

                    var topRowRowNum = workbook.GetRangeByName(topRow.Identifier.RowName)!.Row;
                    var bottomRowRowNum = workbook.GetRangeByName(bottomRow.Identifier.RowName)!.Row;

                    var rowsAreContiguous = (bottomRowRowNum - topRowRowNum) == 1;
                    if (rowsAreContiguous 
                        && topRow.RowPropertiesDefinition?.RowFormatDefinition?.HasBottomBorder == true
                        && bottomRow.RowPropertiesDefinition?.RowFormatDefinition?.HasTopBorder != true)
                    {
                        accum.Add(topRow);
                    }

                    return accum;
                });

            var opResult = new OpResult();
            // Reversed so the qualifying rows are reapplied from the lowest on the sheet up to the
            // highest.
            rowsWhereBorderInsertionRemoved.Reverse();
            rowsWhereBorderInsertionRemoved.ForEach(r => opResult.AddOpResult(r.ApplyProperties(standardWorksheet, workingRangeType, absoluteColumnB, absoluteCommonRows)));

            opResult.SetOperationComplete();

            return opResult;
        }

        /// <summary>
        /// Only called with a non-empty list, since All on an empty list would return true.
        /// </summary>
        private bool AllRowAnchorsDoNotExist(List<ModelModificationRow> rowsToAdd)
        {
            return rowsToAdd.All(r => lanvoraWorkbook.Workbook.GetRangeByName(r.RowPlacementPosition.AnchorRowName) == null);
        }

        /// <summary>
        /// Each anchor name maps to its rows grouped by anchor location, and the first anchors are
        /// those that resolve now and are not themselves being inserted or moved.
        /// </summary>
        private List<ModelModificationRow> AddSetOfRows(List<ModelModificationRow> rows, List<UserMessage> messageListAppendTo)
        {
            var rowsToAddGroupedByAnchorNameAndAnchorLocation = rows.GroupBy(r => r.RowPlacementPosition.AnchorRowName)
                .ToDictionary(grp => grp.Key, grp => grp.GroupBy(r => r.RowPlacementPosition.AnchorLocation));

            // Names of rows in this set that will be inserted or moved: rows that do not yet
            // resolve, or rows that exist but have KeepPlaceIfAlreadyExists false.
            var allAnchors = rows
                .Where(r => r.RowPlacementPosition != null && (lanvoraWorkbook.Workbook.GetRangeByName(r.Identifier.RowName) == null || r.RowPlacementPosition.KeepPlaceIfAlreadyExists == false))
                .Select(r => r.Identifier.RowName);

            // Example: row A anchored on X (existing) and B anchored on A (new) give keys X and A;
            // only X resolves, so the start list is [X], and the recursion then places A and next
            // B.
            var anchorsThatExistAtThisStepAndWillNotMove = rowsToAddGroupedByAnchorNameAndAnchorLocation
                .Where(kvp => lanvoraWorkbook.Workbook.GetRangeByName(kvp.Key) != null)
                .Select(kvp => kvp.Key)
                .Except(allAnchors)
                .ToList();

            var successfullyAddedRows = RecursivelyAddRows(rowsToAddGroupedByAnchorNameAndAnchorLocation, anchorsThatExistAtThisStepAndWillNotMove, messageListAppendTo);

            return successfullyAddedRows;
        }

        /// <summary>
        /// Each step places the rows anchored on the current anchors and removes those keys from
        /// the dictionary. The names of the rows just placed become the next anchors, so the
        /// dictionary shrinks until it is empty or no anchors remain.
        /// </summary>
        private List<ModelModificationRow> RecursivelyAddRows(
            Dictionary<string,
            IEnumerable<IGrouping<AnchorType, ModelModificationRow>>> allRowsToAddByAnchorName,
            List<string> anchorsThatExistAtThisStepAndWillNotMove,
            List<UserMessage> messagesToAppendTo
        )
        {
            // An empty dictionary means every anchor group was handled, so nothing is pending.
            if (allRowsToAddByAnchorName.Any() == false) return new();

            // base case - no anchors left to place rows against
            if (anchorsThatExistAtThisStepAndWillNotMove.Any() == false)
            {
                // Remaining keys split by whether the anchor name resolves in the workbook.
                var noValidAnchorRowMods = allRowsToAddByAnchorName
                    .GroupBy(kvp => lanvoraWorkbook.Workbook.GetRangeByName(kvp.Key) == null).ToList();

                // Rows whose anchors still do not exist are returned to the caller and stay
                // pending for the next round.
                var rowsWithMissingAnchors = noValidAnchorRowMods.Where(e => e.Key == true)
                    .SelectMany(e => e.SelectMany(kvp => kvp.Value.SelectMany(r => r))).ToList();

                // Anchors that exist but were never reached are ones being moved by rows that
                // could not be placed, so their rows are reported as circular.
                var rowsWithExistingAnchors = noValidAnchorRowMods.Where(e => e.Key == false)
                    .SelectMany(e => e.SelectMany(kvp => kvp.Value.SelectMany(r => r)))
                    .Select(r => new RowNotPlacedDueToAlert(r.Identifier.RowName, lanvoraWorkbook.Workbook, $"The anchor {r.RowPlacementPosition.AnchorRowName} is circularly referencing another anchor that could not be added."));

                messagesToAppendTo.AddRange(rowsWithExistingAnchors);

                return rowsWithMissingAnchors;
            }

            // recursive step
            // grab next set of rows to add
            var rowsWithParticularAnchorName = anchorsThatExistAtThisStepAndWillNotMove.SelectMany(a =>
            {
                // The anchor is removed after its rows are handled, even if some location groups
                // were skipped for duplicate insertion orders.
                if (allRowsToAddByAnchorName.TryGetValue(a, out var anchorLocationGroups))
                {
                    var rowsAdded = AddRowsWithSameAnchorName(anchorLocationGroups, messagesToAppendTo);
                    allRowsToAddByAnchorName.Remove(a);

                    return rowsAdded;
                }

                return new List<ModelModificationRow>();
            }).ToList();

            // Only rows actually placed are returned by AddRowsWithSameAnchorName, so skipped
            // groups never become anchors.
            var anchorsForNextStep = rowsWithParticularAnchorName.Select(r => r.Identifier.RowName).ToList();

            return RecursivelyAddRows(allRowsToAddByAnchorName, anchorsForNextStep, messagesToAppendTo);
        }

        /// <summary>
        /// Each anchor-location group is handled on its own, so a duplicate in one group does not
        /// block the others.
        /// </summary>
        private List<ModelModificationRow> AddRowsWithSameAnchorName(IEnumerable<IGrouping<AnchorType, ModelModificationRow>> rowGroups, 
            List<UserMessage> messagesToAppendTo)
        {
            var rowsAdded = new List<ModelModificationRow>();
            foreach (var grp in rowGroups)
            {
                // Any InsertionOrder value shared by two or more rows in the group makes the whole
                // group invalid.
                var invalidInsertionOrderRows = grp.GroupBy(r => r.RowPlacementPosition.InsertionOrder)
                    .Where(grp => grp.Count() > 1).ToList();

                if (invalidInsertionOrderRows.Any())
                {
                    // One alert covers every row in the group, while its text names only the rows
                    // with clashing orders.
                    messagesToAppendTo.Add(new RowNotPlacedDueToAlert(grp.Select(r => r.Identifier.RowName),
                        $"The rows {String.Join(", ", invalidInsertionOrderRows.SelectMany(grp => grp.Select(r => r.Identifier.RowName)))} have the same insertion order value."));
                    continue;
                }

                // Rows are placed in ascending InsertionOrder; the lazy Select runs when AddRange
                // enumerates it.
                var addedRows = grp.OrderBy(r => r.RowPlacementPosition.InsertionOrder)
                    .Select(r => AddOrPlaceRow(r));

                rowsAdded.AddRange(addedRows);
            }

            return rowsAdded;
        }

        /// <summary>
        /// Existing rows are moved to their stated position; absent rows are inserted and named,
        /// and the input row is always returned.
        /// </summary>
        private ModelModificationRow AddOrPlaceRow(ModelModificationRow row)
        {
            if (row.RowExistsInWorkbook(lanvoraWorkbook))
            {
                // row already exists, but per instructions -- place it in the right place
                row.RowPlacementPosition.PlaceExistingRow(lanvoraWorkbook.Workbook, row.Identifier.RowName);
            }
            else
            {
                // insert and name the row
                var newRow = row.RowPlacementPosition.AddNewRowInCorrectPlace(lanvoraWorkbook.Workbook);
                // If no range resolves under the name, the new name is local to the sheet;
                // otherwise it is added as a workbook-level name.
                if (lanvoraWorkbook.Workbook.GetRangeByName(row.Identifier.RowName) == null) newRow.Workbook.AddName(row.Identifier.RowName, newRow, isLocalToSheet: true);
                else newRow.Workbook.AddName(row.Identifier.RowName, newRow, isLocalToSheet: false);
            }

            return row;
        }


    }
}
