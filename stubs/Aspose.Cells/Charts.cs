// Stands in for Aspose.Cells.Charts: charts and their series, kept in memory only (ClosedXML can't hold charts).
namespace Aspose.Cells.Charts
{
    using System.Collections;
    using System.Collections.Generic;

    public class Chart
    {
        public string Name { get; set; }

        public string PivotSource { get; set; }

        public SeriesCollection NSeries { get; } = new SeriesCollection();

        public SeriesCollection FilteredNSeries { get; } = new SeriesCollection();
    }

    public class ChartCollection : IEnumerable<Chart>
    {
        /// <summary>
        /// Nothing adds to this list, so the collection stays empty, unlike Aspose.Cells, which
        /// lists the sheet's charts.
        /// </summary>
        private readonly List<Chart> charts = new List<Chart>();

        public int Count => charts.Count;

        public Chart this[int index] => charts[index];

        public IEnumerator<Chart> GetEnumerator() => charts.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Series
    {
        public string Values { get; set; }

        public string XValues { get; set; }

        public bool IsFiltered { get; set; }
    }

    public class SeriesCollection : List<Series>
    {
    }
}
