/*
 * A format lists the scale factors its values may be shown in.
 */
using FunctionsMapperCore.Enums;
using System.Collections.Generic;

namespace FunctionsMapperCore.Formats
{
    public interface IFormat
    {
        List<ScaleTransformationFactorsEnum> ScaleTransformationFactors { get; }
    }
}
