namespace XlInterface
{
    /// <summary>Kind of a VBA module; the values are the ones of the spreadsheet library it is cast to and from.</summary>
    public enum VbaModuleType
    {
        /// <summary>
        /// A cast keeps the number, not the name, so renumbering would map a module to the wrong
        /// kind.
        /// </summary>
        Procedural = 0,
        Document = 1,
        Class = 2,
        Designer = 3,
    }
}
