using QuavaNix.ColumnManagement.Constants;
using Xunit;

namespace Lanvora.Tests.QuavaNix
{
    public class PeriodLayoutTests
    {
        // The drop-in template filter matches PeriodLayout.ToString() against "QFY", "HFY" and "QHFY".
        [Fact]
        public void LayoutsAreNamedAsInTheWorkbookMetadata()
        {
            Assert.Equal("QFY", PeriodLayout.Quarterly.ToString());
            Assert.Equal("HFY", PeriodLayout.HalfYear.ToString());
            Assert.Equal("QHFY", PeriodLayout.Hybrid.ToString());
        }
    }
}
