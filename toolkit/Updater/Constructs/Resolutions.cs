/*
 * Collects cell resolutions keyed by CellIndex, keeping at most one per index and ignoring cells
 * in transition periods. It then applies every stored resolution in one pass and turns them into
 * debug snapshots. The factory is only held and exposed here; this class never calls it.
 */
using System;
using System.Collections.Generic;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CellResolutions;
using WorkbookDiffer.Constructs;
using Updater.Utilities;
using Updater.CustomWorkbookDiffer.Constructs;

namespace Updater.Constructs
{
    public class Resolutions
    {
        public CellResolutionFactory ResolutionFactory { get; }
        private Dictionary<CellIndex, CellResolution> WorkbookResolutions { get; }
        private List<DebugCellResolution> DebugResolutions { get; }

        public Resolutions(CellResolutionFactory resolutionFactory)
        {
            ResolutionFactory = resolutionFactory;
            WorkbookResolutions = new Dictionary<CellIndex, CellResolution>();
            DebugResolutions = new List<DebugCellResolution>();
        }

        /// <summary>
        /// Gets the <see cref="CellResolution"/> at the specified index.
        /// </summary>
        /// <param name="index">Index.</param>
        public CellResolution this[CellIndex index]
        {
            get
            {
                // Checking Contains first turns a missing index into a KeyNotFoundException whose
                // message names that index.
                if (Contains(index))
                {
                    return WorkbookResolutions[index];
                }

                throw new KeyNotFoundException($"Cannot find the key {index}");
            }
        }

        public void Add(CellResolution resolution)
        {
            // A resolution whose column is a transition Period is dropped without notice; a column
            // that is not a Period always passes this check.
            if (resolution.CellIndex.Column is QuavaNix.ColumnManagement.Construct.Period p && p.IsTransition)
                return;
            // A second resolution for the same index replaces the first, so the last one added
            // wins.
            if (Contains(resolution.CellIndex))
            {
                WorkbookResolutions[resolution.CellIndex] = resolution;
                return;
            }

            WorkbookResolutions.Add(resolution.CellIndex, resolution);
        }

        public bool Contains(CellIndex index)
        {
            return WorkbookResolutions.ContainsKey(index);
        }

        public void SetAllResolutions(UpdaterWorkbookContainer workbookContainer, RowNamesMapper rowNamesMapper, CustomWorkbookDetectedChanges customChanges)
        {
            // Each stored resolution is set with the same container, row-name mapper and detected
            // custom changes.
            foreach (CellResolution r in WorkbookResolutions.Values)
            {
                r.SetResolution(workbookContainer, rowNamesMapper, customChanges);
            }
        }

        /// <summary>
        /// Returns a list of DebugCellResolutions for the running Mod, using the input MainExtrapolator
        /// main to create the UpdaterCells.
        /// </summary>
        /// <returns>The debug resolutions.</returns>
        /// <param name="main">The main MainExtrapolator.</param>
        public List<DebugCellResolution> CreateDebugResolutions(MainExtrapolator main)
        {
            // copy all of the cell resolution into an easily-readable format for debugging purposes.
            foreach (CellIndex i in WorkbookResolutions.Keys)
            {
                // The list lives on this object, so each call adds another snapshot of each
                // resolution after whatever earlier calls added.
                DebugResolutions.Add(new DebugCellResolution(WorkbookResolutions[i], main));
            }

            // The caller receives the stored list itself, not a copy.
            return DebugResolutions;
        }
    }
}
