/*
 * Dividing by 1 with 28 fractional zeros drops trailing zeros, so 2.500m becomes 2.5m.
 */
namespace ResearchUtilities.MiscUtilities.ExtensionMethods
{
    public static class DecimalExtensions
    {
        public static decimal Normalize(this decimal value)
        {
            return value / 1.0000000000000000000000000000m;
        }
    }
}
