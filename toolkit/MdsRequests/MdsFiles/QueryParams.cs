/*
 * Query-string key names for filtering excel-files listings, used as keys of the queryParams
 * dictionary given to GetFileResults; GetLatestFile uses FilterCsinIs.
 */
namespace MdsRequests.MdsFiles
{
    public static class QueryParams
    {
        public static string FilterCompanyIdIs => "company__company_id";

        public static string FilterCompanyNameContains => "company__company_name__icontains";

        public static string FilterCsinIs => "csin";

        public static string FilterFilenameIs => "filename__iexact";

        public static string FilterFilenameContains => "filename__icontains";

        public static string FilterIsLatestVersion => "is_latest_version";

        public static string FilterModelVersionPeriodIs => "model_version__period";

        public static string FilterModelVersionRevisionIs => "model_version__revision";

        public static string FilterCompanyTickersContains => "company__tickers__icontains";

        public static string FilterFolderPathStartsWith => "folder_path__startswith";

        /// <summary>
        /// Unlike the Filter keys this is not a match condition; GetFileResults still follows Next
        /// links whatever its value.
        /// </summary>
        public static string PageSize => "page_size";

    }
}
