// Stands in for Aspose.Cells.PageSetup: a ClosedXML worksheet's page setup (margins in centimetres, as Aspose).
namespace Aspose.Cells
{
    using System.Linq;
    using System.Text.RegularExpressions;
    using ClosedXML.Excel;

    public class PageSetup
    {
        private const double CmPerInch = 2.54;
        private readonly IXLPageSetup x;

        internal PageSetup(IXLPageSetup pageSetup)
        {
            x = pageSetup;
        }

        public PageOrientationType Orientation
        {
            get => x.PageOrientation == XLPageOrientation.Landscape ? PageOrientationType.Landscape : PageOrientationType.Portrait;
            set => x.PageOrientation = value == PageOrientationType.Landscape ? XLPageOrientation.Landscape : XLPageOrientation.Portrait;
        }

        public double TopMargin { get => x.Margins.Top * CmPerInch; set => x.Margins.Top = value / CmPerInch; }

        public double BottomMargin { get => x.Margins.Bottom * CmPerInch; set => x.Margins.Bottom = value / CmPerInch; }

        public double LeftMargin { get => x.Margins.Left * CmPerInch; set => x.Margins.Left = value / CmPerInch; }

        public double RightMargin { get => x.Margins.Right * CmPerInch; set => x.Margins.Right = value / CmPerInch; }

        public double HeaderMargin { get => x.Margins.Header * CmPerInch; set => x.Margins.Header = value / CmPerInch; }

        public double FooterMargin { get => x.Margins.Footer * CmPerInch; set => x.Margins.Footer = value / CmPerInch; }

        public string PrintArea
        {
            get => x.PrintAreas.FirstOrDefault()?.RangeAddress.ToString();
            set
            {
                x.PrintAreas.Clear();
                if (!string.IsNullOrEmpty(value))
                {
                    x.PrintAreas.Add(value);
                }
            }
        }

        public string PrintTitleRows
        {
            get => x.FirstRowToRepeatAtTop > 0 ? "$" + x.FirstRowToRepeatAtTop + ":$" + x.LastRowToRepeatAtTop : null;
            set
            {
                var rows = Regex.Match(value ?? string.Empty, @"\$?(\d+):\$?(\d+)");
                if (rows.Success)
                {
                    x.SetRowsToRepeatAtTop(int.Parse(rows.Groups[1].Value), int.Parse(rows.Groups[2].Value));
                }
            }
        }

        public int FitToPagesWide { get => x.PagesWide; set => x.FitToPages(value, x.PagesTall); }

        public int FitToPagesTall { get => x.PagesTall; set => x.FitToPages(x.PagesWide, value); }

        public bool IsPercentScale
        {
            get => x.PagesWide == 0 && x.PagesTall == 0;
            // Setting false does nothing in this stub. In Aspose.Cells, false hands the scaling
            // over to FitToPagesWide and FitToPagesTall.
            set
            {
                if (value) x.AdjustTo(x.Scale > 0 ? x.Scale : 100);
            }
        }

        public int Zoom { get => x.Scale; set => x.AdjustTo(value); }

        /// <summary>Sets a header section (0 left, 1 centre, 2 right).</summary>
        public void SetHeader(int section, string headerScript) => Set(x.Header, section, headerScript);

        public void SetFooter(int section, string footerScript) => Set(x.Footer, section, footerScript);

        private static void Set(IXLHeaderFooter headerFooter, int section, string script)
        {
            var part = section == 0 ? headerFooter.Left : section == 1 ? headerFooter.Center : headerFooter.Right;
            part.Clear();
            part.AddText(script ?? string.Empty);
        }
    }

    public enum PageOrientationType
    {
        Landscape = 0,
        Portrait = 1,
    }
}
