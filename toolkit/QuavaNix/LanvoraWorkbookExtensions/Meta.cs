/*
 * Reads model meta values from defined names in a workbook. Each property reads its name again on
 * every access, with no caching, and returns null when the name has no value. MrqColumnNumber is
 * the one exception: it throws when its value is not a number. The subyear prefix passed in
 * decides SubyearType, and Tickers is created on first use and then kept.
 */
using System;
using GardaNia;
using QuavaNix.Exceptions;
using XlInterface;

namespace QuavaNix.LanvoraWorkbookExtensions
{
    /// <summary>
    /// The model's meta information, read from the workbook's defined names: AA.CSIN, AA.ModelVersion, MO.CompanyName,
    /// MO.MRFP and MO.MRFPColumnNumber (the most recent fiscal period and its column), MO.TradeCurrency, MO.ReportCurrency, MO.Ticker.*.
    /// </summary>
    public class Meta
    {
        private readonly IWorkbook workbook;
        /// <summary>
        /// The subyear prefix is used only by SubyearType.
        /// </summary>
        private readonly string subYearType;
        private Tickers tickers;

        public Meta(IWorkbook workbook, string subYearType)
        {
            // A null workbook fails here rather than on the first property read.
            this.workbook = workbook ?? throw new ArgumentNullException(nameof(workbook));
            this.subYearType = subYearType;
        }

        public virtual string Csin => GetString(LanvoraNames.WorkbookMeta.Csin);

        public virtual string ModelVersion => GetString(LanvoraNames.WorkbookMeta.ModelVersion);

        public virtual string CompanyName => GetString("MO.CompanyName");

        public virtual string TradeCurrency => GetString("MO.TradeCurrency");

        public virtual string ReportCurrency => GetString("MO.ReportCurrency");

        public virtual string MrqPeriod => GetString("MO.MRFP");

        public virtual int MrqColumnNumber
        {
            get
            {
                // A missing name gives null, TryParse fails on it, and the getter throws.
                var value = GetString("MO.MRFPColumnNumber");
                // The value is parsed with the current culture as a double, since a cell value can
                // come back as a decimal.
                if (!double.TryParse(value, out double columnNumber))
                {
                    throw new NoMetaAvailableException(ExceptionHelper.NoMetaAvailableExceptionCode, ExceptionHelper.ErrorTitles[ExceptionHelper.NoMetaAvailableExceptionCode],
                        $"The workbook has no valid most recent fiscal period column number (MO.MRFPColumnNumber: '{value}').", null);
                }

                // The cast truncates, so 12.0 gives 12 and 12.7 also gives 12.
                return (int)columnNumber;
            }
        }

        /// <summary>
        /// Only "Q" or "H" gives a type; any other prefix gives null.
        /// </summary>
        public virtual SubyearType SubyearType => SubyearTypes.FromPrefix(subYearType);

        public virtual Tickers Tickers => tickers ?? (tickers = new Tickers(workbook));

        private string GetString(string name) => workbook.GetValueByName(name)?.ToString();
    }
}
