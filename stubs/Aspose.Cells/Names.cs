// Stands in for Aspose.Cells.Name and NameCollection: the defined names of a ClosedXML workbook, workbook-scoped
// and sheet-scoped (SheetIndex 0 for the workbook, else the sheet's index + 1).
namespace Aspose.Cells
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using ClosedXML.Excel;

    public class Name
    {
        private readonly Workbook workbook;

        internal Name(Workbook workbook, IXLDefinedName name, Worksheet sheet)
        {
            this.workbook = workbook;
            X = name;
            Sheet = sheet;
        }

        internal IXLDefinedName X { get; }

        internal Worksheet Sheet { get; }

        public string Text
        {
            get => X.Name;
            set => X.Name = value;
        }

        public string FullText => Sheet == null ? X.Name : Quoted(Sheet.Name) + "!" + X.Name;

        public int SheetIndex => Sheet == null ? 0 : Sheet.Index + 1;

        /// <summary>The name's formula with its leading '=', sheet names quoted only where they must be.</summary>
        public string RefersTo
        {
            get => X.RefersTo == null ? null : "=" + Regex.Replace(X.RefersTo, @"'([A-Za-z_][\w.]*)'!", m =>
                CellsHelper.NeedQuoteInFormula(m.Groups[1].Value) ? m.Value : m.Groups[1].Value + "!");
            set => X.RefersTo = value != null && value.StartsWith("=") ? value.Substring(1) : value;
        }

        public bool IsVisible
        {
            get => X.Visible;
            set => X.Visible = value;
        }

        public ReferredArea[] GetReferredAreas(bool recalculate)
        {
            var own = Sheet?.Name ?? workbook.Worksheets[workbook.Worksheets.ActiveSheetIndex].Name;
            return References.Parse(X.RefersTo, own).ToArray();
        }

        internal static string Quoted(string sheetName) =>
            CellsHelper.NeedQuoteInFormula(sheetName) ? "'" + sheetName.Replace("'", "''") + "'" : sheetName;
    }

    public class NameCollection : IEnumerable<Name>
    {
        private readonly Workbook workbook;

        internal NameCollection(Workbook workbook)
        {
            this.workbook = workbook;
        }

        private List<Name> All =>
            workbook.X.DefinedNames.Select(n => new Name(workbook, n, null))
                .Concat(workbook.Worksheets.SelectMany(ws => ws.X.DefinedNames.Select(n => new Name(workbook, n, ws))))
                .ToList();

        public int Count => All.Count;

        public Name this[int index] => All[index];

        /// <summary>The name with this text ("name" or "Sheet!name"); null when there is none.</summary>
        public Name this[string text]
        {
            get
            {
                var bang = text.LastIndexOf('!');
                var sheet = bang < 0 ? null : workbook.Worksheets[text.Substring(0, bang).Trim('\'').Replace("''", "'")];
                var names = bang < 0 ? workbook.X.DefinedNames : sheet?.X.DefinedNames;
                return names != null && names.TryGetValue(text.Substring(bang + 1), out var name) ? new Name(workbook, name, sheet) : null;
            }
        }

        /// <summary>Adds a name ("name" or "Sheet!name") referring to an empty text, returns its index.</summary>
        public int Add(string text)
        {
            var bang = text.LastIndexOf('!');
            if (bang < 0)
            {
                workbook.X.DefinedNames.Add(text, "\"\"");
            }
            else
            {
                var sheet = workbook.Worksheets[text.Substring(0, bang).Trim('\'').Replace("''", "'")]
                            ?? throw new CellsException("No worksheet for the name " + text);
                sheet.X.DefinedNames.Add(text.Substring(bang + 1), "\"\"");
            }
            return All.FindIndex(n => Matches(n, text));
        }

        public void Remove(string text)
        {
            this[text]?.X.Delete();
        }

        public void RemoveAt(int index)
        {
            All[index].X.Delete();
        }

        private static bool Matches(Name name, string text)
        {
            var bang = text.LastIndexOf('!');
            if (bang < 0)
            {
                return name.Sheet == null && string.Equals(name.Text, text, StringComparison.OrdinalIgnoreCase);
            }
            return name.Sheet != null &&
                   string.Equals(name.Sheet.Name, text.Substring(0, bang).Trim('\'').Replace("''", "'"), StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(name.Text, text.Substring(bang + 1), StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerator<Name> GetEnumerator() => All.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
