namespace XlInterface
{
    /// <summary>Line style of a border; the xl names are the ones the older callers use.</summary>
    public enum LineStyle
    {
        None = -4142,
        Continuous = 1,
        Dash = -4115,
        DashDot = 4,
        DashDotDot = 5,
        DashSlant = 13,
        Dot = -4118,
        Double = -4119,
        /// <summary>
        /// Continous, Thin and the xl names are aliases that share values, so Enum.ToString may
        /// return any one of them.
        /// </summary>
        Continous = Continuous,
        Thin = Continuous,
        xlLineStyleNone = None,
        xlContinuous = Continuous,
        xlDash = Dash,
        xlDashDot = DashDot,
        xlDashDotDot = DashDotDot,
        xlSlantDashDot = DashSlant,
        xlDot = Dot,
        xlDouble = Double,
    }
}
