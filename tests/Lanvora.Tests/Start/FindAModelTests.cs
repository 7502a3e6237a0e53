/*
 * Runs Find a Model end to end. The back-end server serves one model, and three private static
 * endpoint fields are redirected to it. The local model cache is deleted so start-up fetches the
 * list. The test then opens the search window, selects the served company in its list box on the
 * window's thread, and presses its only button. It ends when the download is logged and Excel has
 * an active workbook.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lanvora.Tests.Fixtures;
using Lanvora.Tests.Services;
using SearchAndDownloadUI;
using ToolkitStorage.GraphQL;
using ToolkitUtilities.WorkbookFetcher;
using Updater.VariantPreferenceFetcher;
using Xunit;

namespace Lanvora.Tests.Start
{
    [Collection("Aspose")]
    public class FindAModelTests
    {
        /// <summary>
        /// Sets a private static string field by reflection; the value stays for the rest of the
        /// process.
        /// </summary>
        private static void PointAt(Type type, string field, string url) =>
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, url);

        [Fact]
        public void FindAModelListsTheServedModelsAndOpensTheOneDownloaded()
        {
            using (var services = new ServicesData())
            {
                services.AddModel(new ModelWorkbookBuilder { CompanyName = "Served Company" }.AddWorksheet("Drivers"), 1);
                PointAt(typeof(ModelWorkbookGetter), "ModelWorkbooksUrl", services.BaseUrl + "model-workbooks");
                PointAt(typeof(WpModelMetadataRepository), "BaseUrl", services.BaseUrl + "model-workbooks");
                PointAt(typeof(VariantPreferenceFetcher), "BaseGraphQLUrl", services.BaseUrl + "graphql");
                System.IO.File.Delete(ToolkitUtilities.WellKnownPaths.ToolkitStorageDbPath); // as first installed: no models cached
                using (var started = new StartedAddIn(true))
                {
                    // One upserted model shows the cache was filled from the server before the
                    // window is opened.
                    started.WaitForLog("Upserted 1 models");
                    started.Press("findAModelButton");

                    SearchAndDownloadWindow window = null;
                    // The window appears some time after the press. The lambda keeps the form it
                    // finds, so window is set once the wait ends.
                    started.WaitFor(() => (window = Application.OpenForms.OfType<SearchAndDownloadWindow>().FirstOrDefault()) != null, "showing the window");
                    var results = window.Controls.OfType<ListBox>().Single();
                    // The list box and button are changed through Invoke, on the window's own
                    // thread. FindIndex gives -1 if no item names the company.
                    window.Invoke(new Action(() =>
                    {
                        results.SelectedIndex = results.Items.Cast<object>().ToList().FindIndex(i => i.ToString().Contains("Served Company"));
                        window.Controls.OfType<Button>().Single().PerformClick();
                    }));

                    started.WaitForLog("Downloaded Served Company");
                    started.WaitFor(() => started.Excel.ActiveWorkbook != null, "opening the downloaded model");
                }
            }
        }
    }
}
