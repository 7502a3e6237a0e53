// Part of the Excel stand-in: reads a workbook file into a WorkbookClass and writes one back, through ClosedXML
// (cells' values and formulas, number formats, fonts, fills, comments, hidden rows/columns, sheets' visibility and
// tab colours, defined names, document properties; read: the active sheet and its selected cell) and the package's
// custom XML parts.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;

namespace Microsoft.Office.Interop.Excel
{
    public static class XlsxFile
    {
        public static void Load(WorkbookClass book, string path)
        {
            string savedSheet;
            IXLAddress savedCell;
            using (var xl = new XLWorkbook(path))
            {
                // as Excel, the workbook opens on the sheet and cell it was saved with
                var saved = xl.Worksheets.FirstOrDefault(w => w.TabActive && w.Visibility == XLWorksheetVisibility.Visible);
                (savedSheet, savedCell) = (saved?.Name, saved?.ActiveCell?.Address);
                foreach (var ws in xl.Worksheets)
                {
                    var sheet = book.AddSheet(ws.Name);
                    sheet.Visible = ws.Visibility switch
                    {
                        XLWorksheetVisibility.Hidden => XlSheetVisibility.xlSheetHidden,
                        XLWorksheetVisibility.VeryHidden => XlSheetVisibility.xlSheetVeryHidden,
                        _ => XlSheetVisibility.xlSheetVisible
                    };
                    if (ws.TabColor is { ColorType: XLColorType.Color } tab)
                    {
                        sheet.Tab.Color = (double)ColorTranslator.ToOle(tab.Color);
                    }
                    foreach (var c in ws.CellsUsed(XLCellsUsedOptions.All))
                    {
                        var data = sheet.GetOrAdd(c.Address.RowNumber, c.Address.ColumnNumber);
                        if (c.HasFormula)
                        {
                            data.Formula = "=" + c.FormulaA1;
                        }
                        data.Value = Read(c.HasFormula ? c.CachedValue : c.Value);
                        data.NumberFormat = string.IsNullOrEmpty(c.Style.NumberFormat.Format) ? "General" : c.Style.NumberFormat.Format;
                        data.Font.Bold = c.Style.Font.Bold;
                        data.Font.Italic = c.Style.Font.Italic;
                        data.Font.Size = c.Style.Font.FontSize;
                        data.Font.Name = c.Style.Font.FontName;
                        if (c.Style.Font.FontColor.ColorType == XLColorType.Color)
                        {
                            data.Font.Color = ColorTranslator.ToOle(c.Style.Font.FontColor.Color);
                        }
                        if (c.Style.Fill.PatternType != XLFillPatternValues.None && c.Style.Fill.BackgroundColor.ColorType == XLColorType.Color)
                        {
                            data.FillColor = ColorTranslator.ToOle(c.Style.Fill.BackgroundColor.Color);
                        }
                        if (c.HasComment)
                        {
                            var cell = data;
                            data.Comment = new CommentClass(book.App, c.GetComment().Text, () => cell.Comment = null);
                        }
                    }
                    foreach (var row in ws.RowsUsed(XLCellsUsedOptions.All).Where(r => r.IsHidden))
                    {
                        sheet.HiddenRows.Add(row.RowNumber());
                    }
                    foreach (var column in ws.ColumnsUsed(XLCellsUsedOptions.All).Where(col => col.IsHidden))
                    {
                        sheet.HiddenColumns.Add(column.ColumnNumber());
                    }
                }
                foreach (var ws in xl.Worksheets)
                {
                    var sheet = book.SheetList.First(s => s.Name == ws.Name);
                    foreach (var name in ws.DefinedNames)
                    {
                        book.NameList.Add(new NameClass(book, sheet, name.Name) { RefersTo = "=" + name.RefersTo, Visible = name.Visible });
                    }
                }
                foreach (var name in xl.DefinedNames)
                {
                    book.NameList.Add(new NameClass(book, null, name.Name) { RefersTo = "=" + name.RefersTo, Visible = name.Visible });
                }
                var p = xl.Properties;
                foreach (var (key, value) in new[] { ("Title", p.Title), ("Subject", p.Subject), ("Author", p.Author), ("Keywords", p.Keywords),
                             ("Comments", p.Comments), ("Category", p.Category), ("Manager", p.Manager), ("Company", p.Company), ("Status", p.Status) })
                {
                    book.BuiltinProperties[key].Value = value;
                }
                foreach (var property in xl.CustomProperties)
                {
                    book.CustomProperties.Add(property.Name, false, null, property.Value);
                }
            }
            using (var zip = ZipFile.OpenRead(path))
            {
                foreach (var entry in zip.Entries.Where(e => Regex.IsMatch(e.FullName, @"^customXml/item\d*\.xml$")).OrderBy(e => e.FullName))
                {
                    using (var reader = new StreamReader(entry.Open()))
                    {
                        book.CustomXMLParts.Add(reader.ReadToEnd());
                    }
                }
            }
            book.ActiveSheetObject = book.SheetList.FirstOrDefault(s => s.Name == savedSheet)
                ?? book.SheetList.FirstOrDefault(s => s.Visible == XlSheetVisibility.xlSheetVisible) ?? book.ActiveSheetObject;
            if (savedCell != null)
            {
                book.ActiveSheetObject.Selection = new RangeClass(book.ActiveSheetObject, savedCell.RowNumber, savedCell.ColumnNumber, savedCell.RowNumber, savedCell.ColumnNumber);
            }
        }

        private static object Read(XLCellValue value) => value.Type switch
        {
            XLDataType.Blank => null,
            XLDataType.Boolean => value.GetBoolean(),
            XLDataType.Number => value.GetNumber(),
            XLDataType.Text => value.GetText(),
            XLDataType.DateTime => value.GetDateTime(),
            XLDataType.TimeSpan => value.GetTimeSpan().TotalDays,
            _ => value.GetError() switch
            {
                XLError.NullValue => -2146826288,
                XLError.DivisionByZero => -2146826281,
                XLError.IncompatibleValue => -2146826273,
                XLError.CellReference => -2146826265,
                XLError.NameNotRecognized => -2146826259,
                XLError.NumberInvalid => -2146826252,
                _ => -2146826246
            }
        };

        /// <summary>Writes the workbook as .xlsx/.xlsm (or, for xlCSV or a .csv path, the active sheet as CSV).</summary>
        public static void Save(WorkbookClass book, string path, XlFileFormat? format)
        {
            path = Path.GetFullPath(path);
            if (format == XlFileFormat.xlCSV || (format == null && Path.GetExtension(path).Equals(".csv", StringComparison.OrdinalIgnoreCase)))
            {
                SaveCsv(book.ActiveSheetObject, path);
                return;
            }
            var temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(path));
            // Only cell values, formulas, number formats, bold, italic, font size, name and
            // colour, fill colour, comments, hidden rows and columns, sheet visibility, tab
            // colours, names, nine document properties and custom XML parts are written, and no
            // active sheet or selection is set; Excel's SaveAs also keeps column widths, borders,
            // merged cells, charts, the active sheet and the rest of what the workbook holds.
            using (var xl = new XLWorkbook())
            {
                foreach (var sheet in book.SheetList)
                {
                    var ws = xl.AddWorksheet(sheet.Name);
                    ws.Visibility = sheet.Visible switch
                    {
                        XlSheetVisibility.xlSheetHidden => XLWorksheetVisibility.Hidden,
                        XlSheetVisibility.xlSheetVeryHidden => XLWorksheetVisibility.VeryHidden,
                        _ => XLWorksheetVisibility.Visible
                    };
                    if (sheet.Tab.Color is double tab)
                    {
                        ws.TabColor = XLColor.FromColor(ColorTranslator.FromOle((int)tab));
                    }
                    foreach (var pair in sheet.CellMap)
                    {
                        var (c, data) = (ws.Cell(pair.Key.row, pair.Key.column), pair.Value);
                        if (data.Formula != null) c.FormulaA1 = data.Formula.Substring(1);
                        else c.Value = Write(data.Value);
                        if (data.NumberFormat != "General") c.Style.NumberFormat.Format = data.NumberFormat;
                        c.Style.Font.Bold = data.Font.Bold;
                        c.Style.Font.Italic = data.Font.Italic;
                        c.Style.Font.FontSize = data.Font.Size;
                        c.Style.Font.FontName = data.Font.Name;
                        if (data.Font.Color != 0) c.Style.Font.FontColor = XLColor.FromColor(ColorTranslator.FromOle((int)data.Font.Color));
                        if (data.FillColor is double fill) c.Style.Fill.BackgroundColor = XLColor.FromColor(ColorTranslator.FromOle((int)fill));
                        if (data.Comment != null) c.CreateComment().AddText(data.Comment.Text());
                    }
                    foreach (var row in sheet.HiddenRows) ws.Row(row).Hide();
                    foreach (var column in sheet.HiddenColumns) ws.Column(column).Hide();
                }
                AddNames(book, xl);
                foreach (var (key, set) in new (string, Action<string>)[] { ("Title", v => xl.Properties.Title = v), ("Subject", v => xl.Properties.Subject = v),
                             ("Author", v => xl.Properties.Author = v), ("Keywords", v => xl.Properties.Keywords = v), ("Comments", v => xl.Properties.Comments = v),
                             ("Category", v => xl.Properties.Category = v), ("Manager", v => xl.Properties.Manager = v),
                             ("Company", v => xl.Properties.Company = v), ("Status", v => xl.Properties.Status = v) })
                {
                    set(Convert.ToString(book.BuiltinProperties[key].Value));
                }
                foreach (Core.DocumentProperty property in book.CustomProperties)
                {
                    object value = property.Value;
                    switch (value)
                    {
                        case bool b: xl.CustomProperties.Add(property.Name, b); break;
                        case DateTime d: xl.CustomProperties.Add(property.Name, d); break;
                        case double or int or float or decimal: xl.CustomProperties.Add(property.Name, Convert.ToDouble(value)); break;
                        default: xl.CustomProperties.Add(property.Name, Convert.ToString(value)); break;
                    }
                }
                xl.SaveAs(temp);
            }
            if (book.CustomXMLParts.Count > 0)
            {
                using (var document = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(temp, true))
                {
                    foreach (Core.CustomXMLPart part in book.CustomXMLParts)
                    {
                        var xmlPart = document.WorkbookPart.AddCustomXmlPart(CustomXmlPartType.CustomXml);
                        using (var stream = xmlPart.GetStream(FileMode.Create))
                        {
                            var bytes = Encoding.UTF8.GetBytes(part.XML);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(temp, path, true);
            File.Delete(temp);
        }

        private static void AddNames(WorkbookClass book, XLWorkbook xl)
        {
            foreach (var name in book.NameList)
            {
                var names = name.Scope == null ? xl.DefinedNames : xl.Worksheet(name.Scope.Name).DefinedNames;
                names.Add(name.LocalName, ((string)name.RefersTo).Substring(1)).Visible = name.Visible;
            }
        }

        /// <summary>Calculates the given cells of the sheet with ClosedXML over the workbook's values, formulas and names;
        /// each keeps its result as its value (an error as Excel's error number).</summary>
        public static void Calculate(WorksheetClass sheet, IEnumerable<(int row, int column)> cells)
        {
            // The results come from ClosedXML's formula engine, not Excel's, over a fresh copy
            // that holds only the workbook's values, formulas and names, so a function ClosedXML
            // lacks can give an error where Excel would give a result.
            using (var xl = new XLWorkbook())
            {
                foreach (var s in sheet.Book.SheetList)
                {
                    var ws = xl.AddWorksheet(s.Name);
                    foreach (var pair in s.CellMap)
                    {
                        var c = ws.Cell(pair.Key.row, pair.Key.column);
                        if (pair.Value.Formula != null) c.FormulaA1 = pair.Value.Formula.Substring(1);
                        else c.Value = Write(pair.Value.Value);
                    }
                }
                AddNames(sheet.Book, xl);
                foreach (var (row, column) in cells)
                {
                    sheet.Get(row, column).Value = Read(xl.Worksheet(sheet.Name).Cell(row, column).Value);
                }
            }
        }

        private static XLCellValue Write(object value) => value switch
        {
            null => Blank.Value,
            bool b => b,
            DateTime d => d,
            string s => s,
            int error when error <= -2146826246 && error >= -2146826288 => XLCellValue.FromObject(value),
            _ => Convert.ToDouble(value, CultureInfo.InvariantCulture)
        };

        private static void SaveCsv(WorksheetClass sheet, string path)
        {
            var csv = new StringBuilder();
            if (sheet.CellMap.Count > 0)
            {
                int rows = sheet.CellMap.Keys.Max(k => k.row), columns = sheet.CellMap.Keys.Max(k => k.column);
                for (var r = 1; r <= rows; r++)
                {
                    csv.AppendLine(string.Join(",", Enumerable.Range(1, columns).Select(c =>
                    {
                        // Each field is the raw value in invariant culture, so 0.5 shown with a
                        // percentage format is written as 0.5, where Excel's CSV writes the
                        // displayed text 50%.
                        var text = Convert.ToString(sheet.Get(r, c)?.Value, CultureInfo.InvariantCulture) ?? "";
                        return text.IndexOfAny(new[] { ',', '"', '\n' }) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
                    })));
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // WriteAllText writes UTF-8 with no byte order mark, while Excel's xlCSV format writes
            // the system's ANSI code page.
            File.WriteAllText(path, csv.ToString());
        }
    }
}
