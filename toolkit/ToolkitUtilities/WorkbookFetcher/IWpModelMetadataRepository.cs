/*
 * Contract for looking up model metadata asynchronously, either for the latest model or for a
 * named version, using the same period-order, drivers and color-scheme arguments as the fetcher.
 */
using System;
using System.Threading.Tasks;

namespace ToolkitUtilities.WorkbookFetcher
{
    public interface IWpModelMetadataRepository
    {
        Task<WpModelMetadata> GetLatestModelMetadataAsync(String csin, String periodOrderType, Boolean includeDriversWorksheet, String modelColorScheme);

        Task<WpModelMetadata> GetModelMetadataAsync(String csin, String modelVersion, String periodOrderType, Boolean includeDriversWorksheet, String modelColorScheme);
    }
}
