// Builds a small Lanvora-style model workbook (.xlsx) with ClosedXML, laid out as a published model of a template
// before 7.6.0.0 (workbook-scoped names; no WS.* worksheet names), which is what LanvoraWorkbook reads:
// - worksheets "Front Page" and "Model" (both required), plus any added with AddWorksheet;
// - Model: row 3 fiscal period days (MO_Common_FPDays), row 4 period end dates (MO_Common_QEndDate), row 5 period
//   headers (MO_Common_ColumnHeader; Periods from column C, default Q1-2020..FY2021, quarters then their fiscal year),
//   rows 6.. the rows of AddRow (title in column A, an entire-row name, values or "=formulas" from column C),
//   then a last row named MO_Section_LastRow;
// - meta names AA.CSIN, AA.ModelVersion, MO.CompanyName, MO.MRFP (most recent period) and MO.MRFPColumnNumber (a cell
//   of Front Page holding its column number, as Meta reads the name's value);
// - AddSupplementalWorksheet(name, rows): a standard supplemental worksheet, described by its worksheet-scoped WS.* names
//   (LanvoraNames.WorksheetStructure): the same period headers in row 5 and `rows` empty working rows below.
// Without(name) leaves a name out. Build(folder) saves the workbook and returns its path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Lanvora.Tests.Fixtures
{
    public class ModelWorkbookBuilder
    {
        public const int HeaderRow = 5;
        public const int FirstPeriodColumn = 3;

        private readonly List<(string Name, string Title, object[] Cells)> rows = new List<(string, string, object[])>();
        private readonly HashSet<string> omittedNames = new HashSet<string>();
        private readonly List<string> extraWorksheets = new List<string>();
        private readonly Dictionary<string, int> supplementalWorksheets = new Dictionary<string, int>();

        public string Csin { get; set; } = "ABCDEF1234";
        public string ModelVersion { get; set; } = "Q3-2021.2";
        public string CompanyName { get; set; } = "Test Company";
        public string MostRecentPeriod { get; set; } = "Q3-2021";
        public List<string> Periods { get; set; } = new List<string>
        {
            "Q1-2020", "Q2-2020", "Q3-2020", "Q4-2020", "FY2020", "Q1-2021", "Q2-2021", "Q3-2021", "Q4-2021", "FY2021"
        };

        public int LastRow => HeaderRow + rows.Count + 1;

        public static int RowOf(int index) => HeaderRow + 1 + index;

        public int ColumnOf(string period) => FirstPeriodColumn + Periods.IndexOf(period);

        /// <summary>Adds a Model row with an entire-row name; a cell text starting with "=" is a formula.</summary>
        public ModelWorkbookBuilder AddRow(string rowName, string title, params object[] cells)
        {
            rows.Add((rowName, title, cells));
            return this;
        }

        public ModelWorkbookBuilder AddWorksheet(string name)
        {
            extraWorksheets.Add(name);
            return this;
        }

        public ModelWorkbookBuilder AddSupplementalWorksheet(string name, int rowCount)
        {
            supplementalWorksheets.Add(name, rowCount);
            return this;
        }

        public ModelWorkbookBuilder Without(string name)
        {
            omittedNames.Add(name);
            return this;
        }

        public string Build(string folder)
        {
            using (var workbook = new XLWorkbook())
            {
                var frontPage = workbook.AddWorksheet("Front Page");
                frontPage.Cell(1, 1).Value = CompanyName;
                frontPage.Cell(2, 2).Value = ColumnOf(MostRecentPeriod);
                var model = workbook.AddWorksheet("Model");
                extraWorksheets.ForEach(w => workbook.AddWorksheet(w));

                for (var i = 0; i < Periods.Count; i++)
                {
                    var (end, days) = EndAndDays(Periods[i]);
                    model.Cell(HeaderRow - 2, FirstPeriodColumn + i).Value = days;
                    model.Cell(HeaderRow - 1, FirstPeriodColumn + i).Value = end;
                    model.Cell(HeaderRow, FirstPeriodColumn + i).Value = Periods[i];
                }

                for (var r = 0; r < rows.Count; r++)
                {
                    model.Cell(RowOf(r), 1).Value = rows[r].Title;
                    for (var c = 0; c < rows[r].Cells.Length; c++)
                    {
                        var cell = model.Cell(RowOf(r), FirstPeriodColumn + c);
                        if (rows[r].Cells[c] is string text && text.StartsWith("="))
                        {
                            cell.FormulaA1 = text.Substring(1);
                        }
                        else
                        {
                            cell.Value = XLCellValue.FromObject(rows[r].Cells[c]);
                        }
                    }
                    AddName(workbook, rows[r].Name, $"Model!${RowOf(r)}:${RowOf(r)}");
                }
                model.Cell(LastRow, 1).Value = "Last Row";

                AddName(workbook, "MO_Common_FPDays", $"Model!${HeaderRow - 2}:${HeaderRow - 2}");
                AddName(workbook, "MO_Common_QEndDate", $"Model!${HeaderRow - 1}:${HeaderRow - 1}");
                AddName(workbook, "MO_Common_ColumnHeader", $"Model!${HeaderRow}:${HeaderRow}");
                AddName(workbook, "MO_Section_LastRow", $"Model!${LastRow}:${LastRow}");
                AddName(workbook, "AA.CSIN", $"\"{Csin}\"");
                AddName(workbook, "AA.ModelVersion", $"\"{ModelVersion}\"");
                AddName(workbook, "MO.CompanyName", $"\"{CompanyName}\"");
                AddName(workbook, "MO.MRFP", $"\"{MostRecentPeriod}\"");
                AddName(workbook, "MO.MRFPColumnNumber", "'Front Page'!$B$2");

                foreach (var supplemental in supplementalWorksheets)
                {
                    AddSupplementalWorksheet(workbook, supplemental.Key, supplemental.Value);
                }

                var path = Path.Combine(folder, "Model " + Guid.NewGuid().ToString("N") + ".xlsx");
                workbook.SaveAs(path);
                return path;
            }
        }

        private void AddSupplementalWorksheet(XLWorkbook workbook, string name, int rowCount)
        {
            var sheet = workbook.AddWorksheet(name);
            var lastColumn = XLHelper.GetColumnLetterFromNumber(FirstPeriodColumn + Periods.Count - 1);
            for (var i = 0; i < Periods.Count; i++)
            {
                sheet.Cell(HeaderRow, FirstPeriodColumn + i).Value = Periods[i];
            }
            var reference = "'" + name.Replace("'", "''") + "'!";
            var names = new Dictionary<string, string>
            {
                ["WS.LanvoraName"] = $"\"{name}\"",
                ["WS.WorksheetType"] = "\"Supplemental\"",
                ["WS.WorkingRange.HasWorkingRange"] = "\"TRUE\"",
                ["WS.WorkingRange.PeriodColumnIndexRow"] = $"{reference}${HeaderRow}:${HeaderRow}",
                ["WS.WorkingRange.FirstRow"] = $"{reference}${HeaderRow + 1}:${HeaderRow + 1}",
                ["WS.WorkingRange.LastRow"] = $"{reference}${HeaderRow + rowCount}:${HeaderRow + rowCount}",
                ["WS.WorkingRange.FirstColumn"] = $"{reference}$C:$C",
                ["WS.WorkingRange.LastColumn"] = $"{reference}${lastColumn}:${lastColumn}",
                ["WS.LastRow"] = $"{reference}${HeaderRow + rowCount + 1}:${HeaderRow + rowCount + 1}",
            };
            foreach (var n in names)
            {
                sheet.DefinedNames.Add(n.Key, n.Value);
            }
        }

        private void AddName(XLWorkbook workbook, string name, string refersTo)
        {
            if (!omittedNames.Contains(name))
            {
                workbook.DefinedNames.Add(name, refersTo);
            }
        }

        private static (DateTime End, int Days) EndAndDays(string period)
        {
            var year = int.Parse(period.Substring(period.Length - 4));
            if (period.StartsWith("FY"))
            {
                return (new DateTime(year, 12, 31), DateTime.IsLeapYear(year) ? 366 : 365);
            }
            var number = period[1] - '0';
            var perYear = period.StartsWith("Q") ? 4 : 2;
            var end = new DateTime(year, 12 / perYear * number, 1).AddMonths(1).AddDays(-1);
            return (end, (end - end.AddMonths(-12 / perYear)).Days);
        }
    }
}
