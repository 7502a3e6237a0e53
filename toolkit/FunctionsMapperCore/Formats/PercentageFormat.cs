/*
 * Supplies the scale factors One and Hundred, which Constant uses when a cell's number format
 * contains "%".
 */
using FunctionsMapperCore.Enums;
using System.Collections.Generic;

namespace FunctionsMapperCore.Formats
{
    class PercentageFormat : IFormat
    {
        public List<ScaleTransformationFactorsEnum> ScaleTransformationFactors { get => new List<ScaleTransformationFactorsEnum>() {
            ScaleTransformationFactorsEnum.One,
            ScaleTransformationFactorsEnum.Hundred
        }; }
    }
}
