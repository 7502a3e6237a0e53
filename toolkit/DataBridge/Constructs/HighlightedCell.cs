/*
 * Holds one highlighted worksheet cell: its address, row and column numbers, fill colour and
 * worksheet name. All five values are set through the constructor and stay publicly settable
 * afterwards.
 */
#region

using System.Drawing;

#endregion

namespace DataBridge.Constructs
{
    public class HighlightedCell
    {
        public string Address { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public Color InteriorColor { get; set; }
        public string WorksheetName { get; set; }

        public HighlightedCell(string address, int row, int column, Color interiorColor, string worksheetName)
        {
            this.Address = address;
            this.Row = row;
            this.Column = column;
            this.InteriorColor = interiorColor;
            this.WorksheetName = worksheetName;
        }
    }
}
