using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ClosedXML.Excel;
using FunctionsMapper;
using Moq;
using RestSharp;
using Serilog.Core;
using ToolkitUtilities.MDS;
using Xunit;

namespace Lanvora.Tests.FunctionsMapper
{
    // What the Data Bridge button shows for the custom model open in Excel: the ticker read from the file name, the
    // company from the market-data service, and on the active worksheet its period header row, description column and
    // the periods to update (from the period after the worksheet's last reported one up to the service's most recent one) with their columns.
    public class WorkbookDefaultsTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-defaults-" + Guid.NewGuid().ToString("N"));

        public WorkbookDefaultsTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void DefaultsOfTheActiveWorksheetRunFromItsFirstEstimatedPeriodToTheMostRecentPeriod()
        {
            var path = Path.Combine(folder, "ABC_US Model.xlsx");
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Financials");
                var periods = new[] { "Q1-2021", "Q2-2021", "Q3-2021", "Q4-2021", "Q1-2022", "Q2-2022" };
                for (var i = 0; i < periods.Length; i++)
                {
                    sheet.Cell(2, 2 + i).Value = periods[i];
                    for (var row = 3; row <= 4; row++)
                    {
                        sheet.Cell(row, 2 + i).Value = 10 * row + i;
                        // the analyst's estimates (blue) follow the reported values (black)
                        sheet.Cell(row, 2 + i).Style.Font.FontColor = i < 2 ? XLColor.Black : XLColor.Blue;
                    }
                }
                sheet.Cell(3, 1).Value = "Revenue";
                sheet.Cell(4, 1).Value = "Cost of revenues";
                workbook.SaveAs(path);
            }
            var excel = new Microsoft.Office.Interop.Excel.ApplicationClass();
            excel.Workbooks.Open(path);
            var mds = new Mock<IMDSClient>();
            var series = new EquityModelSeries
            {
                Csin = "ABCDEF1234",
                Company = new CompanyInfo { Name = "Abc Inc" },
                LatestEquityModel = new EquityModelInfo { ReportingFrequency = "QFY", MostRecentPeriod = new PeriodInfo { PeriodName = "Q4-2021" } },
            };
            mds.Setup(m => m.GetEquityModelSeries("ABC_US")).Returns(new MdsResponse<MdsResponseRoot<EquityModelSeries>>(
                new RestResponse { StatusCode = HttpStatusCode.OK, ResponseStatus = ResponseStatus.Completed },
                new MdsResponseRoot<EquityModelSeries> { Results = new List<EquityModelSeries> { series } }));

            var client = new FunctionsMapperClient(new global::Interop.Workbook(excel.ActiveWorkbook), Logger.None, mds.Object, null);
            var defaults = client.GetWorkbookDefaults(null, false);

            Assert.Equal(("ABC_US", "ABCDEF1234", "Abc Inc"), (defaults.LanvoraTicker, defaults.Csin, defaults.CompanyName));
            var worksheet = defaults.CustomModelWorksheetsInformation.Single();
            Assert.Equal((2, "A"), (worksheet.PeriodHeaderRow, worksheet.MetricColumn));
            Assert.Equal(new[] { "Q3-2021:D", "Q4-2021:E" }, worksheet.PeriodsInformation.Select(p => p.Period + ":" + p.ColumnToGenerateFunctionsIn));
        }
    }
}
