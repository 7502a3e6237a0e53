/*
 * Wraps a chart. It counts as a pivot chart when it has a pivot source, and its series are
 * gathered from both the visible and the filtered series lists.
 */
namespace Aspose
{
    using System.Collections.Generic;
    using System.Linq;

    using XlInterface;

    public class Chart : IChart<Cells.Charts.Chart>
    {
        public Cells.Charts.Chart Self { get; }

        public Chart(Cells.Charts.Chart chart)
        {
            Self = chart;
        }

        #region IChart Implementation

        public string Name
        {
            get => Self.Name;
            set => Self.Name = value;
        }

        public bool IsPivotChart => Self.PivotSource != null;

        /// <summary>
        /// The list is rebuilt on every get, so adding to or removing from it does not change the
        /// chart.
        /// </summary>
        public IList<IChartSeries> Series
        {
            get
            {
                var series = new List<IChartSeries>();
                var chartSeries = Self.NSeries;
                var filteredChartSeries = Self.FilteredNSeries;

                // Union yields the visible series first, then filtered ones, and drops duplicates
                // by default equality.
                foreach (var seriesData in chartSeries.Union<Cells.Charts.Series>(filteredChartSeries))
                {
                    series.Add(new ChartSeries(seriesData));
                }

                return series;
            }
        }

        #endregion
    }
}
