namespace XlInterface
{
    /// <summary>Combined line style and weight of a border, as a cell border type.</summary>
    public enum LineWeightStyle
    {
        /// <summary>
        /// The values run from 0 to 13 in declaration order. Inserting a member shifts every value
        /// after it. The last four names are aliases.
        /// </summary>
        NoLine = 0,
        Thin,
        Medium,
        Dashed,
        Dotted,
        Thick,
        Double,
        VeryThin,
        MediumDashed,
        DashDot,
        MediumDashDot,
        DashDotDot,
        MediumDashDotDot,
        SlantedDashDot,
        None = NoLine,
        BorderStyleNone = NoLine,
        xlHairline = VeryThin,
        xlMedium = Medium,
    }
}
