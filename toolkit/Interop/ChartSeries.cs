/*
 * Wraps an Excel chart series and turns its Values and XValues into text. Setters hand strings to
 * Excel as they are.
 */
using System;
using System.Globalization;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using XlInterface;

namespace Interop
{
    public class ChartSeries : IChartSeries<Excel.Series>, IChartSeries
    {
        public ChartSeries(Excel.Series series)
        {
            Self = series;
        }

        public Excel.Series Self { get; }

        /// <summary>
        /// Arrays become an array-constant string: an array of 1 and a"b gives ={1,"a""b"}, with
        /// strings quoted and inner quotes doubled. Other values are converted with the invariant
        /// culture, so 1.5 stays "1.5" under any locale. Strings pass through unchanged.
        /// </summary>
        private static string AsText(object data)
        {
            if (data is Array array)
                return "={" + string.Join(",", array.Cast<object>().Select(v => v is string s ? "\"" + s.Replace("\"", "\"\"") + "\"" : Convert.ToString(v, CultureInfo.InvariantCulture))) + "}";
            return data as string ?? Convert.ToString(data, CultureInfo.InvariantCulture);
        }

        public string Values
        {
            get
            {
                return AsText((object)Self.Values);
            }
            set
            {
                // The string is passed to Excel unchanged, so Excel rather than this class
                // interprets it.
                Self.Values = value;
            }
        }
        public string XValues
        {
            get
            {
                return AsText((object)Self.XValues);
            }
            set
            {
                Self.XValues = value;
            }
        }
        public bool IsFiltered
        {
            get
            {
                return Self.IsFiltered;
            }
            set
            {
                Self.IsFiltered = value;
            }
        }
    }
}
