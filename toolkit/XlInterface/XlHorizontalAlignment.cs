namespace XlInterface
{
    /// <summary>Horizontal alignment of a range; the short names are the ones the older callers use.</summary>
    public enum XlHorizontalAlignment
    {
        AlignGeneral = 1,
        AlignLeft = -4131,
        AlignCenter = -4108,
        AlignRight = -4152,
        AlignFill = 5,
        AlignJustify = -4130,
        AlignCenterAcrossSelection = 7,
        AlignDistributed = -4117,
        /// <summary>
        /// The short names are aliases of the Align values, so Enum.ToString may return either
        /// form. A switch also cannot use an alias and its original as separate cases.
        /// </summary>
        General = AlignGeneral,
        Left = AlignLeft,
        Center = AlignCenter,
        Right = AlignRight,
        Fill = AlignFill,
        Justify = AlignJustify,
        AcrossSelection = AlignCenterAcrossSelection,
        Distributed = AlignDistributed,
    }
}
