/*
 * Contract for fetching the new and original workbook files of a model version into a save
 * directory and returning both paths.
 */
using System;

namespace ToolkitUtilities.WorkbookFetcher
{
    public interface IWorkbookFetcher
    {
        NewAndOriginalPaths FetchNewAndOriginalFiles(String saveDir, String csin, QuavaNix.Construct.ModelVersion modelVersion, String periodOrderType, Boolean includeDriversWorksheet, String modelColorScheme);

    }
}
