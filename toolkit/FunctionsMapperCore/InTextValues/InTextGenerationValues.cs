/*
 * Holds a nullable value together with the response data, numerical value and representation
 * factor it came with. All four are set by the constructor and stay writable afterward.
 */
using SourceFileManagement.SourceFiles;
using FunctionsMapperCore.CheckingFilters;

namespace FunctionsMapperCore.InTextValues
{
    // A wrapper class for returning and APV and the source response
    public class InTextGenerationValues
    {
        public double? Value { get; set; }
        public ResponseData ResponseData { get; set; }
        public NumericalValue NumericalValue { get; set; }
        public NumberRepresentationFactor NumberRepresentationFactor { get; set; }

        public InTextGenerationValues(double? value, ResponseData responseData, NumericalValue numericalValue, NumberRepresentationFactor numberRepresentationFactor)
        {
            Value = value;
            ResponseData = responseData;
            NumericalValue = numericalValue;
            NumberRepresentationFactor = numberRepresentationFactor;
        }
    }
}
