/*
 * Sets up a SQLite database for model storage: it creates the Models, LastFullUpdate and
 * ToolkitDbVersion tables if they are missing, stamps a schema version the first time, and
 * registers a Dapper handler so DateTimeOffset values are stored as round-trip text. The setup
 * method must run on an open connection before any query that reads or writes DateTimeOffset
 * columns.
 */
using Dapper;
using System;
using System.Data.SQLite;

namespace ToolkitStorage
{
   public class DateTimeOffsetHandler : SqlMapper.TypeHandler<DateTimeOffset>
   {
      public static readonly DateTimeOffsetHandler Default = new DateTimeOffsetHandler();

      public override DateTimeOffset Parse(object value)
      {
         // The cast throws InvalidCastException if the column holds anything but text;
         // RoundtripKind keeps the stored offset, so a value written by SetValue parses back to
         // the same instant and offset.
         var text = (string)value;
         var parsed = DateTimeOffset.Parse(text, null, System.Globalization.DateTimeStyles.RoundtripKind);
         return parsed;
      }

      public override void SetValue(System.Data.IDbDataParameter parameter, DateTimeOffset value)
      {
         // The "o" format is fixed-width ISO 8601 with seven fractional digits and the offset, so
         // SQL text comparison of these values follows time order when their offsets agree.
         parameter.Value = value.ToString("o");
      }
   }

   public static class DbSetup 
   {
      private const string CreateVersionTableSQL = "CREATE TABLE IF NOT EXISTS " +
                                                    "ToolkitDbVersion(Version TEXT NOT NULL)";

      private const string CreateLastFullUpdateTableSQL = "CREATE TABLE IF NOT EXISTS " +
                                                    "LastFullUpdate(Timestamp TEXT NOT NULL)";

      private const string CreateModelsTableSQL = @"
CREATE TABLE IF NOT EXISTS
Models(CSIN TEXT PRIMARY KEY NOT NULL,
       Name TEXT NOT NULL,
       Ticker TEXT NULL,
       PrimarySectorDisplayName TEXT NOT NULL,
       MostRecentVersion TEXT NOT NULL,
       MostRecentFiscalPeriod TEXT NOT NULL,
       MostRecentUpdateType TEXT NOT NULL,
       MostRecentUpdateTime TEXT,
       CreatedTimestampUtc TEXT DEFAULT CURRENT_TIMESTAMP,
       UpdatedTimestampUtc TEXT DEFAULT CURRENT_TIMESTAMP)";

      public static void CreateTablesIfNotExistsAndSetUpDapper(this SQLiteConnection db)
      {
         db.Execute(CreateModelsTableSQL);
         db.Execute(CreateLastFullUpdateTableSQL);
         db.Execute(CreateVersionTableSQL);

         // Only an empty version table is stamped, so a database that already holds a version
         // keeps it unchanged; nothing here migrates an older schema.
         if (!db.HasSchemaVersion())
         {
            db.SetSchemaVersion(LatestSchemaVersion);
         }

         // Removing Dapper's built-in DateTimeOffset mapping first lets the handler below take
         // over for both parameters and result columns.
         SqlMapper.RemoveTypeMap(typeof(DateTimeOffset));
         SqlMapper.AddTypeHandler(DateTimeOffsetHandler.Default);         
      }

      /// <summary>
      /// Stored as the text "0.1", which GetSchemaVersion parses back.
      /// </summary>
      internal static Version LatestSchemaVersion => new Version(0, 1);

      internal static Version GetSchemaVersion(this SQLiteConnection db)
      {
         // Expects the single row SetSchemaVersion leaves; on an empty table the text is null and
         // the Version constructor throws.
         return new Version(db.ExecuteScalar<string>("SELECT Version from ToolkitDbVersion"));
      }

      internal static bool HasSchemaVersion(this SQLiteConnection db)
      {
         return db.ExecuteScalar<int>("SELECT Count(*) from ToolkitDbVersion") > 0;
      }

      internal static void SetSchemaVersion(this SQLiteConnection db, Version version)
      {
         // Delete and insert commit together, so the table ends with exactly one row.
         var tx = db.BeginTransaction();
         db.Execute("DELETE FROM ToolkitDbVersion");
         db.Execute("INSERT INTO ToolkitDbVersion(Version) VALUES(@Version)", new {Version = version.ToString()});
         tx.Commit();
      }
   }
}
