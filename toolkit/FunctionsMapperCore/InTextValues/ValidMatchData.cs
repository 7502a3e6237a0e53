/*
 * Holds one match: the first value, the matched data, the matched numerical value and its
 * representation factor, along with a confidence.
 */
using SourceFileManagement.SourceFiles;
using FunctionsMapperCore.CheckingFilters;

namespace FunctionsMapperCore.InTextValues
{
    public class ValidMatchData
    {
        public Confidence Confidence { get; set; }
        public MatchedData MatchedData { get; set; }
        public double FirstValue { get; set; }
        public NumericalValue NumericalValue { get; set; }
        public NumberRepresentationFactor NumberRepresentationFactor { get; set; }
        public MatchedNumericalValue MatchedNumericalValue { get; set; }

        public ValidMatchData(double firstValue, MatchedData match, MatchedNumericalValue matchedNumericalValue, NumberRepresentationFactor numberRepresentationFactor)
        {
            // Confidence starts as a fresh default instance. NumericalValue is not set here and
            // keeps its default until assigned.
            Confidence = new Confidence();
            MatchedData = match;
            FirstValue = firstValue;
            MatchedNumericalValue = matchedNumericalValue;
            NumberRepresentationFactor = numberRepresentationFactor;
        }
    }
}
