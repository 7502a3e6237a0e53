/*
 * Scores a matched in-text value on five similarity measures and combines them into one weighted
 * confidence, writing each result onto the match's Confidence object. The relevant value is
 * compared with its relative and previous-relative counterparts, and each pair of scores is
 * averaged.
 */
using FunctionsMapperCore.InTextValues;

namespace FunctionsMapperCore.CheckingFilters.InTextFilters
{
  public class CombinedConfidenceCalculator : IInTextConfidenceCalculator
  {
    /// <summary>
    /// The weighted confidence must be computed last, because it reads the other five fields back
    /// from match.Confidence.
    /// </summary>
    public void Calculate(ValidMatchData match, double columnASimilarityScore)
    {
      match.Confidence.AverageSentenceSimilarity = CalculateAverageSentenceSimilarity(match);
      match.Confidence.SentenceSimilarityWithColumnADescription = columnASimilarityScore;
      match.Confidence.AverageContextSimilarity = CalculateAverageContextSimilarity(match);
      match.Confidence.OrderSimilarity = CalculateOrderSimilarity(match);
      match.Confidence.SubjectOrderSimilarity = CalculateSubjectOrderSimilarity(match);
      match.Confidence.WeightedConfidence = CalculateWeightedConfidence(match);
    }

    private double CalculateAverageSentenceSimilarity(ValidMatchData match)
    {
      // Averages the sentence scores against the relative and the previous-relative sentence, so
      // both scores count equally.
      return (match.MatchedData.SentenceSimilarityScoreRelative + match.MatchedData.SentenceSimilarityScorePreviousRelative) / 2;
    }

    private double CalculateAverageContextSimilarity(ValidMatchData match)
    {
      return (match.MatchedNumericalValue.ContextSimilarityScoreRelative + match.MatchedNumericalValue.ContextSimilarityScorePreviousRelative) / 2;
    }

    private double CalculateOrderSimilarity(ValidMatchData match)
    {
      // Accounted for both relations
      var aggregatedDifference =
        (System.Math.Abs(match.MatchedNumericalValue.RelevantValue.Details.ValueOrder - match.MatchedNumericalValue.RelativeValue.Details.ValueOrder)
          + System.Math.Abs(match.MatchedNumericalValue.RelevantValue.Details.ValueOrder - match.MatchedNumericalValue.PreviousRelativeValue.Details.ValueOrder))
          / 2;
      // Each step of order difference costs 0.25 and the result is clamped at 0. For example,
      // differences of 0 and 2 average to 1, giving 0.75; an average of 4 or more gives 0.
      return System.Math.Max(1 - (0.25 * aggregatedDifference), 0);
    }

    private double CalculateSubjectOrderSimilarity(ValidMatchData match)
    {
      // The second term compares the relative value's subjects with the previous-relative value's
      // subjects, not with the relevant value's subjects.
      return
        (Utilities.CalculateOrderSimilarity(match.MatchedNumericalValue.RelevantValue.Details.Subjects, match.MatchedNumericalValue.RelativeValue.Details.Subjects)
          + Utilities.CalculateOrderSimilarity(match.MatchedNumericalValue.RelativeValue.Details.Subjects, match.MatchedNumericalValue.PreviousRelativeValue.Details.Subjects))
          / 2;
    }

    private double CalculateWeightedConfidence(ValidMatchData match)
    {
      // The weights sum to 1.0, so five inputs in 0..1 give a result in 0..1. For example, 0.9
      // everywhere except an order of 0.5 gives 0.18+0.09+0.36+0.1+0.09 = 0.82.
      return 0.2 * match.Confidence.AverageSentenceSimilarity
        + 0.1 * match.Confidence.SentenceSimilarityWithColumnADescription
        + 0.4 * match.Confidence.AverageContextSimilarity
        + 0.2 * match.Confidence.OrderSimilarity
        + 0.1 * match.Confidence.SubjectOrderSimilarity;
    }
  }
}
