/*
 * Exposes a units finder and the model's resulting units map.
 */
using ResearchUtilities.TimeSeriesUnitsTool.Constructs;

namespace ResearchUtilities.TimeSeriesUnitsTool
{
    public interface IModelUnitsExtractor
    {
        ITimeSeriesUnitsFinder UnitsFinder { get; }

        ModelUnitsMap ModelUnitsMap { get; }
    }
}
