/*
 * Tests ModelRepository on a SQLite file unique to each test instance. Models and the last full
 * update time survive closing and reopening the connection, and FuzzyFind matches on ticker or
 * name. A failed batch does not stop a later one, and an upsert with an older update time leaves
 * the newer row in place. DeleteAllModels leaves no models. Each connection comes from
 * SQLiteHelpers.CreateOrOpenFileDb, and Dispose deletes the file.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using ToolkitStorage;
using Xunit;

namespace Lanvora.Tests.Services
{
    public class ModelRepositoryTests : IDisposable
    {
        private readonly string dbPath = Path.Combine(Path.GetTempPath(), "lanvora-models-" + Guid.NewGuid() + ".db");

        public void Dispose()
        {
            // Finalizers of SQLite objects not yet released may still hold the file open, so they
            // are run first to let the delete succeed. An IOException that remains is ignored.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try { File.Delete(dbPath); } catch (IOException) { }
        }

        /// <summary>
        /// Only CSIN, name, ticker, version and update time vary; sector, period and update type
        /// are fixed.
        /// </summary>
        private static Model NewModel(string csin, string name, string ticker, string version, DateTimeOffset updated)
        {
            return new Model(csin, name, ticker, "Technology", version, "Q3 2024", "Earnings", updated);
        }

        [Fact]
        public void StoresModelsInAFileAndFindsThemAgain()
        {
            var updated = new DateTimeOffset(2024, 5, 1, 12, 0, 0, TimeSpan.Zero);
            using (var connection = SQLiteHelpers.CreateOrOpenFileDb(dbPath))
            {
                var repository = new ModelRepository(connection);
                repository.UpsertModels(new[]
                {
                    NewModel("AAPL01", "Apple Inc.", "AAPL US", "1.0", updated),
                    NewModel("MSFT01", "Microsoft Corporation", "MSFT US", "2.0", updated),
                });
                repository.SetLastFullUpdateTimestamp(updated);
            }

            // A fresh connection reads back what the first one wrote, so the data lives in the
            // file.
            using (var connection = SQLiteHelpers.CreateOrOpenFileDb(dbPath))
            {
                var repository = new ModelRepository(connection);
                var models = repository.GetAllModels().ToList();

                Assert.Equal(new[] { "AAPL01", "MSFT01" }, models.Select(m => m.CSIN).OrderBy(c => c));
                Assert.Equal(updated, models.Single(m => m.CSIN == "MSFT01").MostRecentUpdateTime);
                Assert.Equal(updated, repository.GetLastFullUpdateTimestamp());
                // A lower-case ticker fragment and a name fragment each find the intended model
                // first.
                Assert.Equal("MSFT01", FuzzyFind.Find(models, "msft").First().CSIN);
                Assert.Equal("AAPL01", FuzzyFind.Find(models, "Apple").First().CSIN);
            }
        }

        [Fact]
        public void ABatchAfterAFailedBatchIsStillSaved()
        {
            var updated = new DateTimeOffset(2024, 5, 1, 12, 0, 0, TimeSpan.Zero);
            using (var connection = SQLiteHelpers.CreateOrOpenFileDb(dbPath))
            {
                var repository = new ModelRepository(connection);
                // a model without a name: the Models table requires one
                Assert.Throws<SQLiteException>(() => repository.UpsertModels(new[] { NewModel("AAPL01", null, "AAPL US", "1.0", updated) }));
                // The repository and connection stay usable after the exception, and this batch is
                // saved.
                repository.UpsertModels(new[] { NewModel("MSFT01", "Microsoft Corporation", "MSFT US", "2.0", updated) });
            }

            using (var connection = SQLiteHelpers.CreateOrOpenFileDb(dbPath))
            {
                // Only the second batch's model is in the file; nothing of the failed one was
                // kept.
                Assert.Equal(new[] { "MSFT01" }, new ModelRepository(connection).GetAllModels().Select(m => m.CSIN));
            }
        }

        [Fact]
        public void AnOlderUpsertDoesNotOverwriteANewerModel()
        {
            var newer = new DateTimeOffset(2024, 5, 2, 0, 0, 0, TimeSpan.Zero);
            using (var connection = SQLiteHelpers.CreateOrOpenFileDb(dbPath))
            {
                var repository = new ModelRepository(connection);
                repository.UpsertModel(NewModel("AAPL01", "Apple Inc.", "AAPL US", "2.0", newer));
                // This upsert has the same CSIN and an update time one day older, so the stored
                // version 2.0 is kept. For MSFT01 the later upsert is a day newer, so 3.0 replaces
                // 1.0.
                repository.UpsertModel(NewModel("AAPL01", "Apple Inc.", "AAPL US", "1.0", newer.AddDays(-1)));
                repository.UpsertModel(NewModel("MSFT01", "Microsoft Corporation", "MSFT US", "1.0", newer));
                repository.UpsertModel(NewModel("MSFT01", "Microsoft Corporation", "MSFT US", "3.0", newer.AddDays(1)));

                var models = repository.GetAllModels().ToDictionary(m => m.CSIN);
                Assert.Equal("2.0", models["AAPL01"].MostRecentVersion);
                Assert.Equal("3.0", models["MSFT01"].MostRecentVersion);

                repository.DeleteAllModels();
                Assert.Empty(repository.GetAllModels());
                // No timestamp was set in this test, so null is what the repository returns when
                // none is stored.
                Assert.Null(repository.GetLastFullUpdateTimestamp());
            }
        }
    }
}
