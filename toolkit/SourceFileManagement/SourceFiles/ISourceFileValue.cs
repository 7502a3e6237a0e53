namespace SourceFileManagement.SourceFiles
{
    /// <summary>
    /// A number parsed from a source file: its absolute value, its text and whether it was shown as negative.
    /// </summary>
    public interface ISourceFileValue
    {
        /// <summary>
        /// Non-negative for values extracted from text, which take only digits, commas and periods;
        /// the sign is in ParsedAsNegative.
        /// </summary>
        double Value { get; }
        string ParsedValue { get; }
        /// <summary>
        /// True when a leading minus sign or enclosing parentheses marked the number as negative.
        /// </summary>
        bool ParsedAsNegative { get; }
    }
}
