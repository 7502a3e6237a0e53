/*
 * Decides whether an in-text match passes this filter.
 */
using FunctionsMapperCore.InTextValues;

namespace FunctionsMapperCore.CheckingFilters.InTextFilters
{
  public interface IIInTextFilter
  {
    bool Filter(ValidMatchData match);
  }
}
