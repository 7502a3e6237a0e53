using SourceFileManagement.SourceFiles;

namespace FunctionsMapperCore
{
    /// <summary>
    /// A source file value a generator found for a model cell, with how the cell's value is represented in it.
    /// </summary>
    public class PotentialGeneratedValue
    {
        /// <summary>
        /// Leaving out valueWeight gives 1, the lowest weight, not the unrounded 4.
        /// </summary>
        public PotentialGeneratedValue(IValuesGenerator valuesGenerator, ISourceFileValue sourceFileValue, string detail, NumberRepresentationFactor numberRepresentationFactor, int valueWeight = 1)
        {
            ValuesGenerator = valuesGenerator;
            SourceFileValue = sourceFileValue;
            Detail = detail;
            NumberRepresentationFactor = numberRepresentationFactor;
            ValueWeight = valueWeight;
        }

        public IValuesGenerator ValuesGenerator { get; }
        public ISourceFileValue SourceFileValue { get; }
        public string Detail { get; }
        public NumberRepresentationFactor NumberRepresentationFactor { get; }

        /// <summary>
        /// Digits of rounding precision the value was found with, from 1 to 4 (4 = not rounded)
        /// </summary>
        public int ValueWeight { get; }
    }
}
