/*
 * Runs the full company-specific row-name update for a new workbook against an original one, and
 * can fetch the latest published workbook to use as the original. Update compares all rows,
 * applies the identifier changes and then compares again. It throws if any non-equivalent pairs
 * remain, and it runs an extra pass when possible equivalent pairs remain. Finally it names all
 * company-specific rows and reloads the names. GetLatestWorkbookFromWebPortal looks up the latest
 * model for the workbook's CSIN, downloads it to a fresh temporary folder and opens it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QuavaNix;
using ResearchUtilities.StandardWorksheetRows.CompareCompanySpecificRows;
using ResearchUtilities.ModelDownload;
using MdsRequests.MdsFiles.Constructs;
using ResearchUtilities.WebPortal;
using Serilog;
using System.Net.Http;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using ResearchUtilities.NameCompanySpecificRows;
using ResearchUtilities.StandardWorksheetRows.Constructs;
using ResearchUtilities.StandardWorksheetRows.Exceptions;
using static ResearchUtilities.WebPortal.Constructs.ModelWorkbookTypes;

namespace ResearchUtilities.StandardWorksheetRows
{
    public class UpdateCompanySpecificRowsWrapper
    {
        private readonly LanvoraWorkbook newWorkbook;
        private readonly LanvoraWorkbook originalWorkbook;

        public UpdateCompanySpecificRowsWrapper(LanvoraWorkbook newWorkbook,
            LanvoraWorkbook originalWorkbook)
        {
            this.newWorkbook = newWorkbook;
            this.originalWorkbook = originalWorkbook;
        }

        /// <summary>
        /// Returns null when the request throws HttpRequestException or the lookup yields no model;
        /// other exceptions propagate. Only the first element of the returned tuple is used.
        /// </summary>
        public static async Task<LanvoraWorkbook> GetLatestWorkbookFromWebPortal(LanvoraWorkbook workbook, 
            IModelDownloader modelDownloader, 
            IWebPortalApi webPortalApi,
            ILogger logger)
        {
            ModelWorkbook modelWorkbook;
            try
            {
                (modelWorkbook, _) = await webPortalApi.GetLatestAndAllModelsByCsinAsync(workbook.Meta.Csin);
            }
            catch (HttpRequestException httpException)
            {
                logger.Information(httpException, $"Unable to connect to WP GraphQL API");
                return null;
            }

            if (null == modelWorkbook)
            {
                logger.Information($"LatestWorkbook from WP GraphQL API was empty");
                return null;
            }

            var latestWorkbook = modelWorkbook;

            // The model must have exactly one variant, because Single throws on zero or several.
            var latestFileResult = new FileResult
            {
                FileName = latestWorkbook.name,
                ModelVersionString = latestWorkbook.version,
                Csin = latestWorkbook.csin,
                FileUrl = latestWorkbook.variantsByDimensions.Single().downloadUrl
            };

            string fileName = latestFileResult.GetSafeExcelFileName();
            // A new GUID subfolder under the temp path keeps each download apart, so equal file
            // names cannot collide. The folder is not removed here.
            var downloadDir = Path.Combine(Path.GetTempPath(), "lanvora-row-name-qa", System.Guid.NewGuid().ToString());
            Directory.CreateDirectory(downloadDir);

            // The workbook is opened from this path, so the downloader must write the file under
            // the same safe file name.
            var filePath = Path.Combine(downloadDir, fileName);

            await modelDownloader.DownloadFilesAsync(new List<FileResult> { latestFileResult }, downloadDir, false, false);

            LanvoraWorkbook latestLanvoraWorkbook = new LanvoraWorkbook(new Aspose.Workbook(filePath));
            return latestLanvoraWorkbook;
        }

        public UpdateCompanySpecificRowIdentifiersResults Update(bool enableRowIdNaming = false)
        {
            // The first comparison finds which row pairs in the new workbook need their
            // company-specific names changed.
            var workbookRowComparer = new WorkbookRowComparer(newWorkbook, originalWorkbook);
            var workbookRowComparerResult = workbookRowComparer.CompareAllWorkbookRows();

            var updateCompanySpecificRowIdentifiers = new UpdateCompanySpecificRowIdentifiers(newWorkbook, originalWorkbook, workbookRowComparerResult);
            var results = updateCompanySpecificRowIdentifiers.Update();

            // A fresh comparison on the updated workbook checks the result; after the first update
            // it should find no non-equivalent pairs.
            var postUpdateWorkbookRowComparer = new WorkbookRowComparer(newWorkbook, originalWorkbook);
            var postUpdateWorkbookRowComparerResult = postUpdateWorkbookRowComparer.CompareAllWorkbookRows();

            // By the time this throws, the new workbook's names have already been changed.
            if (postUpdateWorkbookRowComparerResult.RowNonEquivalentPairs.Any())
            {
                throw new UpdateCompanySpecificRowIdentifiersException(
                    $"After running the UpdateCompanySpecificRowsWrapper tool, " +
                    $"there was {postUpdateWorkbookRowComparerResult.RowNonEquivalentPairs.Count} non-equivalent pairs when there should be 0. " +
                    "Please contact DI with the workbook attached for assistance.");
            }
            

            // Only the possible equivalent pairs from the fresh comparison are applied, and they
            // are appended to the same results object.
            if (postUpdateWorkbookRowComparerResult.PossibleRowEquivalentPairs.Any())
            {
                var postUpdateCompanySpecificRowIdentifiers = new UpdateCompanySpecificRowIdentifiers(newWorkbook, originalWorkbook, postUpdateWorkbookRowComparerResult);
                results = postUpdateCompanySpecificRowIdentifiers.UpdateOnlyPossibleEquivalentPairs(results);
            }

            // Naming runs after every identifier change, and the reload afterwards lets the names
            // manager see the names it created.
            var nameCompanySpecificRowsClient = new NameCompanySpecificRowsClient(enableRowIdNaming);
            nameCompanySpecificRowsClient.NameAllCompanySpecificRows(newWorkbook.Model);
            newWorkbook.NamesManager.Reload();

            return results;
        }

    }
}
