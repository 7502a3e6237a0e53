// Stands in for Aspose.Cells.WorksheetCollection: the sheets of a workbook (ClosedXML worksheets), the workbook's
// defined names, document properties, threaded-comment authors and external links.
namespace Aspose.Cells
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Aspose.Cells.Properties;

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly List<Worksheet> sheets;

        internal WorksheetCollection(Workbook workbook)
        {
            Workbook = workbook;
            sheets = workbook.X.Worksheets.OrderBy(ws => ws.Position).Select(ws => new Worksheet(workbook, ws)).ToList();
            Names = new NameCollection(workbook);
            BuiltInDocumentProperties = new BuiltInDocumentPropertyCollection(workbook.X);
            CustomDocumentProperties = new CustomDocumentPropertyCollection(workbook.X);
        }

        internal Workbook Workbook { get; }

        public int Count => sheets.Count;

        public Worksheet this[int index] => Ordered[index];

        public Worksheet this[string name] =>
            sheets.FirstOrDefault(ws => string.Equals(ws.Name, name, StringComparison.OrdinalIgnoreCase));

        public NameCollection Names { get; }

        public BuiltInDocumentPropertyCollection BuiltInDocumentProperties { get; }

        public CustomDocumentPropertyCollection CustomDocumentProperties { get; }

        /// <summary>
        /// This collection starts empty and is never filled from the workbook in this stub, while
        /// Aspose.Cells loads the threaded-comment authors stored in the file.
        /// </summary>
        public ThreadedCommentAuthorCollection ThreadedCommentAuthors { get; } = new ThreadedCommentAuthorCollection();

        public ExternalLinkCollection ExternalLinks => new ExternalLinkCollection(Workbook.ExternalLinks);

        public int ActiveSheetIndex
        {
            get => Math.Max(0, Ordered.FindIndex(ws => ws.X.TabActive));
            set
            {
                Ordered.ForEach(ws => ws.X.TabActive = false);
                Ordered[value].X.SetTabActive();
            }
        }

        internal List<Worksheet> Ordered => sheets.OrderBy(ws => ws.X.Position).ToList();

        public Worksheet Add(string sheetName)
        {
            var sheet = new Worksheet(Workbook, Workbook.X.AddWorksheet(sheetName));
            sheets.Add(sheet);
            return sheet;
        }

        public int Add()
        {
            var sheet = new Worksheet(Workbook, Workbook.X.AddWorksheet());
            sheets.Add(sheet);
            return Ordered.IndexOf(sheet);
        }

        public void RemoveAt(int index)
        {
            var sheet = Ordered[index];
            sheet.X.Delete();
            sheets.Remove(sheet);
        }

        public void RemoveAt(string name)
        {
            RemoveAt(Ordered.IndexOf(this[name]));
        }

        public Range GetRangeByName(string rangeName)
        {
            var name = Names[rangeName];
            var areas = name?.GetReferredAreas(false);
            if (areas == null || areas.Length != 1 || areas[0].IsExternalLink || this[areas[0].SheetName] == null)
            {
                return null;
            }

            var area = areas[0];
            return this[area.SheetName].Cells.CreateRange(area.StartRow, area.StartColumn,
                area.EndRow - area.StartRow + 1, area.EndColumn - area.StartColumn + 1);
        }

        public IEnumerator<Worksheet> GetEnumerator() => Ordered.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Stands in for Aspose.Cells.ExternalLinkCollection.</summary>
    public class ExternalLinkCollection : IEnumerable<ExternalLink>
    {
        private readonly List<ExternalLink> links;

        internal ExternalLinkCollection(List<ExternalLink> links)
        {
            this.links = links;
        }

        public int Count => links.Count;

        public ExternalLink this[int index] => links[index];

        public void RemoveAt(int index) => links.RemoveAt(index);

        public void Clear() => links.Clear();

        public IEnumerator<ExternalLink> GetEnumerator() => links.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
