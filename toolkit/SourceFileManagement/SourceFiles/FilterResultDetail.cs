/*
 * Pairs a result message with optional similarity scores and a low-similarity flag; ToString
 * returns only the message, so printing it drops the scores.
 */
#nullable enable
namespace SourceFileManagement.SourceFiles
{
    public class FilterResultDetail
    {
        public string ResultDetail { get; set; }
        public (double relative, double previousRelative, bool isLowSimilarity)? SimilarityInfo {get; set;}
        public FilterResultDetail(string resultDetail, (double relative, double previousRelative, bool isLowSimilarity)? similarityInfo)
        {
            ResultDetail = resultDetail;
            SimilarityInfo = similarityInfo;
        }

        public override string ToString()
        {
            return ResultDetail;
        }
    }

}
