using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Security.Claims;
using MdsRequests.Auth.App;
using QuavaNix;
using ToolkitUtilities;
using Updater;
using Updater.Constructs;
using Updater.Constructs.UpdaterWorkbooks;
using ToolkitUtilities.Exceptions;
using XlInterface;
using Xunit;

namespace Lanvora.Tests.Updater
{
    /// <summary>
    /// The staff "offline update": UpdaterMain run as UpdaterGraphicalWrapper runs it, on the custom workbook open in
    /// Excel and the new and original model files the user picks; the result saved beside the custom workbook.
    /// Columns: C..F Q1-Q4 2020, G FY2020, H..K Q1-Q4 2021, L FY2021, M FY2022, N FY2023, O FY2024 (new model only).
    /// Rows: 6 Revenue, 7 Cost (8 in the new model, after its Margin), then the user's row.
    /// </summary>
    [Collection("Aspose")]
    public class UpdaterTests : UpdaterModels
    {
        /// <summary>
        /// Twelve periods in C..N; the new model adds FY2024 in O.
        /// </summary>
        private static readonly List<string> OriginalPeriods = new List<string>
            { "Q1-2020", "Q2-2020", "Q3-2020", "Q4-2020", "FY2020", "Q1-2021", "Q2-2021", "Q3-2021", "Q4-2021", "FY2021", "FY2022", "FY2023" };

        private string Original() => Build(Model("Q3-2021.1", "Q3-2021", OriginalPeriods)
            .AddRow(Revenue, "Revenue", 10, 11, 12, 13, "=SUM(C6:F6)", 14, 15, 16, 17, "=SUM(H6:K6)", 70, 80)
            .AddRow(Cost, "Cost", 5, 5, 6, 6, "=SUM(C7:F7)", 7, 7, 8, 8, "=SUM(H7:K7)", 35, 40));

        // The user: a growth formula in FY2022-23 and a forecast in Q4-2021 on Revenue, Cost FY2023 40 -> 44,
        // Cost Q2-2021 7 -> 8 (the new model restates it to 9) and a row of their own after Cost.
        private string Custom() => Build(Model("Q3-2021.1", "Q3-2021", OriginalPeriods)
            .AddRow(Revenue, "Revenue", 10, 11, 12, 13, "=SUM(C6:F6)", 14, 15, 16, 99, "=SUM(H6:K6)", "=L6*1.1", "=M6*1.1")
            .AddRow(Cost, "Cost", 5, 5, 6, 6, "=SUM(C7:F7)", 7, 8, 8, 8, "=SUM(H7:K7)", 35, 44)
            .AddRow("a_user", "My row", 1).Without("a_user"));

        // The new model: Q4-2021 reported, FY2024 added, a Margin row before Cost, Cost Q2-2021 restated.
        private string New() => Build(Model("Q4-2021.1", "Q4-2021", OriginalPeriods.Concat(new[] { "FY2024" }).ToList())
            .AddRow(Revenue, "Revenue", 10, 11, 12, 13, "=SUM(C6:F6)", 14, 15, 16, 18, "=SUM(H6:K6)", 75, 85, 95)
            .AddRow(Margin, "Margin", 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1)
            .AddRow(Cost, "Cost", 5, 5, 6, 6, "=SUM(C8:F8)", 7, 9, 8, 9, "=SUM(H8:K8)", 36, 41, 46));

        // As the ribbon's RunUpdaterAsync loads the active workbook and UpdaterGraphicalWrapper.RunUpdater runs UpdaterMain.
        private static UpdaterResult RunOfflineUpdate(string customPath, string newPath, string originalPath,
            bool varianceTab = false, bool preserveRowGroupings = false)
        {
            IWorkbook active = new global::Aspose.Workbook(customPath);
            WorksheetNameMapper.ChangeToOriginalWorksheetNames(active);
            var custom = new CustomUpdaterWorkbook(new LanvoraWorkbook(active));
            var container = new UpdaterWorkbookContainer(custom, new OriginalUpdaterWorkbook(originalPath), new NewUpdaterWorkbook(newPath), null);
            // Duplicate worksheet-scoped names are removed from the custom workbook before the
            // run, as the wrapper does.
            NamesHelper.DeleteDuplicateWorksheetScopedNames(container.CustomWorkbook.Workbook);
            // An unsigned token whose only claim is is_staff=true; this makes the run a staff run.
            var staff = new UserProfile(new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: new[] { new Claim("is_staff", "true", ClaimValueTypes.Boolean) })));
            // With UseMyChange the user's edit wins a conflict, e.g. Cost FY2023 keeps 44 over the
            // new model's 41.
            var options = new UpdaterOptions(true, false, false, varianceTab, MergeConflictChoice.UseMyChange, false, null,
                preserveRowGroupings, false, preserveRowGroupings);
            return new UpdaterMain(container, staff, "1.0", options, Serilog.Core.Logger.None, Guid.NewGuid(), new StatusEventHandler()).Run();
        }

        [Fact]
        public void OfflineUpdateCarriesTheUsersChangesIntoTheNewModel()
        {
            var custom = Custom();
            var result = RunOfflineUpdate(custom, New(), Original());
            var path = ToolkitFileUtils.GetResultsWorkbookPath(custom);
            result.ResultWorkbook.Workbook.SaveCopyAs(path);

            var model = new LanvoraWorkbook(new global::Aspose.Workbook(path)).Model.Worksheet;
            // FY2022 (M) keeps the user's growth formula; FY2024 (O), new in this model, continues
            // it from N.
            Assert.Equal("=L6*1.1", model.GetCell(6, 13).Formula);
            Assert.Equal("=N6*1.1", model.GetCell(6, 15).Formula);
            // Q4-2021 (K) is reported in the new model, so its 18 replaces the user's forecast of
            // 99.
            Assert.Equal(18d, model.GetCell(6, 11).Value);
            Assert.True(model.GetCell(6, 11).IsInteriorColorNoFill()); // the outdated forecast takes the new model's (no) fill
            // Cost is row 8 after the new Margin row. FY2023 (N) keeps 44, and Q2-2021 (I) keeps 8
            // over the restated 9.
            Assert.Equal(44d, model.GetCell(8, 14).Value);
            Assert.Equal(8d, model.GetCell(8, 9).Value);
            // The user's row moves from 8 to 9 because Margin was inserted.
            Assert.Equal("My row", model.GetCell(9, 1).Value);
            Assert.Equal(1d, model.GetCell(9, 3).Value);
        }

        [Fact]
        public void VarianceReportTabListsTheModifiedForecastRow()
        {
            var result = RunOfflineUpdate(Custom(), New(), Original(), varianceTab: true);

            // Revenue's Q4-2021: the user's forecast 99, the new model's reported 18
            var report = result.ResultWorkbook.Workbook.GetWorksheet("Variance Report");
            // Column C holds the user's value, column D the new model's.
            Assert.Equal("Revenue", report.GetCell(5, 1).Value);
            Assert.Equal(99d, report.GetCell(5, 3).Value);
            Assert.Equal(18d, report.GetCell(5, 4).Value);
        }

        [Fact]
        public void KeepsTheUsersNestedRowGroupsThatEndOnTheSameRow()
        {
            // the user groups Revenue..Cost and, within it, Cost alone
            var custom = Custom();
            var workbook = new global::Aspose.Workbook(custom);
            workbook.GetWorksheet("Model").GroupRows(6, 7);
            workbook.GetWorksheet("Model").GroupRows(7, 7);
            workbook.Save();

            var result = RunOfflineUpdate(custom, New(), Original(), preserveRowGroupings: true);

            // in the result Revenue, the new Margin and Cost are rows 6-8
            var model = result.ResultWorkbook.Model.Worksheet;
            // Margin, inserted inside the Revenue..Cost group, gets level 1. Cost keeps level 2
            // and the user's row stays ungrouped.
            Assert.Equal(new[] { 1, 1, 2, 0 }, Enumerable.Range(6, 4).Select(r => model.GetCell(r, 1).EntireRow.GroupLevel));
        }

        [Fact]
        public void RefusesANewModelThatIsNotNewerThanTheCustom()
        {
            var original = Original();

            // The original has the same version as the custom (Q3-2021.1), so it is not newer.
            Assert.Throws<CustomIsMostRecentVersionException>(() => RunOfflineUpdate(Custom(), original, original));
        }

        [Fact]
        public void RefusesACustomWorkbookThatIsNotALanvoraModel()
        {
            var path = Path.Combine(Folder, "plain.xlsx");
            var workbook = new global::Aspose.Workbook();
            // A workbook with no model sheets or names, only a single value.
            workbook.GetWorksheets().First().GetCell(1, 1).Value = 1;
            workbook.SaveCopyAs(path);

            Assert.Throws<global::QuavaNix.Exceptions.NotLanvoraWorkbookException>(() => RunOfflineUpdate(path, Original(), Original()));
        }
    }
}
