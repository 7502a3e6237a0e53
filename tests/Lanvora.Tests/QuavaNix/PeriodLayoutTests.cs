/*
 * Checks that period layouts print as the codes used in workbook metadata and that transition
 * periods compare by year.
 */
using QuavaNix.ColumnManagement.Constants;
using QuavaNix.ColumnManagement.Construct;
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

        [Fact]
        public void TransitionPeriodsOfDifferentYearsAreOrderedByYear()
        {
            // The same transition label in two different years, so only the year can decide the
            // order.
            Assert.True(new Period("Q1T-2020") < new Period("Q1T-2021"));
            Assert.True(new Period("FYT2021") > new Period("FYT2020"));
        }
    }
}
