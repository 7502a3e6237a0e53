/*
 * Opens SQLite connections in three ways: a file database or an in-memory one, both with the
 * schema and Dapper setup applied, or a bare in-memory one. The caller owns and disposes the
 * returned open connection.
 */
using System.Data.SQLite;

namespace ToolkitStorage
{
   public static class SQLiteHelpers
   {
      public static SQLiteConnection CreateOrOpenFileDb(string filePath)
      {
         var connection = new System.Data.SQLite.SQLiteConnection("DataSource=" + filePath);
         connection.Open();
         connection.CreateTablesIfNotExistsAndSetUpDapper();

         return connection;
      }

      public static SQLiteConnection CreateAndInitializeInMemoryDb()
      {
         // Each ":memory:" connection is its own database, gone once this connection closes.
         var connection = new System.Data.SQLite.SQLiteConnection("DataSource=:memory:");
         connection.Open();
         connection.CreateTablesIfNotExistsAndSetUpDapper();

         return connection;
      }

      /// <summary>
      /// No tables and no DateTimeOffset handler; CreateTablesIfNotExistsAndSetUpDapper must run
      /// before repository use.
      /// </summary>
      public static SQLiteConnection CreateEmptyInMemoryDb()
      {
         var connection = new System.Data.SQLite.SQLiteConnection("DataSource=:memory:");
         connection.Open();

         return connection;
      }
   }
}
