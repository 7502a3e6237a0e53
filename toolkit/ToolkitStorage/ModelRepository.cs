using Dapper;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ToolkitStorage
{
   public class ModelRepository : IModelRepository
   {
      private readonly SQLiteConnection sqliteConnection;
      private readonly ILogger logger;

      public ModelRepository(SQLiteConnection sqliteConnection, ILogger logger = null)
      {
         this.sqliteConnection = sqliteConnection;
         // With no logger given, a Serilog logger with no sinks is used, so messages go nowhere.
         this.logger = logger ?? new LoggerConfiguration().CreateLogger();

         this.logger.Information("ModelRepository initialized. SQLite version: " + sqliteConnection.ServerVersion);
      }

      public ModelRepository(string dbFilePath, ILogger logger = null) : this(SQLiteHelpers.CreateOrOpenFileDb(dbFilePath), logger)
      {
      }
      
      public void UpsertModel(Model model)
      {
         // Explantion - we upsert at times "behind" the actual version and we don't want them to
         // overwrite the "true" version, hence the "AND MostRecentUpdateTime > @MostRecentUpdateTime" check
         // UPSERT was not supported by older versions of SQLite, hence the odd SQL doing the update
         // first and then if the update failed we insert (see the Changes() check below)
         if (sqliteConnection.ExecuteScalar<int>(
            "SELECT COUNT(*) from Models where CSIN = @CSIN AND MostRecentUpdateTime > @MostRecentUpdateTime", model) > 0)
         {
            // Don't act. The model in the DB is actually newer than the updateTime of this model.
         }
         else
         {
            // Both statements run in one Execute. Changes() reads the UPDATE's row count, so the
            // INSERT runs only when no row had this CSIN. A stored row with an equal
            // MostRecentUpdateTime is not newer, so it gets rewritten.
            try
            {
               sqliteConnection.Execute(@"
UPDATE Models
SET Name=@Name, Ticker=@Ticker, PrimarySectorDisplayName=@PrimarySectorDisplayName, MostRecentVersion=@MostRecentVersion, 
    MostRecentFiscalPeriod=@MostRecentFiscalPeriod, MostRecentUpdateType=@MostRecentUpdateType, MostRecentUpdateTime=@MostRecentUpdateTime
WHERE CSIN = @CSIN;

INSERT INTO Models(CSIN, Name, Ticker, PrimarySectorDisplayName, MostRecentVersion, MostRecentFiscalPeriod, MostRecentUpdateType, MostRecentUpdateTime)
SELECT @CSIN, @Name, @Ticker, @PrimarySectorDisplayName, @MostRecentVersion, @MostRecentFiscalPeriod, @MostRecentUpdateType, @MostRecentUpdateTime
WHERE (Select Changes() = 0);
",
                  model);
            }
            catch (Exception)
            {
               logger.Warning(string.Format("Upsert failed on model: {0}", model));
               try
               {
                  // Reported to help diagnose issues.
                  logger.Information("SQLite version: " + sqliteConnection.ServerVersion);
               }
               catch (Exception)
               {
                  // Nevermind, don't want to get involved with the real issue.
               }

               // Rethrown, so inside UpsertModels the transaction is disposed without Commit and
               // the whole batch rolls back.
               throw;
            }
         }
      }

      public IEnumerable<Model> GetAllModels()
      {
         return sqliteConnection.Query<Model>(
            @"SELECT CSIN, Name, Ticker, PrimarySectorDisplayName, MostRecentVersion, MostRecentFiscalPeriod, MostRecentUpdateType, MostRecentUpdateTime from Models");
      }

      public void DeleteAllModels()
      {
         sqliteConnection.Execute(@"DELETE FROM Models");
         // Clearing models also clears the full-update time, so GetLastFullUpdateTimestamp returns
         // null afterwards.
         sqliteConnection.Execute(@"DELETE FROM LastFullUpdate");
      }

      public DateTimeOffset? GetLastFullUpdateTimestamp()
      {
         var ts = sqliteConnection.QuerySingleOrDefault<DateTimeOffset>(
            @"SELECT Timestamp from LastFullUpdate");

         // An empty table gives default, reported as null. A stored value equal to
         // default(DateTimeOffset) is reported as null too.
         return ts == default(DateTimeOffset) ? (DateTimeOffset?)null : ts;
      }

      public void SetLastFullUpdateTimestamp(DateTimeOffset timestamp)
      {
         // The delete and insert commit together, so the table holds at most one timestamp.
         var tx = sqliteConnection.BeginTransaction();
         sqliteConnection.Execute("DELETE FROM LastFullUpdate");
         sqliteConnection.Execute("INSERT INTO LastFullUpdate(Timestamp) VALUES(@Timestamp)", new { Timestamp = timestamp });
         tx.Commit();
      }

      public void UpsertModels(IEnumerable<Model> models)
      {
         // All upserts share one transaction. If any throws, Commit is never reached and none of
         // the batch is kept.
         using (var tx = sqliteConnection.BeginTransaction())
         {
            foreach (var model in models)
            {
               UpsertModel(model);
            }

            tx.Commit();
         }
      }
   }
}
