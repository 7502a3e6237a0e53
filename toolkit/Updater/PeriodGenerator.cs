/*
 * Restores the row order of a customized worksheet in the result worksheet of an update. It
 * handles the Model sheet and, when the custom workbook has one, the Drivers sheet. Named rows
 * become doubly linked nodes, where Anchor is the named row above and Next the one below. Custom
 * rows are flagged, and standard rows are flagged as repositioned by comparing their custom
 * anchors with the original sheet. The main walk then decides, for each custom node, whether its
 * row in the result must move under its anchor, and pulls rows new to the update along behind
 * repositioned standard rows. Moves are queued in the static rowNamesToBeGrouped and
 * destinationStartRowIndex, which MoveRowToNewAnchor fills and MoveGroupAndClear empties by
 * cutting and inserting one contiguous block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using XlInterface;

namespace Updater
{
    /// <summary>
    /// Linked entry for one named row: Anchor is the named row directly above and Next the one
    /// directly below, in the sheet the list was built from.
    /// </summary>
    class RowPositioningNode
    {
        public RowPositioningNode()
        {
            Anchor = null;
            Next = null;
            RowName = null;
        }

        // some nodes will be anonymous and only act as anchors for the following nodes
        public RowPositioningNode Anchor { get; set; }
        public RowPositioningNode Next { get; set; }
        public string RowName { get; set; }
        public bool IsCustomRow { get; set; }
        public bool IsRepositioned { get; set; }

        /// <summary>
        /// Joins the neighbours to each other; the node keeps its own Anchor and Next, so the main
        /// loop can still step to Next after deleting it.
        /// </summary>
        public void Delete()
        {
            if (Anchor != null)
            {
                Anchor.Next = Next;
            }

            if (Next != null)
            {
                Next.Anchor = Anchor;
            }
        }
    }

    static class RowPositioningPreserver
    {
        /// <summary>
        /// Names of rows queued to move together. MoveGroupAndClear cuts Count rows starting at the
        /// first name's row, so the names must be contiguous in the sheet.
        /// </summary>
        static List<string> rowNamesToBeGrouped = new List<string>();
        /// <summary>
        /// Anchor row index recorded when the current group started; the block is inserted just
        /// below it.
        /// </summary>
        static int destinationStartRowIndex = 0;
        /// <summary>
        /// Custom, original and result worksheet triples, rebuilt on each call.
        /// </summary>
        static IList<(QuavaNix.Construct.SpecialStandardWorksheet, QuavaNix.Construct.SpecialStandardWorksheet, QuavaNix.Construct.SpecialStandardWorksheet)> worksheetsToPreserveRows = new List<(QuavaNix.Construct.SpecialStandardWorksheet, QuavaNix.Construct.SpecialStandardWorksheet, QuavaNix.Construct.SpecialStandardWorksheet)>();

        /// <summary>
        /// Returns how many rows the main walk found out of place and queued; rows pulled along by
        /// AnchorNewRows are not counted.
        /// </summary>
        public static int PreserveRowPositioning(Constructs.UpdaterWorkbooks.UpdaterWorkbookContainer workbookContainer, Serilog.ILogger logger)
        {
            worksheetsToPreserveRows.Clear();
            worksheetsToPreserveRows.Add((workbookContainer.CustomWorkbook.Model, workbookContainer.OriginalWorkbook.Model, workbookContainer.ResultWorkbook.Model));
            if (workbookContainer.CustomWorkbook.WorksheetNames.Contains(workbookContainer.CustomWorkbook.Drivers.Name))
            {
                worksheetsToPreserveRows.Add((workbookContainer.CustomWorkbook.Drivers, workbookContainer.OriginalWorkbook.Drivers, workbookContainer.ResultWorkbook.Drivers));
            }

            int cellsMoved = 0;
            foreach ((var customSheet, var originalSheet, var resultSheet) in worksheetsToPreserveRows)
            {
                try
                {
                    var customRows = Constructs.UpdaterWorkbooks.UpdaterWorkbook.GetWorksheetWorkingRangeRows(customSheet);
                    var originalRows = Constructs.UpdaterWorkbooks.UpdaterWorkbook.GetWorksheetWorkingRangeRows(originalSheet);
                    var originalNodes = CreateRowNodeList(originalSheet, originalRows);
                    var currentCustomNode = CreateRowPositioningLinkedListV2(customSheet, customRows, originalNodes);

                    // An unnamed head means the custom sheet had no named rows; the count so far
                    // is returned and no later sheet is processed.
                    if (currentCustomNode.RowName == null)
                    {
                        return cellsMoved;
                    }

                    int firstIterableRow = customRows.First().Row; // row that is after the driver heading
                    var resultRows = Constructs.UpdaterWorkbooks.UpdaterWorkbook.GetWorksheetWorkingRangeRows(resultSheet);
                    var resultNodes = CreateRowNodeList(resultSheet, resultRows);

                    int newAnchorRowIndex = 0;
                    RowPositioningNode lastCustomNode = null;

                    while (currentCustomNode != null) // the nameless closing node was already removed
                    {
                        lastCustomNode = currentCustomNode;
                        // Both lookups are by row name: the original node is needed for unlinking,
                        // and the result range for the row's current position.
                        var matchingRow = originalNodes.FirstOrDefault(r => r.RowName == currentCustomNode.RowName);
                        var rowInResult = resultSheet.Worksheet.Workbook.GetRangeByName(currentCustomNode.RowName);
                        // A row whose name is gone from the result, or now lies on another sheet,
                        // is unlinked from both lists so its neighbours anchor to each other.
                        if (rowInResult == null || !rowInResult.Worksheet.Name.Equals(customSheet.Name))
                        {
                            currentCustomNode.Delete();
                            currentCustomNode = currentCustomNode.Next;
                            matchingRow?.Delete();
                            continue;
                        }
                        else
                        {
                            // this is a row name
                            if (!currentCustomNode.IsRepositioned && !currentCustomNode.IsCustomRow)
                            {
                                // A standard row still in its original relative place ends any
                                // pending group, so the queued rows are moved now.
                                MoveGroupAndClear(resultSheet, currentCustomNode, ref newAnchorRowIndex);
                                currentCustomNode = currentCustomNode.Next;
                                continue;
                            }

                            // The index is the anchor's row, and moves insert at index + 1.
                            // Example: anchor at row 12 gives 12, so insertion is at 13; with no
                            // anchor and firstIterableRow 3 the index is 2, so insertion is at row
                            // 3.
                            newAnchorRowIndex = currentCustomNode.Anchor == null ? firstIterableRow - 1 : resultSheet.Worksheet.Workbook.GetRangeByName(currentCustomNode.Anchor.RowName).Row; // just below the anchored row

                            // Before a repositioned standard row is placed, rows that exist in the
                            // result but not in the custom workbook and followed the same anchor
                            // are placed at the target, and this node is re-anchored to them.
                            if (!currentCustomNode.IsCustomRow)
                            {
                                var newRows = resultNodes.Where(r => customSheet.Worksheet.Workbook.GetRangeByName(r.RowName) == null).ToList();
                                AnchorNewRows(resultSheet, ref newAnchorRowIndex, currentCustomNode, newRows);
                            }

                            // cellsMoved counts rows queued here, which may be moved later as part
                            // of a group.
                            if (!CheckIfRowIsAlreadyAnchoredInResult(currentCustomNode, rowInResult, firstIterableRow, resultSheet))
                            {
                                MoveRowToNewAnchor(resultSheet, rowInResult, ref newAnchorRowIndex, currentCustomNode);
                                cellsMoved++;
                            }

                            currentCustomNode = currentCustomNode.Next;
                        }
                    }
                    // Flushes the last group so no queued rows carry over to the next sheet.
                    if (lastCustomNode != null)
                    {
                        MoveGroupAndClear(resultSheet, lastCustomNode, ref newAnchorRowIndex);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure logs and ends the whole run; rows already moved stay moved.
                    logger.Error($"PreserveCustomRowPositioning faild on sheet {customSheet.Name}: {ex.Demystify().ToString()}");
                    return cellsMoved;
                }
            }

            return cellsMoved;
        }

        /// <summary>
        /// True when the row above rowInResult carries the name of the node's anchor, or, for a
        /// node without an anchor, when the row is the first iterable row. It still reports false
        /// if the anchor is queued in the pending group, because that block is about to move.
        /// </summary>
        static bool CheckIfRowIsAlreadyAnchoredInResult(RowPositioningNode currentNode, IRange rowInResult, int firstIterableRow, QuavaNix.Construct.SpecialStandardWorksheet resultWorksheet)
        {
            var rowInResultAnchor = resultWorksheet.WorksheetNamesManager.GetRowNamesByRow(rowInResult.Row - 1)?.CompanySpecific?.Identifier;
            var excelAndResultRowAnchored = currentNode.Anchor?.RowName == (rowInResult.Row == firstIterableRow ? null : rowInResultAnchor);
            var ifCurrentRowIsIntendedToBeMoved = rowNamesToBeGrouped.Any(row => row == currentNode.Anchor?.RowName);
            if (excelAndResultRowAnchored && !ifCurrentRowIsIntendedToBeMoved)
            {
                return true;
            }

            return false;
        }

        //put node on linked list with it's custom anchor - not sure of this naming
        static RowPositioningNode CreateRowPositioningLinkedListV2(QuavaNix.Construct.SpecialStandardWorksheet customWorksheet, IEnumerable<IRange> rows, List<RowPositioningNode> originalRowNodes)
        {
            var anchorNode = new RowPositioningNode();
            var anchorDictionary = new Dictionary<string, string>();
            var currentNode = anchorNode;
            var customNodes = new List<RowPositioningNode>();

            foreach (var row in rows)
            {
                var rowName = customWorksheet.WorksheetNamesManager.GetRowNamesByRow(row.Row)?.CompanySpecific?.Identifier;
                var originalRowNode = originalRowNodes.FirstOrDefault(r => r.RowName == rowName);

                if (!string.IsNullOrWhiteSpace(rowName))
                {
                    // Names without the z_ or MO_ prefix mark custom rows; a repeated such name
                    // makes Dictionary.Add throw, which the caller logs before stopping.
                    if (!rowName.StartsWith("z_") && !rowName.StartsWith("MO_"))
                    {
                        anchorDictionary.Add(rowName, currentNode.Anchor?.RowName);
                        currentNode.IsCustomRow = true;
                    }
                    // Rows are visited top down, so the anchor's IsRepositioned and IsCustomRow
                    // are already final when this row's flag is computed.
                    currentNode.RowName = rowName;
                    // we should check for repositioning on conversion from dictionary to node, as this is the only point where we have
                    // the original lists, and custom list
                    currentNode.IsRepositioned = CheckIfRowIsRepositioned(currentNode, originalRowNode, customNodes);
                    currentNode.Next = new RowPositioningNode();
                    currentNode.Next.Anchor = currentNode;
                    customNodes.Add(currentNode);
                    currentNode = currentNode.Next;
                }
            }
            currentNode.Delete();
            return anchorNode;
        }

        /// <summary>
        /// Finds the new row whose anchor in the result matches the current node's anchor, then
        /// follows the result chain while it stays in newRows, queuing each row and making it the
        /// current node's anchor. Example: in result order A, N1, N2, B with N1 and N2 new and
        /// anchor A, N1 then N2 are queued, and the node ends up anchored to N2.
        /// </summary>
        static void AnchorNewRows(QuavaNix.Construct.SpecialStandardWorksheet worksheet, ref int newAnchorRowIndex, RowPositioningNode currentCustomNode, List<RowPositioningNode> newRows)
        {
            var newRow = newRows.FirstOrDefault(r => r.Anchor?.RowName == currentCustomNode.Anchor?.RowName);
            if (newRow == null) return;

            while (newRow != null && newRows.Contains(newRow))
            {
                var rowInResult = worksheet.Worksheet.Workbook.GetRangeByName(newRow.RowName);
                MoveRowToNewAnchor(worksheet, rowInResult, ref newAnchorRowIndex, newRow);
                currentCustomNode.Anchor = newRow;
                newRow = newRow.Next;
            }
        }


        /// <summary>
        /// Compares anchors between the custom and original sheets, looking past custom and
        /// repositioned rows to the nearest standard row that stayed put. Example: original A, B
        /// and custom A, X, B with X custom; B's anchor X leads up to A, which matches B's original
        /// anchor A, so B is not repositioned.
        /// </summary>
        static bool CheckIfRowIsRepositioned(RowPositioningNode row, RowPositioningNode originalRowNode, List<RowPositioningNode> customNodes)
        {
            // row has an anchor
            if (row.Anchor != null)
            {
                // orginal row is sticky at the top, 
                if (originalRowNode?.Anchor == null && row.Anchor.IsRepositioned)
                {
                    return false;
                }
                // if new anchor isn't repositioned, if the anchors match up, return false, else...
                if (!row.Anchor.IsRepositioned)
                {
                    if (row.Anchor.RowName == originalRowNode?.Anchor?.RowName)
                    {
                        return false;
                    }
                }
                // there's something to check against, so we check the lineage of the anchor
                if (originalRowNode != null)
                {
                    // Starts as the direct anchor and is replaced by the nearest unmoved standard
                    // ancestor when the direct anchor is custom or repositioned; running out of
                    // ancestors first counts as repositioned.
                    var originalAnchorName = row.Anchor.RowName;
                    var divergentOriginalLineageAnchorName = originalRowNode.Anchor?.RowName;
                    if (row.Anchor.IsRepositioned || row.Anchor.IsCustomRow)
                    {
                        while (true)
                        {
                            if (row.Anchor == null)
                            {
                                return true;
                            }
                            else if (!row.Anchor.IsRepositioned && !row.Anchor.IsCustomRow)
                            {
                                originalAnchorName = row.Anchor.RowName;
                                break;
                            }
                            // Only the local reference walks up; the nodes themselves are not
                            // changed.
                            row = row.Anchor;
                        }
                    }
                    if (divergentOriginalLineageAnchorName == originalAnchorName)
                    {
                        return false;
                    }
                    return true;
                }
            }
            // there is no anchor to check, so if the original state is not null, then the row has been moved and should go back to a null state
            else
            {
                // The top custom row had a row above it in the original, so it has moved to the
                // top.
                if (originalRowNode?.Anchor != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Queues sourceRow to go just below newAnchorRowIndex instead of moving it at once. A row
        /// directly below a queued anchor extends the group; any other row flushes the pending
        /// group first and then starts a new one.
        /// </summary>
        static void MoveRowToNewAnchor(QuavaNix.Construct.StandardWorksheet worksheet, IRange sourceRow, ref int newAnchorRowIndex, RowPositioningNode sourceNode)
        {
            // The row currently at index + 1 is the insertion point.
            var newAnchorRowName = worksheet.WorksheetNamesManager.GetRowNamesByRow(newAnchorRowIndex + 1)?.CompanySpecific?.Identifier;
            var newAnchorRow = worksheet.Worksheet.Workbook.GetRangeByName(newAnchorRowName).EntireRow;
            // if group is partially processed, and anchor rows are already contigous don't move the individuals in the group
            if (rowNamesToBeGrouped.Count() == 0 && sourceRow.Row == newAnchorRow.Row)
            {
                return;
            }
            if (sourceNode.Anchor != null)
            {
                // If the row no longer sits right below its anchor, the pending block can't be
                // extended contiguously, so it is flushed; this also refreshes newAnchorRowIndex.
                int oldAnchorIntendedRow = worksheet.Worksheet.Workbook.GetRangeByName(sourceNode.Anchor.RowName).Row;
                // check to see if the anchor row is different from the start of the group
                // if so, force group to move even if the current row is continuous
                if (sourceRow.Row != oldAnchorIntendedRow + 1)
                {
                    MoveGroupAndClear(worksheet, sourceNode, ref newAnchorRowIndex);
                }
            }

            if (rowNamesToBeGrouped.Count > 0)
            {
                if (rowNamesToBeGrouped.Any(row => row.Equals(sourceNode.Anchor.RowName))) // if the current row is in the same group, just permit itself to be added again
                {
                    rowNamesToBeGrouped.Add(sourceNode.RowName);
                    return;
                }
                MoveGroupAndClear(worksheet, sourceNode, ref newAnchorRowIndex);
            }

            rowNamesToBeGrouped.Add(sourceNode.RowName);
            // The destination is fixed when a group starts, and later members follow in the same
            // block.
            destinationStartRowIndex = newAnchorRowIndex;
        }

        /// <summary>
        /// Moves the queued rows as one block: Count rows from the first group name's row are cut
        /// and inserted above the row now at destinationStartRowIndex + 1. Example: group X, Y at
        /// rows 10 and 11 with destination 4 cuts rows 10:11 and lands them at rows 5 and 6.
        /// </summary>
        static void MoveGroupAndClear(QuavaNix.Construct.StandardWorksheet worksheet, RowPositioningNode sourceNode, ref int newAnchorRowIndex)
        {
            if (rowNamesToBeGrouped.Count() == 0)
            {
                return;
            }
            string newAnchorRowName = worksheet.WorksheetNamesManager.GetRowNamesByRow(destinationStartRowIndex + 1)?.CompanySpecific?.Identifier;
            var newAnchorRow = worksheet.Worksheet.Workbook.GetRangeByName(newAnchorRowName).EntireRow;
            var firstRowInGroup = worksheet.Worksheet.Workbook.GetRangeByName(rowNamesToBeGrouped.First());
            var rowRange = worksheet.Worksheet.Workbook.GetRangeByAddress($"{worksheet.Name}!{firstRowInGroup.Row}:{firstRowInGroup.Row + rowNamesToBeGrouped.Count - 1}");
            rowRange.Cut(newAnchorRow, CutPasteDirection.InsertShiftBelow);
            // Names are reloaded because the cut shifted rows, and every later lookup by name
            // depends on current positions.
            worksheet.WorksheetNamesManager.NamesManger.Reload();
            rowNamesToBeGrouped.Clear();
            destinationStartRowIndex = 0;
            // The caller's index becomes the anchor's row after the move.
            newAnchorRowIndex = worksheet.Worksheet.Workbook.GetRangeByName(sourceNode.Anchor.RowName).Row;
        }

        /// <summary>
        /// Links named rows the same way as the custom list but without flags, and returns every
        /// named node in sheet order; a sheet with no named rows gives an empty list.
        /// </summary>
        static List<RowPositioningNode> CreateRowNodeList(QuavaNix.Construct.StandardWorksheet worksheet, IEnumerable<IRange> enumerableRows)
        {
            var anchorNode = new RowPositioningNode();
            var nodes = new List<RowPositioningNode>();
            var currentNode = anchorNode;
            foreach (var row in enumerableRows)
            {
                var rowName = worksheet.WorksheetNamesManager.GetRowNamesByRow(row.Row)?.CompanySpecific?.Identifier;
                if (!string.IsNullOrWhiteSpace(rowName))
                {
                    currentNode.RowName = rowName;
                    currentNode.Next = new RowPositioningNode();
                    currentNode.Next.Anchor = currentNode;
                    nodes.Add(currentNode);
                    currentNode = currentNode.Next;
                }
            }
            currentNode.Delete();
            return nodes;
        }
    }
}
