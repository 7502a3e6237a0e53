using System;
using System.Collections.Generic;
using System.IO;
using Lanvora.Tests.Fixtures;

namespace Lanvora.Tests.Updater
{
    /// <summary>
    /// Builds the original, custom and new model workbooks of an update with ModelWorkbookBuilder, and adds the
    /// names an update reads besides those the builder writes: the model checks section (the end of the working
    /// range), the front page's data source name and the MRQ column number in a cell.
    /// </summary>
    public class UpdaterModels : IDisposable
    {
        public const string Csin = "ABCDEF1234";
        /// <summary>
        /// For example, "z_ABCDEF1234_Revenue": the row names carry the csin.
        /// </summary>
        public const string Revenue = "z_" + Csin + "_Revenue";
        public const string Cost = "z_" + Csin + "_Cost";
        public const string Profit = "z_" + Csin + "_Profit";
        public const string Margin = "z_" + Csin + "_Margin";

        /// <summary>
        /// xUnit makes a new instance per test, so every test builds its workbooks in a fresh
        /// folder.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "lanvora-updater-" + Guid.NewGuid().ToString("N"));

        public UpdaterModels()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose() => Directory.Delete(Folder, true);

        /// <summary>A model of the given version whose MRQ is the given period, with the standard rows.</summary>
        public ModelWorkbookBuilder Model(string version, string mrq, List<string> periods = null)
        {
            var builder = new ModelWorkbookBuilder { ModelVersion = version, MostRecentPeriod = mrq, Csin = Csin };
            // null keeps the builder's default periods.
            if (periods != null)
            {
                builder.Periods = periods;
            }
            return builder;
        }

        /// <summary>Builds the model with a model checks row (the end of the working range) and the data source name.</summary>
        public string Build(ModelWorkbookBuilder builder)
        {
            // Added after every row the caller added, so the model checks row comes last.
            var path = builder.AddRow("MO_Section_ModelChecks", "Model Checks").Build(Folder);
            var workbook = new global::Aspose.Workbook(path);
            var frontPage = workbook.GetWorksheet("Front Page");
            frontPage.GetCell(1, 2).Value = "Lanvora";
            workbook.AddName("FP.DataSourceName", "='Front Page'!$B$1", true);
            // as in published models, the MRQ column number is a cell (Meta reads a constant name as "=10")
            frontPage.GetCell(2, 2).Value = builder.ColumnOf(builder.MostRecentPeriod);
            workbook.AddName("MO.MRFPColumnNumber", "='Front Page'!$B$2", true);
            workbook.Save();
            return path;
        }
    }
}
