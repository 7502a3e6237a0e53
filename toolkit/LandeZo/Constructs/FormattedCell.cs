using System.Drawing;

namespace LandeZo.Constructs
{
    /// <summary>
    /// A cell whose interior was changed, with the colour it had before.
    /// </summary>
    public class FormattedCell
    {
        public string Address { get; }
        public int Row { get; }
        public int Column { get; }
        /// <summary>
        /// Colour the interior had before the change, kept so the cell's original look can be put
        /// back.
        /// </summary>
        public Color InteriorColor { get; }
        public string WorksheetName { get; }

        public FormattedCell(string address, int row, int column, Color interiorColor, string worksheetName)
        {
            Address = address;
            Row = row;
            Column = column;
            InteriorColor = interiorColor;
            WorksheetName = worksheetName;
        }
    }
}
