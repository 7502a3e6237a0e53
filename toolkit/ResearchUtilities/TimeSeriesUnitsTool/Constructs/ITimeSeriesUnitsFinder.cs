/*
 * Finds the unit of a time series row, and where it came from, using the row names.
 */
using QuavaNix.NamesManagement;
using XlInterface;

namespace ResearchUtilities.TimeSeriesUnitsTool.Constructs
{
    public interface ITimeSeriesUnitsFinder
    {
        UnitMetadataForRow GetUnitDataForRow(IRange timeSeriesRow, RowNames rowNames);
    }
}
