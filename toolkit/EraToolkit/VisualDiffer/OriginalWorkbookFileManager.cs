/*
 * Opens the two workbooks that a visual diff compares. The modified workbook's path goes to the
 * base class, and `LoadModifiedWorkbook` reads it back through `ModifiedWorkbookTempPath`.
 * `HandleOriginalWorkbookPath` must run before `LoadOriginalWorkbook`, since it is the only place
 * that sets `OriginalWorkbookTempPath`.
 */
using QuavaNix;
using FileManagement;
using ResearchUtilities.MiscUtilities.Exceptions;
using ResearchUtilities.MdsRequests;
using XlInterface;

namespace EraToolkit.VisualDiffer
{
    public class OriginalNewFileManager : ApplicationFileManager
    {
        public string OriginalWorkbookTempPath { get; private set; }
        public string NewWorkbookTempPath { get; private set; }


        public OriginalNewFileManager(string modifiedWorkbookPath): base(modifiedWorkbookPath)
        {
        }


        public void HandleOriginalWorkbookPath(string jwt, LanvoraWorkbook modifedWorkbook, string originalWorkbookPath = null)
        {
            // A path the caller supplies wins. Only when it is null is the latest file fetched for
            // the modified workbook's `Csin` into the instance temp directory.
            OriginalWorkbookTempPath = originalWorkbookPath != null ? originalWorkbookPath : new LatestWorkbookFetcher(jwt).GetLatestFile(modifedWorkbook.Meta.Csin, TempFileManager.InstanceTempDir); ;

            // A null result from the fetch is raised here, before any load tries to open it.
            if (OriginalWorkbookTempPath == null)
            {
                throw new NullOriginalWorkbookPathException();
            }
        }


        public LanvoraWorkbook LoadModifiedWorkbook()
        {
            return LoadVisualDifferWorkbook(ModifiedWorkbookTempPath);
        }


        public LanvoraWorkbook LoadOriginalWorkbook()
        {
            return LoadVisualDifferWorkbook(OriginalWorkbookTempPath);
        }


        /// <summary>
        /// Both loads share this path, so each gives a new `LanvoraWorkbook` over a freshly opened
        /// Aspose workbook.
        /// </summary>
        private LanvoraWorkbook LoadVisualDifferWorkbook(string path)
        {
            return new LanvoraWorkbook(new Aspose.Workbook(path));
        }
    }
}
