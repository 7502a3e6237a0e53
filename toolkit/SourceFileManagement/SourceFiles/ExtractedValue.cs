/*
 * Immutable record of one number parsed from a text line: its source text, value, original
 * characters, position, order and sign. Only the percentage-sign facts can change afterwards,
 * through AssignPercentageSign.
 */
using SourceFileManagement.SourceFiles;

namespace SourceFileManagement.SourceFiles
{
    public class ExtractedValue
    {
        public ExtractedValue(string extractedFrom, double value, string parsedValue, int parsedAtIndex, int parsedOrder, bool parsedAsNegative)
        {
            ExtractedFrom = extractedFrom;
            Value = value;
            ParsedValue = parsedValue;
            ParsedAtIndex = parsedAtIndex;
            ParsedOrder = parsedOrder;
            ParsedAsNegative = parsedAsNegative;
        }

        public string ExtractedFrom { get; }

        public double Value { get; }

        public string ParsedValue { get; }

        public int ParsedAtIndex { get; }

        public int ParsedOrder { get; }

        public bool HasPercentageSign { get; private set; } = false;

        public int? PercentageSignParsedAtIndex { get; private set; } = null;

        public bool ParsedAsNegative { get; }
        /// <summary>
        /// Sets the flag and the sign's index together, so the two never disagree.
        /// </summary>
        internal void AssignPercentageSign(int indexPercentageSignParsedAt) 
        {
            HasPercentageSign = true;
            PercentageSignParsedAtIndex = indexPercentageSignParsedAt;
        }
    }
}
