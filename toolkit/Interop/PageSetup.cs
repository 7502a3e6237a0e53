/*
 * Wraps an Excel page setup and exposes it in library types. Margins are read and written in
 * centimetres, converted through the owning Excel application's CentimetersToPoints. Excel's
 * convention of storing false in FitToPagesWide, FitToPagesTall and Zoom to mean "not set" is
 * translated to and from plain ints and bools. Setting IsPercentScale to true restores a 100%
 * zoom, and Zoom rejects values outside 10 to 400 before touching Excel. Header and footer texts
 * are passed through unchanged.
 */
using Microsoft.Office.Interop.Excel;
using XlInterface;
using XlInterface.Exceptions;

namespace Interop
{
    internal class PageSetup : IPageSetup<Microsoft.Office.Interop.Excel.PageSetup>
    {
        private const int DefaultZoomValue = 100;
        private const int MinZoomScale = 10;
        private const int MaxZoomScale = 400;
        /// <summary>
        /// Captured once in the constructor so that every margin conversion uses the same
        /// application object.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application application;

        public PageSetup(Microsoft.Office.Interop.Excel.PageSetup pageSetup)
        {
            application  = pageSetup.Application;
            Self = pageSetup;
        }

        public Microsoft.Office.Interop.Excel.PageSetup Self { get; }

        public PageOrientation Orientation
        {
            // Any orientation other than landscape is reported as portrait.
            get => Self.Orientation.Equals(XlPageOrientation.xlLandscape) ? 
                PageOrientation.Landscape : 
                PageOrientation.Portrait;
            set
            {
                if (value.Equals(PageOrientation.Landscape))
                {
                    Self.Orientation = XlPageOrientation.xlLandscape;
                }
                else
                {
                    Self.Orientation = XlPageOrientation.xlPortrait;
                }
            }
        }

        public double BottomMargin
        {
            get => PointsToCentimeters(Self.BottomMargin);
            set => Self.BottomMargin = application.CentimetersToPoints(value);
        }

        public double TopMargin
        {
            get => PointsToCentimeters(Self.TopMargin);
            set => Self.TopMargin = application.CentimetersToPoints(value);
        }

        public double RightMargin
        {
            get => PointsToCentimeters(Self.RightMargin);
            set => Self.RightMargin = application.CentimetersToPoints(value);
        }

        public double LeftMargin
        {
            get => PointsToCentimeters(Self.LeftMargin);
            set => Self.LeftMargin = application.CentimetersToPoints(value);
        }

        public double FooterMargin
        {
            get => PointsToCentimeters(Self.FooterMargin);
            set => Self.FooterMargin = application.CentimetersToPoints(value);
        }

        public double HeaderMargin
        {
            get => PointsToCentimeters(Self.HeaderMargin);
            set => Self.HeaderMargin = application.CentimetersToPoints(value);
        }

        public string PrintArea
        {
            get => Self.PrintArea;
            set => Self.PrintArea = value;
        }

        public string PrintTitleRows
        {
            get => Self.PrintTitleRows;
            set => Self.PrintTitleRows = value;
        }

        public int FitToPagesWide
        {
            // Excel stores false here when the page count is not fixed, and that case is reported
            // as 0.
            get => Self.FitToPagesWide is int ? Self.FitToPagesWide : 0;
            set
            {
                // Zero is written as false so that Excel leaves the width unconstrained instead of
                // receiving a page count of 0.
                if (value == 0)
                {
                    Self.FitToPagesWide = false;
                }
                else
                {
                    Self.FitToPagesWide = value;
                }
            }
        }

        public int FitToPagesTall
        {
            get => Self.FitToPagesTall is int ? Self.FitToPagesTall : 0;
            set
            {
                // As with FitToPagesWide, zero clears the constraint by writing false.
                if (value == 0)
                {
                    Self.FitToPagesTall = false;
                }
                else
                {
                    Self.FitToPagesTall = value;
                }
            }
        }

        public bool IsPercentScale
        {
            // Zoom holds an int while percent scaling is active, and false while fit-to-pages
            // scaling is used instead.
            get => Self.Zoom is int ? true : false;
            set
            {
                if (value == false)
                {
                    // Writing false switches Excel to the FitToPagesWide and FitToPagesTall
                    // settings.
                    Self.Zoom = false;
                }
                else
                {
                    Self.Zoom = DefaultZoomValue;
                }
            }
        }

        public int Zoom
        {
            // When Zoom is false, the default of 100 is returned, so callers always receive a
            // usable percentage.
            get => Self.Zoom is int ? Self.Zoom : DefaultZoomValue;
            set
            {
                // Bounds are inclusive, so both 10 and 400 are accepted, while 9 or 401 throw
                // without changing the page setup.
                if (!(value >= MinZoomScale && value <= MaxZoomScale))
                {
                    throw new InvalidZoomScaleException("The scaling factor should be between 10 and 400.");
                }
                Self.Zoom = value;
            }
        }

        public void SetLeftHeader(string headerScript)
        {
            Self.LeftHeader = headerScript;
        }

        public void SetCenterHeader(string headerScript)
        {
            Self.CenterHeader = headerScript;
        }

        public void SetRightHeader(string headerScript)
        {
            Self.RightHeader = headerScript;
        }

        public void SetLeftFooter(string footerScript)
        {
            Self.LeftFooter = footerScript;
        }

        public void SetCenterFooter(string footerScript)
        {
            Self.CenterFooter = footerScript;
        }

        public void SetRightFooter(string footerScript)
        {
            Self.RightFooter = footerScript;
        }

        private double PointsToCentimeters(double points)
        {
            // Divides by the number of points in one centimetre. For example, 72 points (one inch)
            // divided by about 28.35 gives about 2.54 cm.
            return points / application.CentimetersToPoints(1);
        }
    }
}
