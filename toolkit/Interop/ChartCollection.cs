/*
 * Wraps a sheet's ChartObjects collection, giving its count and a sequence of Chart wrappers, one
 * per embedded chart object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using XlInterface;

namespace Interop
{
    public class ChartCollection : IChartCollection<Excel.ChartObjects>, IChartCollection
    {
        public ChartCollection(Excel.ChartObjects chartObjects)
        {
            Self = chartObjects;
        }

        public Excel.ChartObjects Self { get; }
        public int Count => Self.Count;
        /// <summary>
        /// The sequence is lazy: each enumeration filters to ChartObject items and makes new Chart
        /// wrappers.
        /// </summary>
        public IEnumerable<IChart> Charts => ((IEnumerable)Self).OfType<Excel.ChartObject>().Select(c => new Chart(c.Chart));
    }
}
