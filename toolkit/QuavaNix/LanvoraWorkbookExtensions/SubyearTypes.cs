namespace QuavaNix.LanvoraWorkbookExtensions
{
    /// <summary>
    /// FromPrefix only ever returns these two instances or null.
    /// </summary>
    public static class SubyearTypes
    {
        public static SubyearType Quarters { get; } = new SubyearType("Q", 4);

        public static SubyearType HalfYears { get; } = new SubyearType("H", 2);

        /// <summary>
        /// The sub-year type of a prefix ("Q" or "H"); null for any other (a QHFY model has both).
        /// </summary>
        public static SubyearType FromPrefix(string subyearPrefix)
        {
            // == is ordinal and case-sensitive, so "q" gives null, and so does a null prefix.
            if (subyearPrefix == Quarters.SubyearPrefix)
            {
                return Quarters;
            }

            return subyearPrefix == HalfYears.SubyearPrefix ? HalfYears : null;
        }
    }
}
