/*
 * Builds, once and on demand, an array mapping each Model row number to its unit metadata. It
 * reads column 1 of every working row and asks the supplied ITimeSeriesUnitsFinder for each
 * non-empty, non-header row, passing the row's Model names.
 */
using System;

using GardaNia;
using QuavaNix;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.Construct;
using QuavaNix.NamesManagement;
using MdsRequests;
using MdsRequests.MdsPricing;
using MdsRequests.MdsTimeSeriesDefaultUnitStrings;
using MdsRequests.MdsTimeSeriesDefaultUnitStrings.Constructs;
using MdsRequests.MdsUnits;
using Newtonsoft.Json.Linq;
using ResearchUtilities.TimeSeriesUnitsTool.Constructs;
using XlInterface;

namespace ResearchUtilities.TimeSeriesUnitsTool
{
    public class ModelUnitExtractor : IModelUnitsExtractor
    {
        private readonly Lazy<ModelUnitsMap> lazyModelUnitsMap;
        public ITimeSeriesUnitsFinder UnitsFinder { get; }
        public ModelUnitsMap ModelUnitsMap => lazyModelUnitsMap.Value;
        private LanvoraWorkbook LanvoraWorkbook { get; }

        public ModelUnitExtractor(LanvoraWorkbook lanvoraWorkbook, ITimeSeriesUnitsFinder timeSeriesUnitsFinder)
        {
            LanvoraWorkbook = lanvoraWorkbook;
            UnitsFinder = timeSeriesUnitsFinder;
            // Lazy defers the row scan and finder calls until ModelUnitsMap is first read. With
            // the default thread-safety mode the fill runs once.
            lazyModelUnitsMap = new Lazy<ModelUnitsMap>(FillModelUnitsMap);
        }

        private ModelUnitsMap FillModelUnitsMap()
        {
            IRange modelWorkingRange = LanvoraWorkbook.Model.GetEntireWorkingRange();
            int startingWorkingRangeRow = LanvoraWorkbook.Model.FirstWorkingRangeRowNumber;
            int lastWorkingRangeRow = LanvoraWorkbook.Model.GetLastWorkingRow().Row;

            // Sized so the row number is the index: a last working row of 120 gives 121 slots, and
            // slots before the first working row stay null.
            ModelUnitsMap modelUnitsMap = new ModelUnitsMap(lastWorkingRangeRow + 1);

            // Without a finder every slot stays null, though the map is still sized.
            if (UnitsFinder == null)
                return modelUnitsMap;

            for (int i = startingWorkingRangeRow; i <= lastWorkingRangeRow; i++)
            {
                IRange currentCell = modelWorkingRange.ChangeRows(i).ChangeColumns(1);
                // A cell is a header only when both its interior and font colours match the header
                // defaults. Empty cells are skipped too, leaving null entries.
                if (currentCell.Value != null && !CellIsHeader(currentCell))
                {
                    modelUnitsMap.UnitStringObjects[i] = UnitsFinder.GetUnitDataForRow(currentCell, LanvoraWorkbook.NamesManager.GetModelRowNamesByRow(currentCell.Row));
                }
            }

            return modelUnitsMap;
        }

        private static bool CellIsHeader(IRange cell) => 
            cell.InteriorColor.ToArgb() == ColorLibrary.LanvoraDefaultInterior.Header.ToArgb() && 
                cell.FontColor.ToArgb() == ColorLibrary.LanvoraDefaultFont.Header.ToArgb();
    }
}
