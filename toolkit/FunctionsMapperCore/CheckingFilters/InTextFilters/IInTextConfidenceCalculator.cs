/*
 * Computes confidence for an in-text match, given columnASimilarityScore.
 */
using FunctionsMapperCore.InTextValues;

namespace FunctionsMapperCore.CheckingFilters.InTextFilters
{
  public interface IInTextConfidenceCalculator
  {
    void Calculate(ValidMatchData match, double columnASimilarityScore);
  }
}
