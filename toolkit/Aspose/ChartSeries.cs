/*
 * Wraps a chart series. It passes the values range, the category range strings and the filtered
 * flag through to the underlying series with no conversion, so whatever format the library uses
 * for these strings is what callers see and must supply.
 */
namespace Aspose
{
    using XlInterface;

    public class ChartSeries : IChartSeries<Cells.Charts.Series>
    {
        public Cells.Charts.Series Self { get; }

        public ChartSeries(Cells.Charts.Series series)
        {
            Self = series;
        }

        #region IChartSeries Implementation

        public string Values
        {
            get => Self.Values;
            set => Self.Values = value;
        }

        public string XValues
        {
            get => Self.XValues;
            set => Self.XValues = value;
        }

        public bool IsFiltered
        {
            get => Self.IsFiltered;
            set => Self.IsFiltered = value;
        }

        #endregion
    }
}
