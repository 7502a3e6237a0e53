/*
 * Reads the company's ticker for each of four data providers from the workbook's defined names,
 * each read on every access. A ticker is null when its name has no value.
 */
using XlInterface;

namespace QuavaNix.LanvoraWorkbookExtensions
{
    /// <summary>
    /// The company's tickers as the model workbook holds them (names MO.Ticker.*).
    /// </summary>
    public class Tickers
    {
        private readonly IWorkbook workbook;

        public Tickers(IWorkbook workbook)
        {
            this.workbook = workbook;
        }

        public virtual string Bloomberg => workbook.GetValueByName("MO.Ticker.Bloomberg")?.ToString();

        public virtual string Thomson => workbook.GetValueByName("MO.Ticker.Thomson")?.ToString();

        public virtual string CapIq => workbook.GetValueByName("MO.Ticker.CapIQ")?.ToString();

        public virtual string FactSet => workbook.GetValueByName("MO.Ticker.FactSet")?.ToString();
    }
}
