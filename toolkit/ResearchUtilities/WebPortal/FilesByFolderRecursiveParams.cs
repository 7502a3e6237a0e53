/*
 * Holds the optional filters for a recursive file-by-folder query; latest-version filtering is on
 * unless a caller clears it.
 */
namespace ResearchUtilities.WebPortal;

public class FilesByFolderRecursiveParams
{
    public string CompanyNameContains { get; set; }

    public string Csin { get; set; }

    public string FileName { get; set; }

    public string FolderId { get; set; }

    public string TickerContains { get; set; }

    public bool LatestVersion { get; set; } = true;
}
