/*
 * Wraps a Cells.PageSetup and exposes it through IPageSetup. Most properties read and write
 * straight through to the wrapped object, so a change shows up there at once. Orientation is
 * mapped between the two enum sets. Zoom is range-checked before it reaches the wrapped object.
 * The six header and footer setters each pick section index 0, 1 or 2 and pass the script through
 * unchanged.
 */
using XlInterface;
using XlInterface.Exceptions;

namespace Aspose
{
	public class PageSetup : IPageSetup<Cells.PageSetup>
	{
		/// <summary>
		/// Constant for selecting left section.
		/// </summary>
		private const int LeftSectionIndex = 0;

		/// <summary>
		/// Constant for selecting center section.
		/// </summary>
		private const int CenterSectionIndex = 1;

		/// <summary>
		/// Constant for selecting right section.
		/// </summary>
		private const int RightSectionIndex = 2;

		/// <summary>
		/// Inclusive bounds for Zoom. A value outside them throws before the wrapped object is
		/// touched.
		/// </summary>
		private const int MinZoomScale = 10;
		private const int MaxZoomScale = 400;

        public PageSetup(Cells.PageSetup pageSetup)
        {
            // Keeps the reference as given, with no null check. Every member dereferences it.
            Self = pageSetup;
        }

        public Cells.PageSetup Self { get; }

        public PageOrientation Orientation
		{
			get
			{
				// Any wrapped orientation other than Portrait reads back as Landscape.
				return Self.Orientation.Equals(Cells.PageOrientationType.Portrait) ? PageOrientation.Portrait : PageOrientation.Landscape;
			}

			set
			{
				// Any value other than Portrait is written as Landscape.
				if (value.Equals(PageOrientation.Portrait))
				{
					Self.Orientation = Cells.PageOrientationType.Portrait;
				}
				else
				{
					Self.Orientation = Cells.PageOrientationType.Landscape;
				}
			}
		}

		public double BottomMargin
		{
			get
			{
				return Self.BottomMargin;
			}
			set
			{
				Self.BottomMargin = value;
			}
		}

		public double TopMargin
		{
			get
			{
				return Self.TopMargin;
			}
			set
			{
				Self.TopMargin = value;
			}
		}

		public double RightMargin
		{
			get
			{
				return Self.RightMargin;
			}
			set
			{
				Self.RightMargin = value;
			}
		}

		public double LeftMargin
		{
			get
			{
				return Self.LeftMargin;
			}
			set
			{
				Self.LeftMargin = value;
			}
		}

		public double FooterMargin
		{
			get
			{
				return Self.FooterMargin;
			}
			set
			{
				Self.FooterMargin = value;
			}
		}

		public double HeaderMargin
		{
			get
			{
				return Self.HeaderMargin;
			}
			set
			{
				Self.HeaderMargin = value;
			}
		}

		public string PrintArea
		{
			get
			{
				return Self.PrintArea;
			}
			set
			{
				Self.PrintArea = value;
			}
		}

		public string PrintTitleRows
		{
			get
			{
				return Self.PrintTitleRows;
			}
			set
			{
				Self.PrintTitleRows = value;
			}
		}

		public int FitToPagesWide
		{
			get
			{
				return Self.FitToPagesWide;
			}
			set
			{
				Self.FitToPagesWide = value;
			}
		}

		public int FitToPagesTall
		{
			get
			{
				return Self.FitToPagesTall;
			}
			set
			{
				Self.FitToPagesTall = value;
			}
		}

		public bool IsPercentScale
		{
			get
			{
				return Self.IsPercentScale;
			}
			set
			{
				Self.IsPercentScale = value;
			}
		}

		public int Zoom
		{
			get
			{
				return Self.Zoom;
			}
			set
			{
				// For example, 10 and 400 are accepted, while 9 or 401 throw
				// InvalidZoomScaleException and leave the current zoom unchanged.
				if (value >= MinZoomScale && value <= MaxZoomScale)
				{
					Self.Zoom = value;
				}
				else
				{
					throw new InvalidZoomScaleException("The scaling factor should be between 10 and 400.");
				}
			}
		}

		/// <summary>
		/// Section index 0 is the left part. The center and right setters below use 1 and 2, and
		/// the footer setters follow the same pattern.
		/// </summary>
		public void SetLeftHeader(string headerScript)
		{
			Self.SetHeader(LeftSectionIndex, headerScript);
		}

		public void SetCenterHeader(string headerScript)
		{
			Self.SetHeader(CenterSectionIndex, headerScript);
		}

		public void SetRightHeader(string headerScript)
		{
			Self.SetHeader(RightSectionIndex, headerScript);
		}

		public void SetLeftFooter(string footerScript)
		{
			Self.SetFooter(LeftSectionIndex, footerScript);
		}

		public void SetCenterFooter(string footerScript)
		{
			Self.SetFooter(CenterSectionIndex, footerScript);
		}

		public void SetRightFooter(string footerScript)
		{
			Self.SetFooter(RightSectionIndex, footerScript);
		}
	}
}
