/*
 * Checks that period headers written in several forms each resolve to one identified period in a
 * common form, and that an incomplete or impossible header is still returned but not marked as
 * fully qualified.
 */
using System.Linq;
using SourceFileManagement.PeriodIdentification;
using Xunit;

namespace Lanvora.Tests.FunctionsMapper
{
    public class PeriodIdentificationTests
    {
        [Theory]
        [InlineData("Q1 2024", "Q1-2024")]
        [InlineData("1Q24", "Q1-2024")]
        [InlineData("fy2023", "FY2023")]
        [InlineData("2023A", "FY2023")]
        [InlineData("H2'22", "H2-2022")]
        public void HeaderIsIdentifiedAsOneLanvoraPeriod(string header, string identifier)
        {
            // Single() fails the test if the header yields no period or several, so each form must
            // produce exactly one.
            var period = PeriodIdentifierUtilities.GetIdentifiedPeriods(header).Single();

            Assert.Equal(identifier, period.Identifier);
            Assert.True(period.IdentifiedAsFullyQualifiedLanvoraPeriod);
        }

        [Fact]
        public void DescriptiveQuarterWithoutYearIsNotFullyQualifiedAndInvalidHalfIsDropped()
        {
            var quarter = PeriodIdentifierUtilities.GetIdentifiedPeriods("third quarter").Single();
            var invalidHalf = PeriodIdentifierUtilities.GetIdentifiedPeriods("H3 2024").Single();

            Assert.Equal("Q3", quarter.Identifier);
            Assert.False(quarter.IdentifiedAsFullyQualifiedLanvoraPeriod);
            // "H3" names no half-year, so the period comes back without a type.
            Assert.Null(invalidHalf.PeriodType);
            Assert.False(invalidHalf.IdentifiedAsFullyQualifiedLanvoraPeriod);
        }
    }
}
