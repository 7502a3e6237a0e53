using FunctionsMapperCore.Enums;

namespace FunctionsMapperCore
{
    /// <summary>
    /// How a model value is represented in a source file: the scale it is shown in, whether its sign is inverted,
    /// and a further scalar for a scale change between periods.
    /// </summary>
    public class NumberRepresentationFactor
    {
        /// <summary>
        /// A null scale or sign means the representation is unknown. A scalar of 1 means no scale
        /// change between periods.
        /// </summary>
        public NumberRepresentationFactor(ScaleTransformationFactorsEnum? scale, bool? invertPosNegSign, double scalar = 1)
        {
            Scale = scale;
            InvertPosNegSign = invertPosNegSign;
            Scalar = scalar;
        }

        public ScaleTransformationFactorsEnum? Scale { get; }
        public bool? InvertPosNegSign { get; }
        public double Scalar { get; }

        /// <summary>
        /// The number the model value is multiplied by to give the source file value, or null when the representation is unknown.
        /// </summary>
        public decimal? GetFactorValue()
        {
            if (Scale == null || InvertPosNegSign == null)
            {
                return null;
            }

            // E.g. Thousand, scalar 0.001, inverted: 1000 × 0.001 × -1 = -1.
            return (int)Scale.Value * (decimal)Scalar * (InvertPosNegSign.Value ? -1 : 1);
        }

        public override bool Equals(object obj)
        {
            // Scalar is compared with exact double equality. GetHashCode uses the same three
            // fields, so equal factors hash alike.
            return obj is NumberRepresentationFactor other && Scale == other.Scale && InvertPosNegSign == other.InvertPosNegSign && Scalar == other.Scalar;
        }

        public override int GetHashCode()
        {
            return (Scale, InvertPosNegSign, Scalar).GetHashCode();
        }
    }
}
