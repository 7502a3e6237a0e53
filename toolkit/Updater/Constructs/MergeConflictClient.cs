/*
 * Turns merge conflicts into cell resolutions. GetChoices gets one choice per conflict, either the
 * fixed automatic choice or the GUI's answers, and CreateResolution builds each resolution while
 * updating the counters. The counters are never reset, so they add up over every call made on one
 * client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Updater.CellResolutions;
using Updater.Constructs.UpdaterIndexedCells;

namespace Updater.Constructs
{
    /// <summary>
    /// Resolves merge conflicts into cell resolutions, by the automatic choice of the options or,
    /// when there is none, by asking the conflict resolution GUI. Counts the conflicts and the choices.
    /// </summary>
    public class MergeConflictClient
    {
        private readonly CellResolutionFactory resolutionFactory;
        private readonly IConflictResolutionGui conflictResolutionGui;
        private readonly MergeConflictChoice autoConflictResolutionChoice;

        /// <summary>
        /// Equals the sum of the two decision counts, because CreateResolution increments one of
        /// them each time it runs.
        /// </summary>
        public int MergeConflictCount { get; private set; }
        public int MergeConflictNewDecisionCount { get; private set; }
        public int MergeConflictCustomDecisionCount { get; private set; }

        public MergeConflictClient(CellResolutionFactory resolutionFactory, IConflictResolutionGui conflictResolutionGui,
            MergeConflictChoice autoConflictResolutionChoice)
        {
            this.resolutionFactory = resolutionFactory;
            this.conflictResolutionGui = conflictResolutionGui;
            this.autoConflictResolutionChoice = autoConflictResolutionChoice;
        }

        public CellResolution ResolveConflict(ConflictCell conflictCell, OriginalIndexedCell originalIndexedCell)
        {
            // Wraps a single conflict in a list; the original cell is passed in explicitly rather
            // than taken from the conflict.
            return CreateResolution(conflictCell, originalIndexedCell, GetChoices(new List<ConflictCell> { conflictCell }).Single());
        }

        public List<CellResolution> ResolveRowConflicts(List<ConflictCell> conflicts)
        {
            var choices = GetChoices(conflicts);
            // Choices are matched to conflicts by index. For example, three conflicts with GUI
            // answers [UseMyChange, UseLanvoraChange, UseMyChange] raise MergeConflictCount by 3,
            // the custom count by 2 and the new count by 1.
            return conflicts.Select((conflict, i) => CreateResolution(conflict, conflict.OriginalIndexedCell, choices[i])).ToList();
        }

        private IList<MergeConflictChoice> GetChoices(List<ConflictCell> conflicts)
        {
            // Any choice other than None skips the GUI, and every conflict gets that same choice.
            if (autoConflictResolutionChoice != MergeConflictChoice.None)
            {
                return conflicts.Select(c => autoConflictResolutionChoice).ToList();
            }

            var choices = conflictResolutionGui.ResolveConflicts(conflicts.Cast<IConflictCell>().ToList());
            // Only a full answer with one real choice per conflict is accepted. A null list, a
            // wrong count or any None cancels the whole batch with OperationCanceledException, and
            // no counter changes.
            if (choices == null || choices.Count != conflicts.Count || choices.Contains(MergeConflictChoice.None))
            {
                throw new OperationCanceledException("The merge conflicts were not resolved.");
            }

            return choices;
        }

        private CellResolution CreateResolution(ConflictCell conflict, OriginalIndexedCell originalIndexedCell, MergeConflictChoice choice)
        {
            MergeConflictCount++;
            UpdaterIndexedCell source;
            // Any choice other than UseMyChange takes the new workbook's cell, so it counts as a
            // new decision.
            if (choice == MergeConflictChoice.UseMyChange)
            {
                MergeConflictCustomDecisionCount++;
                source = conflict.CustomIndexedCell;
            }
            else
            {
                MergeConflictNewDecisionCount++;
                source = conflict.NewIndexedCell;
            }

            // The chosen cell goes in as the source, both sides are passed along as well, and the
            // resolution is marked as a conflict.
            return resolutionFactory.Create(conflict.TargetIndexedCell, source, originalIndexedCell,
                conflict.CustomIndexedCell, conflict.NewIndexedCell, isConflict: true);
        }
    }
}
