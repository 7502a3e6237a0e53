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

        public string Values
        {
            get
            {
                return Self.Values;
            }
            set
            {
                Self.Values = value;
            }
        }
        public string XValues
        {
            get
            {
                return Self.XValues;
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
