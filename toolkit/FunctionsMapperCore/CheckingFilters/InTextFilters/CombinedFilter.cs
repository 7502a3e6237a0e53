/*
 * Accepts a match only when every confidence measure set by the combined calculator reaches its
 * own fixed minimum. All comparisons are inclusive.
 */
using FunctionsMapperCore.InTextValues;

namespace FunctionsMapperCore.CheckingFilters.InTextFilters
{
  public class CombinedFilter : IIInTextFilter
  {
    private readonly double averageContextSimilarityThreshold = 0.85;
    private readonly double averageSentenceSimilarityThreshold = 0.85;
    private readonly double orderSimilarityThreshold = 0.5;
    private readonly double sentenceSimilarityWithColumnAThreshold = 0.35;
    private readonly double subjectOrderSimilarityThreshold = 0.3;
    private readonly double weightedConfidenceThreshold = 0.7;

    public bool Filter(ValidMatchData match)
    {
      // The weighted check can still reject a match that passes the other five. With each input
      // exactly at its minimum, the calculator's weights give 0.17+0.035+0.34+0.1+0.03 = 0.675,
      // which is below 0.7.
      return match.Confidence.AverageContextSimilarity >= averageContextSimilarityThreshold &&
             match.Confidence.AverageSentenceSimilarity >= averageSentenceSimilarityThreshold &&
             match.Confidence.OrderSimilarity >= orderSimilarityThreshold &&
             match.Confidence.SentenceSimilarityWithColumnADescription >= sentenceSimilarityWithColumnAThreshold &&
             match.Confidence.SubjectOrderSimilarity >= subjectOrderSimilarityThreshold &&
             match.Confidence.WeightedConfidence >= weightedConfidenceThreshold;
    }
  }
}
