/*
 * Keeps source-file attribution items in S3 as one JSON array per csin and period. Changes are
 * applied by reading the whole file, merging additions and deletions in memory by each item's
 * unique key, and uploading the full list back. A missing file reads as an empty list, so the
 * first write for a period creates its file. Model-version updates list every object under the
 * csin prefix and rewrite each file concurrently.
 */
using Aws;
using QuavaNix;
using Newtonsoft.Json;
using ResearchUtilities.DatabaseInteractions.Utilities;
using Polly.Caching;
using ResearchUtilities.Enums;
using ResearchUtilities.Logging;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ResearchUtilities.DatabaseInteractions.SourceFileAttribution
{
    public class S3SourceFileAttributionDao : ISourceFileAttributionDao
    {
        /// <summary>
        /// Top-level prefix for every key this class builds; UpdateModelVersion lists objects under
        /// the csin-level prefix derived from it.
        /// </summary>
        public const string SfaPrefix = "source-file-attribution";
        private readonly IS3DataFileClient<List<SourceFileAttributionItem>> client;
        private readonly ILogger logger;
        private readonly HardcoderErrorHandler errorHandler;

        public static string GetS3CsinPrefix(string csin)
        {
            return SfaPrefix + "/" + csin;
        }

        /// <summary>
        /// Example: csin "C1" and period "P1" give "source-file-attribution/C1/P1/latest.json", and
        /// the prefix for "C1" alone is "source-file-attribution/C1".
        /// </summary>
        public static string GetS3ObjectKey(string csin, string period)
        {
            return GetS3CsinPrefix(csin) + "/" + period + "/latest.json";
        }

        public S3SourceFileAttributionDao(AwsCredentials credentials, string bucketName, ILogger? logger, Amazon.RegionEndpoint? regionEndpoint = null)
        {
            // The same logger fallback is given to the client, so the client's own logging is
            // silent when no logger is passed. A null region endpoint is handed to the client as
            // is.
            this.client = new S3DataFileClient<List<SourceFileAttributionItem>>(credentials, bucketName, logger ?? SerilogHelpers.CreateSilentLogger(), regionEndpoint);
            this.errorHandler = new HardcoderErrorHandler(DataMappingToolEnum.SourceFileAttribution);
            this.logger = logger ?? SerilogHelpers.CreateSilentLogger();
        }

        // for testing purposes
        public S3SourceFileAttributionDao(IS3DataFileClient<List<SourceFileAttributionItem>> client, ILogger? logger)
        {
            // The injected client replaces the one built from credentials and bucket name;
            // everything else matches the other constructor.
            this.client = client;
            this.errorHandler = new HardcoderErrorHandler(DataMappingToolEnum.SourceFileAttribution);
            this.logger = logger ?? SerilogHelpers.CreateSilentLogger();
        }

        public async Task<bool> StoreValueAttributes(List<SourceFileAttributionItem> items)
        {
            throw new NotSupportedException("Use ModifyValueAttributes instead.");
        }

        public async Task<bool> DeleteValueAttributes(List<SourceFileAttributionItem> items)
        {
            throw new NotSupportedException("Use ModifyValueAttributes instead.");
        }

        /// <summary>
        /// Modify source-file attribution (SFA) data in S3.
        /// Will fetch a SFA data file any time a file is to be modified. The file will then be re-uploaded with the modifications.
        /// Since S3 does not support item level modification on a file this seemed to be the only way to support functionality
        /// similar to the old WQA/Mongo SFA API functionality.
        /// Since multiple users/processes could attempt modify the same file at the same time, this functionality should not be relied
        /// upon to make mission critical modifications to data. To fix this, a file lock or queued file write system could be used.
        /// The SFA data model does not have entities anywhere near that mission critical to warrant extra development hours at this time.
        /// </summary>
        public async Task<bool> ModifyValueAttributes(string csin, List<SourceFileAttributionItem> itemsToAddOrUpdate, List<SourceFileAttributionItem> itemsToDelete)
        {

            // Both lists are split by Period because each period lives in its own file. Every item
            // needs a non-null Period, since ToDictionary rejects a null key.
            var addOrUpdateItems =
                itemsToAddOrUpdate.GroupBy(i => i.Period)
                .ToDictionary(grp => grp.Key);
            var deleteItems =
                itemsToDelete.GroupBy(i => i.Period)
                .ToDictionary(grp => grp.Key);

            // Example: additions in P1 and P2 plus deletions in P2 and P3 give periods P1, P2 and
            // P3. P1 then gets an empty delete list and P3 an empty add list.
            var periodsToUpdate = addOrUpdateItems.Keys.Union(deleteItems.Keys).ToList();

            var errorOccurred = false;
            foreach (var period in periodsToUpdate)
            {
                // Each period is read, merged and uploaded on its own. A failure in one period is
                // logged and the loop continues, periods already uploaded stay changed, and the
                // method returns false if any period failed.
                try
                {
                    await ModifyValueAttributesForPeriod(
                        csin,
                        period,
                        addOrUpdateItems.TryGetValue(period, out var addOrUpdateForPeriod)
                            ? addOrUpdateForPeriod.ToList()
                            : new List<SourceFileAttributionItem>(),
                        deleteItems.TryGetValue(period, out var deleteForPeriod)
                            ? deleteForPeriod.ToList()
                            : new List<SourceFileAttributionItem>());

                    errorHandler.LogInfo(logger, "Successfully modified SFA data file contents for " + csin + "/" + period);
                }
                catch (Exception e)
                {
                    errorHandler.LogExceptionAsError(logger, e, "Unexpected error occurred while modifying SFA data file contents for " + csin + "/" + period + ".");
                    errorOccurred = true;
                }
            }

            return !errorOccurred;
        }

        private async Task ModifyValueAttributesForPeriod(string csin, string period, List<SourceFileAttributionItem> itemsToAddOrUpdate, List<SourceFileAttributionItem> itemsToDelete)
        {
            // fetch the CSIN and period level .json
            var existingItemsForCsinPeriod = await GetAllByCsinAndPeriod(csin, period);

            var fetchStatus = existingItemsForCsinPeriod.Any()
                ? "Existing SFA data file in S3 was fetched for " + csin + "/" + period + "."
                : "No previous SFA data file exists in S3 for for " + csin + "/" + period + ".";
            errorHandler.LogInfo(logger, fetchStatus + $" {itemsToAddOrUpdate.Count} will be added/updated, {itemsToDelete.Count} will be deleted.");

            // Building this dictionary throws if the existing file holds two items with the same
            // unique key. That exception reaches the caller's catch and fails the period without
            // uploading.
            var modifiedSfaItems =
                existingItemsForCsinPeriod.Any() ?
                    existingItemsForCsinPeriod.ToDictionary(i => i.GetUniqueKey(), i => i) :
                    new Dictionary<(string, string, double), SourceFileAttributionItem>();


            // add / update items
            foreach (var item in itemsToAddOrUpdate)
            {
                // Adding is an overwrite by the key (Period, ZName, ModelValue). An item with a
                // new ModelValue becomes a separate entry rather than a change to the old one, and
                // the last duplicate in the list wins.
                modifiedSfaItems[item.GetUniqueKey()] = item;
            }

            // delete items
            foreach (var itemToDelete in itemsToDelete)
            {
                // Deletes run after adds, so an item present in both lists ends up removed. A
                // missing key only logs a warning and does not fail the period.
                if (modifiedSfaItems.ContainsKey(itemToDelete.GetUniqueKey()))
                {
                    modifiedSfaItems.Remove(itemToDelete.GetUniqueKey());
                }
                else
                {
                    errorHandler.LogWarning(logger, "Attempting to delete SFA item for " + csin + "/" + period + " failed because item did not exist in the SFA data. This can be because multiple people/processes are deleting/modifying items from the same file.");
                }
            }

            // post the modified CSIN and period level .json 
            await client.UploadDataModelAsJsonAsync(GetS3ObjectKey(csin, period), modifiedSfaItems.Values.ToList());

        }

        public async Task<List<SourceFileAttributionItem>> GetAllByCsinAndPeriod(string csin, string period)
        {
            var objectKey = GetS3ObjectKey(csin, period);
            // A null result from the client becomes an empty list, so callers never receive null.
            return await client.GetJsonFileAsDataModelAync(objectKey) ?? new List<SourceFileAttributionItem>();
        }

        public async Task<bool> UpdateModelVersion(string csin, string sessionId, string modelVersion)
        {
            // Every period file under the csin prefix is rewritten. The listing call sits outside
            // the try, so its failure propagates instead of returning false.
            var objectKeys = await client.GetAllObjectKeysAsync(GetS3CsinPrefix(csin));
            var tasksToUpdateModelVersionForDataFile = objectKeys
                .Select(k => UpdateModelVersionForFile(k, sessionId, modelVersion))
                .ToList();
            // WhenAll waits for every file task and rethrows if any failed. Files that did upload
            // keep the new version even when false is returned. With no keys, the empty WhenAll
            // completes and true is returned.
            try
            {
                await Task.WhenAll(tasksToUpdateModelVersionForDataFile);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private async Task UpdateModelVersionForFile(string key, string sessionId, string modelVersion)
        {
            var existingItems = await client.GetJsonFileAsDataModelAync(key);
            // A listed key that reads back as null is logged and treated as nothing to update, not
            // as a failure.
            if (existingItems == null)
            {
                errorHandler.LogWarning(logger, "Expected to find data file at " + key + " but it did not exist. This occurred while updating model version to " + modelVersion + " for SFA data with session id " + sessionId);
                return;
            }
            // An empty file is left as it is and not re-uploaded.
            if (!existingItems.Any())
            {
                return;
            }

            errorHandler.LogInfo(logger, "Updating model version to " + modelVersion + " for SFA items in current session in existing SFA data file: " + key);
            foreach (var item in existingItems)
            {
                // Only items written in the given session get the new version; items from other
                // sessions in the same file keep theirs. The file is uploaded even when no item
                // matched.
                if (item.SessionId == sessionId)
                {
                    item.ModelVersion = modelVersion;
                }
            }

            try
            {
                await client.UploadDataModelAsJsonAsync(key, existingItems);
                errorHandler.LogInfo(logger, "Successfully updated model version for existing SFA items in data file: " + key);
            }
            catch (Exception e)
            {
                errorHandler.LogExceptionAsError(logger, e, "Encountered an error uploading modified data file at " + key + " when updating model version for existing SFA items.");
                // Rethrowing after logging faults this task, so UpdateModelVersion's WhenAll
                // reports false.
                throw;
            }
        }
    }
}
