namespace SourceFileManagement.SourceFiles
{
    /// <summary>
    /// Why a source file value was matched: the generators' and filters' notes, and the description similarity when a filter measured it.
    /// </summary>
    public class SourceFileValueMatchDetail
    {
        public SourceFileValueMatchDetail(string resultDetail, SimilarityInfo similarityInfo)
        {
            ResultDetail = resultDetail;
            SimilarityInfo = similarityInfo;
        }

        public string ResultDetail { get; }
        public SimilarityInfo SimilarityInfo { get; }

        /// <summary>
        /// Only the result detail is shown; the similarity is not part of the text.
        /// </summary>
        public override string ToString()
        {
            return ResultDetail;
        }
    }
}
