/*
 * Holds a filing's source name, identifier, optional sequence number and original URI, set through
 * the constructor and left mutable afterwards.
 */
namespace SourceFileManagement.TableGenerator.Constructs
{
    public class FilingMetadata
    {
        public FilingMetadata(string filingSource, string filingId, int? sequence, string originalFilingUri)
        {
            FilingSource = filingSource;
            FilingId = filingId;
            Sequence = sequence;
            OriginalFilingUri = originalFilingUri;
        }
        public string FilingSource { get; set; }
        public string FilingId { get; set; }
        /// <summary>
        /// Sequence may be null when a filing has none.
        /// </summary>
        public int? Sequence { get; set; }
        public string OriginalFilingUri { get; set; }
    }
}
