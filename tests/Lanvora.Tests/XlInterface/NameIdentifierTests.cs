/*
 * Checks that NameIdentifier treats a quoted worksheet-scoped name string and the same name built
 * from identifier and worksheet as one key: equal, same hash, same full identifier after a round
 * trip; an unscoped name has no worksheet.
 */
using XlInterface;
using Xunit;

namespace Lanvora.Tests.XlInterface
{
    public class NameIdentifierTests
    {
        [Fact]
        public void ParsedWorksheetScopedNameIsTheSameKeyAsTheOneBuiltFromItsParts()
        {
            var parsed = new NameIdentifier("'Income Statement'!LAN_Revenue");
            var built = new NameIdentifier("LAN_Revenue", "Income Statement");

            Assert.Equal("Income Statement", parsed.WorksheetName);
            Assert.Equal(built, parsed);
            Assert.Equal(built.GetHashCode(), parsed.GetHashCode());
            Assert.Equal(parsed.FullIdentifier, new NameIdentifier(built.FullIdentifier).FullIdentifier);
            Assert.Null(new NameIdentifier("LAN_Csin").WorksheetName);
        }
    }
}
