/*
 * Bundles one cell border's position, line weight or style, and color into a mutable object; the
 * constructor sets all three properties, and each can be replaced afterward.
 */
using XlInterface;

namespace SourceFileAttribution.Constructs
{
	public class CellBorderInfo
	{
		public CellBorderInfo(BorderIndex borderIndex, LineWeightStyle borderLineStyle, System.Drawing.Color borderColor)
		{
			BorderIndex = borderIndex;
			BorderLineStyle = borderLineStyle;
			BorderColor = borderColor;
		}

		public XlInterface.BorderIndex BorderIndex { get; set; }

		public XlInterface.LineWeightStyle BorderLineStyle { get; set; }

		public System.Drawing.Color BorderColor { get; set; }
	}
}
