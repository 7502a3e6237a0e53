/*
 * Wraps an Excel chart and exposes its name, whether it is a pivot chart, and its series as
 * IChartSeries wrappers. Every read goes to the COM chart, and nothing is cached.
 */
using System.Collections;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;
using XlInterface;

namespace Interop
{
    public class Chart : IChart<Excel.Chart>, IChart
    {

        public Chart(Excel.Chart chart)
        {
            Self = chart;
        }

        public Excel.Chart Self { get; }

        public string Name
        {
            get
            {
                return Self.Name;
            }
            set
            {
                Self.Name = value;
            }
        }

        /// <summary>
        /// A chart counts as a pivot chart exactly when Excel reports pivot fields on it.
        /// </summary>
        public bool IsPivotChart => Self.HasPivotFields;

        /// <summary>
        /// SeriesCollection() returns a plain object, so both shapes are handled: a single Series
        /// becomes a one-item list, and a collection is enumerated. Any other result gives an empty
        /// list. A fresh list is built on every read.
        /// </summary>
        public IList<IChartSeries> Series
        {
            get
            {
                var seriesList = new List<IChartSeries>();
                var seriesCollection = Self.SeriesCollection();
                if (seriesCollection is Excel.Series)
                {
                    seriesList.Add(new ChartSeries(seriesCollection));
                }
                else if (seriesCollection is Excel.SeriesCollection)
                {
                    foreach (Excel.Series series in (Excel.SeriesCollection)seriesCollection)
                    {
                        seriesList.Add(new ChartSeries(series));
                    }
                }
                return seriesList;
            }
        }
    }
}
