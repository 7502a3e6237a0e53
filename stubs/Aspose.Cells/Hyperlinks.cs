// Stands in for Aspose.Cells.Hyperlink and HyperlinkCollection: a ClosedXML worksheet's cell hyperlinks.
namespace Aspose.Cells
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using ClosedXML.Excel;

    public class Hyperlink
    {
        private readonly XLHyperlink x;

        internal Hyperlink(XLHyperlink hyperlink)
        {
            x = hyperlink;
        }

        public CellArea Area => CellArea.CreateCellArea(x.Cell.Address.RowNumber - 1, x.Cell.Address.ColumnNumber - 1,
            x.Cell.Address.RowNumber - 1, x.Cell.Address.ColumnNumber - 1);

        public string Address => x.IsExternal ? x.ExternalAddress?.OriginalString : x.InternalAddress;

        public string ScreenTip => x.Tooltip;

        public void Delete() => x.Cell.Worksheet.Hyperlinks.Delete(x);
    }

    public class HyperlinkCollection : IEnumerable<Hyperlink>
    {
        private readonly Worksheet sheet;

        internal HyperlinkCollection(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        private List<Hyperlink> All => sheet.X.Hyperlinks.Select(h => new Hyperlink(h)).ToList();

        public int Count => All.Count;

        public Hyperlink this[int index] => All[index];

        public Hyperlink Find(Predicate<Hyperlink> match) => All.Find(match);

        public List<Hyperlink> FindAll(Predicate<Hyperlink> match) => All.FindAll(match);

        /// <summary>Links the cells from the first to the last cell named to the address.</summary>
        public int Add(string startCellName, string endCellName, string address, string textToDisplay, string screenTip)
        {
            // Each cell gets its own link here, so a block adds several entries and the index
            // returned is the last one's. Aspose.Cells adds one hyperlink whose Area spans the
            // block.
            foreach (var cell in sheet.X.Range(startCellName + ":" + endCellName).Cells())
            {
                var link = Uri.TryCreate(address, UriKind.Absolute, out var uri) ? new XLHyperlink(uri, screenTip) : new XLHyperlink(address, screenTip);
                cell.SetHyperlink(link);
                if (textToDisplay != null)
                {
                    cell.Value = textToDisplay;
                }
            }
            return Count - 1;
        }

        public IEnumerator<Hyperlink> GetEnumerator() => All.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
