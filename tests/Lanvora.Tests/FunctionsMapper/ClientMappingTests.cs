using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ClosedXML.Excel;
using FunctionsMapper;
using FunctionsMapper.Constructs;
using FunctionsMapper.Contexts;
using FunctionsMapper.Exceptions;
using Lanvora.Tests.Fixtures;
using QuavaNix;
using Serilog;
using Xunit;

namespace Lanvora.Tests.FunctionsMapper
{
    // The Data Bridge maps a custom model (the user's own layout) onto the downloaded Lanvora model: each custom row
    // whose historical values agree with a model row gets a DRAVOVO function in the period column to update, referring to
// the column's period header and dividing by the model row's unit (millions).
    [Collection("Aspose")]
    public class ClientMappingTests : IDisposable
    {
        private static readonly string[] Periods = { "Q1-2020", "Q2-2020", "Q3-2020", "Q4-2020", "Q1-2021", "Q2-2021", "Q3-2021" };
        private const int Q3_2021Column = 8;

        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-client-" + Guid.NewGuid().ToString("N"));

        public ClientMappingTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        private LanvoraWorkbook BuildLanvoraModel()
        {
            var builder = new ModelWorkbookBuilder()
                .AddRow("z_ABCDEF1234_Revenue", "Revenue, mm", 10, 11, 12, 13, 46, 14, 15, 16, 17, 62)
                .AddRow("z_ABCDEF1234_CostOfRevenue", "Cost of revenues, mm", -5.1, -5.2, -6.3, -6.4, -23, -7.5, -7.6, -8.7, -8.8, -32.6);
            var path = builder.Build(folder);
            using (var model = new XLWorkbook(path))
            {
                model.Worksheet("Front Page").Cell(2, 1).Value = builder.ColumnOf(builder.MostRecentPeriod);
                model.DefinedNames.Delete("MO.MRFPColumnNumber");
                model.DefinedNames.Add("MO.MRFPColumnNumber", "'Front Page'!$A$2");
                model.Save();
            }
            return new LanvoraWorkbook(new global::Aspose.Workbook(path));
        }

        // Periods in row 1 from column B, descriptions in column A; Q3-2021 (column H) is the column to fill
        private string BuildCustomModel()
        {
            var path = Path.Combine(folder, "Custom.xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Financials");
                sheet.Cell(1, 1).Value = "($ in millions)";
                for (var i = 0; i < Periods.Length; i++)
                {
                    sheet.Cell(1, 2 + i).Value = Periods[i];
                }
                sheet.Cell(2, 1).Value = "Revenue";
                sheet.Cell(3, 1).Value = "Cost of revenues";
                sheet.Cell(4, 1).Value = "Headcount";
                var values = new[] { new[] { 10.0, 11, 12, 13, 14, 15 }, new[] { -5.1, -5.2, -6.3, -6.4, -7.5, -7.6 }, new[] { 301.0, 302, 303, 304, 305, 306 } };
                for (var r = 0; r < values.Length; r++)
                {
                    for (var c = 0; c < 6; c++)
                    {
                        sheet.Cell(2 + r, 2 + c).Value = values[r][c];
                    }
                }
                workbook.SaveAs(path);
            }
            return path;
        }

        private (FunctionsMapperWorksheetResult, global::XlInterface.IWorksheet) Map(string period, int column)
        {
            var lanvoraModel = BuildLanvoraModel();
            var custom = new global::Aspose.Workbook(BuildCustomModel());
            var client = new FunctionsMapperClient(custom, Log.Logger, null, null, false);
            var parameters = new FunctionsMapperParams
            {
                PeriodHeaderRow = 1,
                DescriptionColumn = 1,
                PeriodsToBackTestMapping = new List<int> { 2, 3, 4, 5, 6, 7 },
                RequiredNumberOfBacktestingAgreementToCreateFunction = 3,
                WorksheetToGenerateFunctionsIn = "Financials",
                AdditionalBackTestColumns = new List<int>(),
            };
            client.InitializeStructures(new List<string> { "Financials" });

            var result = client.GetFormulas(parameters, custom, lanvoraModel, "ABC_US", true, new FunctionsMapperModelContext(lanvoraModel),
                period, column, "Q3-2021", null, false, true, false, CancellationToken.None);
            var sheet = custom.GetWorksheet("Financials");
            client.SaveChanges(result, sheet, null, false, true, false);
            return (result, sheet);
        }

        [Fact]
        public void CustomRowsAgreeingWithModelRowsGetDravovoFunctionsInThePeriodColumn()
        {
            var (result, sheet) = Map("Q3-2021", Q3_2021Column);

            Assert.Equal("=_xldudf_DRAVOVO_CD(\"ABC_US\", \"z_ABCDEF1234_Revenue\", H$1,, 1000000)", sheet.GetCell(2, Q3_2021Column).Formula);
            Assert.Equal("=_xldudf_DRAVOVO_CD(\"ABC_US\", \"z_ABCDEF1234_CostOfRevenue\", H$1,, 1000000)", sheet.GetCell(3, Q3_2021Column).Formula);
            Assert.False(sheet.GetCell(4, Q3_2021Column).HasFormula);
            Assert.Equal(new[] { 2, 3 }, result.MappedFunctions.Where(f => f.MappedSuccessfully).Select(f => f.OutputRow).OrderBy(r => r));
        }

        [Fact]
        public void FormulaOverTheLastTwoYearsIsRolledForwardOneYear()
        {
            var path = Path.Combine(folder, "Annual.xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Financials");
                var years = new[] { "FY2019", "FY2020", "FY2021", "FY2022" };
                for (var i = 0; i < years.Length; i++)
                {
                    sheet.Cell(1, 2 + i).Value = years[i];
                }
                sheet.Cell(2, 1).Value = "Revenue";
                sheet.Cell(2, 2).Value = 10;
                sheet.Cell(2, 3).Value = 11;
                sheet.Cell(2, 4).Value = 12;
                sheet.Cell(3, 1).Value = "Revenue, two-year average";
                sheet.Cell(3, 4).FormulaA1 = "AVERAGE(C2:D2)";
                workbook.SaveAs(path);
            }
            var custom = new global::Aspose.Workbook(path);
            var client = new FunctionsMapperClient(custom, Log.Logger, null, null, false);
            client.InitializeStructures(new List<string> { "Financials" });

            // FY2022 (column E) takes FY2021's formula a year on
            client.UpdateNonDravovoFunctionFormulaCells(new FunctionsMapperParams { PeriodHeaderRow = 1, WorksheetToGenerateFunctionsIn = "Financials" },
                custom, 5, new List<FunctionOutputResult>());

            Assert.Equal("=AVERAGE(D2:E2)", custom.GetWorksheet("Financials").GetCell(3, 5).Formula);
        }

        [Fact]
        public void PeriodThatIsNotHistoricalInTheModelIsRefused()
        {
            Assert.Throws<FunctionsMapperException>(() => Map("Q4-2021", Q3_2021Column + 1));
        }
    }
}
