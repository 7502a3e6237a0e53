// Part of the Excel stand-in: Microsoft.Office.Interop.Excel.Names and Name, the defined names of a workbook,
// scoped to the workbook or to one sheet ("Sheet1!Name"), with Excel's rules for adding and finding them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public class NamesClass : Names
    {
        /// <summary>
        /// Only ASCII letters are accepted and the length is not checked, while Excel also allows
        /// other letters and rejects names over 255 characters.
        /// </summary>
        private static readonly Regex ValidName = new Regex(@"^[A-Za-z_\\][A-Za-z0-9_.\\]*$");
        private static readonly Regex CellLike = new Regex(@"^([A-Za-z]{1,3}\d+|[RrCc]\d*|[Rr]\d*[Cc]\d*)$");
        private readonly WorkbookClass _book;
        private readonly WorksheetClass _sheet;

        /// <summary>All names of the workbook, or (with a sheet) those scoped to that sheet.</summary>
        public NamesClass(WorkbookClass book, WorksheetClass sheet)
        {
            _book = book;
            _sheet = sheet;
        }

        private List<NameClass> Mine => _book.NameList.Where(n => _sheet == null || n.Scope == _sheet).ToList();

        public int Count => Mine.Count;

        public Name Item(object Index = null, object IndexLocal = null, object RefersTo = null)
        {
            var key = Indexed<object>.IsMissing(Index) ? IndexLocal : Index;
            if (key is int i)
            {
                return i >= 1 && i <= Count ? Mine[i - 1] : throw A1.Error("No name number " + i);
            }
            var text = key?.ToString() ?? "";
            return Mine.FirstOrDefault(n => string.Equals(n.Name, text, StringComparison.OrdinalIgnoreCase))
                   ?? (_sheet != null ? Mine.FirstOrDefault(n => string.Equals(n.LocalName, text, StringComparison.OrdinalIgnoreCase)) : null)
                   ?? throw A1.Error("No name " + text);
        }

        /// <summary>Adds the name, or points an existing one of the same scope at RefersTo (a Range, or a formula).</summary>
        public Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null,
            object Category = null, object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null,
            object RefersToR1C1 = null, object RefersToR1C1Local = null)
        {
            var (sheetName, local) = A1.SplitSheet((Name ?? NameLocal)?.ToString() ?? "");
            var scope = sheetName == null
                ? _sheet
                : _book.SheetList.FirstOrDefault(s => string.Equals(s.Name, sheetName, StringComparison.OrdinalIgnoreCase)) ?? throw A1.Error("No sheet " + sheetName);
            if (!ValidName.IsMatch(local) || CellLike.IsMatch(local))
            {
                throw A1.Error("The name is not valid: " + local);
            }
            var refersTo = Indexed<object>.IsMissing(RefersTo) ? RefersToLocal : RefersTo;
            string formula = refersTo switch
            {
                RangeClass range => "=" + A1.QuoteSheet(range.Sheet.Name) + "!" + range.Address[true, true],
                string s => s.StartsWith("=") ? s : "=" + s,
                null => throw A1.Error("RefersTo is missing."),
                _ => "=" + Convert.ToString(refersTo, System.Globalization.CultureInfo.InvariantCulture)
            };
            var name = _book.NameList.FirstOrDefault(n => n.Scope == scope && string.Equals(n.LocalName, local, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                name = new NameClass(_book, scope, local);
                _book.NameList.Add(name);
            }
            name.RefersTo = formula;
            name.Visible = !(Visible is false);
            _book.Saved = false;
            return name;
        }

        public IEnumerator GetEnumerator() => Mine.GetEnumerator();
    }

    public class NameClass : Name
    {
        private readonly WorkbookClass _book;

        public NameClass(WorkbookClass book, WorksheetClass scope, string localName)
        {
            _book = book;
            Scope = scope;
            LocalName = localName;
        }

        internal WorksheetClass Scope { get; }
        internal string LocalName { get; private set; }

        public dynamic Parent => (object)Scope ?? _book;

        public string Name
        {
            get => Scope == null ? LocalName : A1.QuoteSheet(Scope.Name) + "!" + LocalName;
            set
            {
                var local = A1.SplitSheet(value).rest;
                if (_book.NameList.Any(n => n != this && n.Scope == Scope && string.Equals(n.LocalName, local, StringComparison.OrdinalIgnoreCase)))
                {
                    throw A1.Error("The name already exists: " + local);
                }
                LocalName = local;
            }
        }

        public string NameLocal { get => Name; set => Name = value; }

        public dynamic RefersTo { get; set; }

        /// <summary>The range the name refers to; Excel's error when it refers to a constant or formula.</summary>
        public Range RefersToRange
        {
            get
            {
                var text = ((string)RefersTo ?? "").TrimStart('=');
                var sheet = Scope ?? _book.SheetList.FirstOrDefault();
                // Only text that names a sheet is resolved here.
                return (A1.SplitSheet(text).sheet != null ? sheet?.Resolve(text) : null) ?? throw A1.Error("The name does not refer to a range.");
            }
        }

        public bool Visible { get; set; } = true;

        public void Delete()
        {
            _book.NameList.Remove(this);
            _book.Saved = false;
        }
    }
}
