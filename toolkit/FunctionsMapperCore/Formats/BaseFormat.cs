/*
 * Supplies the scale factors used for non-percentage number formats: One, Thousand and Million.
 * Every read builds a new list.
 */
using FunctionsMapperCore.Enums;
using System.Collections.Generic;

namespace FunctionsMapperCore.Formats
{
    public class BaseFormat : IFormat
    {
        public List<ScaleTransformationFactorsEnum> ScaleTransformationFactors { get => new List<ScaleTransformationFactorsEnum>() { 
            ScaleTransformationFactorsEnum.One,
            ScaleTransformationFactorsEnum.Thousand,
            ScaleTransformationFactorsEnum.Million
        } ; }
    }
}
