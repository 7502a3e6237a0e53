using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanvora.Tests.Fixtures;
using Serilog;
using Updater;
using Updater.CellResolutions;
using Updater.Checker;
using Updater.Constructs;
using Updater.Constructs.UpdaterWorkbooks;
using Updater.CustomWorkbookDiffer.Constructs;
using ToolkitUtilities.Exceptions;
using WorkbookDiffer;
using WorkbookDiffer.Constructs;
using Xunit;
using static Lanvora.Tests.Updater.UpdaterModels;

namespace Lanvora.Tests.Updater
{
    /// <summary>
    /// The update of a custom model to the new model, through the steps UpdaterMain runs: diff the custom against the
    /// original, check the workbooks, extrapolate into the result (a copy of the new model), save.
    /// Columns: C..F Q1-Q4 2020, G FY2020, H..K Q1-Q4 2021, L FY2021, M FY2022, N FY2023, O FY2024 (new model only).
    /// </summary>
    [Collection("Aspose")]
    public class UpdaterTests : UpdaterModels
    {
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

        // The new model: Q4-2021 reported, FY2024 added, Cost Q2-2021 restated.
        private string New() => Build(Model("Q4-2021.1", "Q4-2021", OriginalPeriods.Concat(new[] { "FY2024" }).ToList())
            .AddRow(Revenue, "Revenue", 10, 11, 12, 13, "=SUM(C6:F6)", 14, 15, 16, 18, "=SUM(H6:K6)", 75, 85, 95)
            .AddRow(Cost, "Cost", 5, 5, 6, 6, "=SUM(C7:F7)", 7, 9, 8, 9, "=SUM(H7:K7)", 36, 41, 46));

        private static UpdaterWorkbookContainer Load(string custom, string original, string @new) =>
            new UpdaterWorkbookContainer(new CustomUpdaterWorkbook(custom), new OriginalUpdaterWorkbook(original), new NewUpdaterWorkbook(@new));

        private static CustomWorkbookDetectedChanges Diff(UpdaterWorkbookContainer container) =>
            (CustomWorkbookDetectedChanges)new global::Updater.CustomWorkbookDiffer.CustomWorkbookDiffer(container, new WorkbookDiffingOptions(true,
                new List<PeriodCellToDiff> { new PeriodCellToDiff(PeriodTypesToDiff.Dates, CellType.Inputs), new PeriodCellToDiff(PeriodTypesToDiff.Drivers, CellType.Inputs) },
                new List<WorksheetDiffingOptions> { new WorksheetDiffingOptions("Model", "MO_Common_ColumnHeader", "MO_Section_ModelChecks", firstNamedRowsColumnNumber: 1, lastColumnSearchedNumber: -1) })).Diff();

        [Fact]
        public void UpdateCarriesTheUsersChangesIntoTheNewModel()
        {
            var container = Load(Custom(), Original(), New());
            var options = new UpdaterOptions(true, autoConflictResolution: MergeConflictChoice.UseMyChange);
            var logger = new LoggerConfiguration().CreateLogger();

            var changes = Diff(container);
            new UpdaterPropertiesCheck().Run(container, changes.StandardWorksheetsDiffed, true, logger);
            var mrq = container.NewWorkbook.MrqPeriod;
            var extrapolator = new MainExtrapolator(new CellResolutionFactory(mrq, container, options.PreserveDrivers), changes,
                new ConflictCellFactory(mrq, container), options.ConflictResolutionGui, options.AutoConflictResolutionChoice,
                container, options.PreserveDrivers, options.PreserveVbaModules, logger);
            extrapolator.InitializeModelResolutions();
            extrapolator.Extrapolate();
            var path = Path.Combine(Folder, "result.xlsx");
            container.ResultWorkbook.Workbook.SaveCopyAs(path);

            var model = new global::Aspose.Workbook(path).GetWorksheet("Model");
            Assert.Equal("=L6*1.1", model.GetCell(6, 13).Formula);
            Assert.Equal("=N6*1.1", model.GetCell(6, 15).Formula);
            Assert.Equal(18d, model.GetCell(6, 11).Value);
            Assert.Equal(44d, model.GetCell(7, 14).Value);
            Assert.Equal(8d, model.GetCell(7, 9).Value);
            Assert.Equal("My row", model.GetCell(8, 1).Value);
            Assert.Equal(1d, model.GetCell(8, 3).Value);
        }

        [Fact]
        public void CheckRefusesANewModelThatIsNotNewerThanTheCustom()
        {
            var original = Original();
            var container = Load(Custom(), original, original);

            Assert.Throws<CustomIsMostRecentVersionException>(() =>
                new UpdaterPropertiesCheck().Run(container, Diff(container).StandardWorksheetsDiffed, true, new LoggerConfiguration().CreateLogger()));
        }

        [Fact]
        public void RefusesACustomWorkbookThatIsNotALanvoraModel()
        {
            var path = Path.Combine(Folder, "plain.xlsx");
            var workbook = new global::Aspose.Workbook();
            workbook.GetWorksheets().First().GetCell(1, 1).Value = 1;
            workbook.SaveCopyAs(path);

            Assert.Throws<global::QuavaNix.Exceptions.NotLanvoraWorkbookException>(() => new CustomUpdaterWorkbook(path));
        }
    }
}
