/*
 * Immutable snapshot of one model row, built either from a workbook response or by Dapper from the
 * Models table, and printed in log messages.
 */
using System;

namespace ToolkitStorage
{
   public class Model
   {
      /// <summary>
      /// With no setters, Dapper fills this constructor, so its parameters must keep matching the
      /// names and types of the columns GetAllModels selects.
      /// </summary>
      public Model(string csin, string name, string ticker, string primarySectorDisplayName, string mostRecentVersion, string mostRecentFiscalPeriod, string mostRecentUpdateType, DateTimeOffset? mostRecentUpdateTime)
      {
         CSIN = csin;
         Name = name;
         Ticker = ticker;
         PrimarySectorDisplayName = primarySectorDisplayName;
         MostRecentVersion = mostRecentVersion;
         MostRecentFiscalPeriod = mostRecentFiscalPeriod;
         MostRecentUpdateType = mostRecentUpdateType;
         MostRecentUpdateTime = mostRecentUpdateTime;
      }
      public string CSIN { get; }
      public string Name { get; }
      public string Ticker { get; }
      public string PrimarySectorDisplayName { get; }
      public string MostRecentVersion { get; }
      public string MostRecentFiscalPeriod { get; }

      public string MostRecentUpdateType { get; }

      public DateTimeOffset? MostRecentUpdateTime { get; }

      /// <summary>
      /// Slash-joined fields; a null ticker or update time prints as nothing between slashes.
      /// </summary>
      public override string ToString()
      {
         return $"{CSIN}/{Name}/{Ticker}/{PrimarySectorDisplayName}/{MostRecentVersion}/{MostRecentFiscalPeriod}/{MostRecentUpdateType}/{MostRecentUpdateTime}";
      }
   }
}
