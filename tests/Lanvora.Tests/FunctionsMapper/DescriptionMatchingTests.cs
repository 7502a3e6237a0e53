using SourceFileManagement.Helpers;
using Xunit;

namespace Lanvora.Tests.FunctionsMapper
{
    public class DescriptionMatchingTests
    {
        [Fact]
        public void FilingDescriptionMatchesModelRowByFuzzyWordsAndSynonyms()
        {
            // "Revenues" vs "Revenue" differ by one letter; "WW" and "worldwide" are synonyms
            Assert.True(DescriptionHelper.AreDescriptionsSimilar("Total revenues", "Revenue", 2).Item1);
            Assert.True(DescriptionHelper.AreDescriptionsSimilar("WW unit sales", "Worldwide unit sales", 1).Item1);
            Assert.False(DescriptionHelper.AreDescriptionsSimilar("Cost of goods sold", "Revenue", 2).Item1);
        }

        [Fact]
        public void FewerSignificantDigitsDemandCloserDescriptions()
        {
            // Half the words in common: enough to accept a 4-digit value, not a 1-digit one
            Assert.True(DescriptionHelper.AreDescriptionsSimilar("Operating income Americas", "Operating income Europe", 4).Item1);
            Assert.False(DescriptionHelper.AreDescriptionsSimilar("Operating income Americas", "Operating income Europe", 1).Item1);
        }
    }
}
