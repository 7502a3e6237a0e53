namespace FunctionsMapperCore.Enums
{
    /// <summary>
    /// The factors a model value may be shown multiplied by in a source file; the value of each is the factor.
    /// </summary>
    public enum ScaleTransformationFactorsEnum
    {
        /// <summary>
        /// Cast to int as a multiplier, so each value must fit in an int.
        /// </summary>
        One = 1,
        Hundred = 100,
        Thousand = 1000,
        Million = 1000000
    }
}
