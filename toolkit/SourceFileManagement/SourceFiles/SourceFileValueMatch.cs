using System.Collections.Generic;
using FunctionsMapperCore;

namespace SourceFileManagement.SourceFiles
{
    /// <summary>
    /// A source file value generated for a model cell, with the outcome of the checking filters and how the cell's value is represented in it.
    /// </summary>
    public class SourceFileValueMatch
    {
        /// <summary>
        /// The detail text and the similarity are wrapped together into one
        /// SourceFileValueMatchDetail.
        /// </summary>
        public SourceFileValueMatch(ISourceFileValue sourceFileValue, MatchType typeOfMatch, NumberRepresentationFactor numberRepresentationFactor, string detail, SimilarityInfo similarityInfo, int weight)
        {
            SourceFileValue = sourceFileValue;
            TypeOfMatch = typeOfMatch;
            NumberRepresentationFactor = numberRepresentationFactor;
            Detail = new SourceFileValueMatchDetail(detail, similarityInfo);
            Weight = weight;
        }

        public ISourceFileValue SourceFileValue { get; }
        public MatchType TypeOfMatch { get; set; }
        public NumberRepresentationFactor NumberRepresentationFactor { get; }
        public SourceFileValueMatchDetail Detail { get; set; }
        public int Weight { get; }
        public List<string> GeneratorsUsedToGenerateValue { get; } = new List<string>();

        /// <summary>
        /// The source file value brought back to the model's representation, or null when the representation is unknown.
        /// </summary>
        public decimal? GetNumberToPutInModel()
        {
            // A missing representation or a zero factor gives null instead of dividing by zero.
            var factor = NumberRepresentationFactor?.GetFactorValue();
            if (factor == null || factor == 0)
            {
                return null;
            }

            // The sign from ParsedAsNegative is applied before scaling. For example, 2500 parsed
            // as negative with a factor of 1000 gives -2.5.
            var value = (decimal)SourceFileValue.Value * (SourceFileValue.ParsedAsNegative ? -1 : 1);
            return value / factor.Value;
        }

        public override string ToString()
        {
            return $"{TypeOfMatch}: {SourceFileValue}";
        }
    }
}
