/*
 * Asynchronous web portal queries: the files under a folder tree, the folder tree itself, and a
 * CSIN's model workbooks, either all of them or the latest, which may be null, together with the
 * whole series.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using static ResearchUtilities.WebPortal.Constructs.GraphqlTypes;
using ModelWorkbook = ResearchUtilities.WebPortal.Constructs.ModelWorkbookTypes.ModelWorkbook;

namespace ResearchUtilities.WebPortal
{
    public interface IWebPortalApi
    {
        Task<List<Resource>> GetFilesByFolderRecursiveAsync(FilesByFolderRecursiveParams apiParams);

        Task<List<Folder>> GetFolderTreeAsync();

        Task<List<ModelWorkbook>> GetModelWorkbooksByCsinAsync(string csin);

        Task<(ModelWorkbook? latestModel, List<ModelWorkbook> allModelsInSeries)> GetLatestAndAllModelsByCsinAsync(string csin);
    }
}
