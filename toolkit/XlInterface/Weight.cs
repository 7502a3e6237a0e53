namespace XlInterface
{
    /// <summary>Weight of a border line; the xl names are the ones the older callers use.</summary>
    public enum Weight
    {
        Hairline = 1,
        Thin = 2,
        /// <summary>
        /// The xl names are aliases with the same values, so Enum.ToString may show either form.
        /// </summary>
        Medium = -4138,
        Thick = 4,
        xlHairline = Hairline,
        xlThin = Thin,
        xlMedium = Medium,
        xlThick = Thick,
    }
}
