/*
 * Wraps a chart collection, exposing its count and a lazily wrapped sequence of its charts.
 */
namespace Aspose
{
    using System.Collections.Generic;
    using System.Linq;

    using XlInterface;

    public class ChartCollection : IChartCollection<Cells.Charts.ChartCollection>
    {
        public Cells.Charts.ChartCollection Self { get; }

        public ChartCollection(Cells.Charts.ChartCollection chartCollection)
        {
            Self = chartCollection;
        }

        #region IChartCollection Implementation

        public int Count => Self.Count;

        /// <summary>
        /// OfType skips elements that are not charts. The query is deferred, so each enumeration
        /// creates fresh Chart wrappers.
        /// </summary>
        public IEnumerable<IChart> Charts => Self.OfType<Cells.Charts.Chart>().Select(c => new Chart(c));

        #endregion
    }
}
