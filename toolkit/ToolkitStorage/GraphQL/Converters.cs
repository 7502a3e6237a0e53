/*
 * Copies a deserialized workbook's fields into the immutable Model; a missing earningsUpdateType
 * becomes an empty string, not null, because Nullable's ToString returns empty.
 */
using ToolkitStorage;

namespace ToolkitStorage.GraphQL
{
   public static class Converters
   {
      public static Model ToDomainObject(this ModelWorkbookTypes.ModelWorkbook mw)
      {
         return new Model(
            mw.csin, 
            mw.name, 
            mw.ticker,
            mw.primarySectorDisplayName, 
            mw.version, 
            mw.mostRecentFiscalPeriod, 
            mw.earningsUpdateType.ToString(),
            mw.modelUpdatedDatetime);
      }
   }
}
