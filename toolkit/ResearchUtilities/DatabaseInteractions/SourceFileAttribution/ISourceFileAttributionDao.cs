/*
 * Contract for reading, storing, deleting and changing source file attribution items, and for
 * recording a model version against a csin and session. Reads are by csin and period. A single
 * modify call takes one list of items to add or update and one list to delete.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Castle.Core.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace ResearchUtilities.DatabaseInteractions.SourceFileAttribution
{
    public interface ISourceFileAttributionDao
    {
        Task<List<SourceFileAttributionItem>> GetAllByCsinAndPeriod(string csin, string period);
        Task<bool> StoreValueAttributes(List<SourceFileAttributionItem> items);
        Task<bool> DeleteValueAttributes(List<SourceFileAttributionItem> items);
        Task<bool> ModifyValueAttributes(
            string csin,
            List<SourceFileAttributionItem> itemsToAddOrUpdate,
            List<SourceFileAttributionItem> itemsToDelete);

        Task<bool> UpdateModelVersion(
            string csin,
            string sessionId,
            string modelVersion);
    }
}
