/*
 * Builds Moq mocks of a Lanvora workbook and its Meta sheet for tests. LanvoraWorkbookMock wraps
 * the given IWorkbook, installs a Meta (from MetaMock unless one is passed in) and stubs worksheet
 * and name lookups. It then hands off to SetupLanvoraWorksheets, which attaches the front page,
 * model, summary page, historical pricing and update log, creating a default mock for any the
 * caller did not supply. The useQuarters flag feeds both the default Meta's subyear type and the
 * default model mock, so the two stay consistent when defaults are used.
 */
using System;
using QuavaNix;
using QuavaNix.LanvoraWorksheets;
using QuavaNix.ColumnManagement;
using QuavaNix.MiscUtilities;
using Moq;
using XlInterface;
using QuavaNix.LanvoraWorkbookExtensions;

namespace QuavaNix.MockingTools
{
    public static class LanvoraWorkbookMocker
    {
        public static Mock<LanvoraWorkbook> LanvoraWorkbookMock(IWorkbook iWorkbook, bool useQuarters = true, Meta meta = null, 
            Mock<FrontPage> frontPageMock = null, Mock<Model> modelMock = null, Mock<SummaryPage> summaryPageMock = null, 
            Mock<HistoricalPricing> historicalPricingMock = null, Mock<UpdateLog> updateLogMock = null, Mock<ColumnManager> columnManagerMock = null)
        {
            // iWorkbook goes to the LanvoraWorkbook constructor, and the Workbook property is
            // still set up explicitly below so the mock returns that same instance.
            var mockLanvoraWorkbook = new Mock<LanvoraWorkbook>(iWorkbook);
            if (meta == null)
            {
                meta = MetaMock(useQuarters).Object;
            }
            mockLanvoraWorkbook.Setup(c => c.Workbook).Returns(iWorkbook);
            mockLanvoraWorkbook.SetupGet(m => m.Meta).Returns(meta);
            var checkWorksheetExistsWorksheet = new Mock<IWorksheet>();
            checkWorksheetExistsWorksheet.SetupGet(w => w.Name).Returns((string)null);
            checkWorksheetExistsWorksheet.SetupGet(w => w.Workbook).Returns(iWorkbook);
            mockLanvoraWorkbook.Setup(w => w.Workbook.CheckWorksheetExists(It.IsAny<string>())).Returns(true);
            mockLanvoraWorkbook.Setup(w => w.Workbook.GetWorksheet(It.IsAny<string>())).Returns(checkWorksheetExistsWorksheet.Object);
            mockLanvoraWorkbook.Setup(w => w.Workbook.GetValueByName(It.IsAny<string>())).Returns((string)null);

            // Meta must already be set up at this point, because the helper takes .Object and
            // passes that instance to each default sheet mock's constructor.
            mockLanvoraWorkbook = SetupLanvoraWorksheets(mockLanvoraWorkbook, useQuarters, frontPageMock, modelMock, 
                summaryPageMock, historicalPricingMock, updateLogMock);

            // With no column manager mock supplied, ColumnManager is left without a setup.
            if (columnManagerMock != null)
            {
                mockLanvoraWorkbook.Setup(c => c.ColumnManager).Returns(columnManagerMock.Object);
            }

            return mockLanvoraWorkbook;
        }

        /// <summary>
        /// Produces a meta sheet mock. Subyears are by default Quarters unless otherwise specified. 
        /// Ticker information can be used to mock what getting tickers from a IWorkbook will produce, etc.
        /// </summary>
        /// <param name="companyName"></param>
        /// <param name="csin"></param>
        /// <param name="tradeCurrency"></param>
        /// <param name="reportCurrency"></param>
        /// <param name="mrqPeriod"></param>
        /// <param name="mrqColumnNumber"></param>
        /// <param name="bloombergTicker"></param>
        /// <param name="thomsonTicker"></param>
        /// <param name="capIqTicker"></param>
        /// <param name="factSetTicker"></param>
        /// <param name="useQuarters"></param>
        /// <returns></returns>
        public static Mock<Meta> MetaMock(bool useQuarters = true, string companyName = "CompanyName", string csin = "12345ABCDE",
            string tradeCurrency = "TradeCurrency", string reportCurrency = "ReportCurrency", string mrqPeriod = "MrqPeriod", 
            int? mrqColumnNumber = 1, string bloombergTicker = "BloombergTicker", string thomsonTicker = "ThomsonTicker", 
            string capIqTicker = "CapIqTicker", string factSetTicker = "FactSetTicker", Mock<IWorkbook> mockWorkbook = null)
        {
            // Every GetNamedItem call whose second argument is null returns a name whose
            // RefersToValue is "0".
            if (mockWorkbook == null)  mockWorkbook = new Mock<IWorkbook>();
            var fakeNamesManager = new Mock<IName>();
            fakeNamesManager.Setup(m => m.RefersToValue).Returns("0");
            mockWorkbook.Setup(m => m.GetNamedItem(It.IsAny<string>(), null))
                .Returns(fakeNamesManager.Object);

            // It.IsAny<string>() evaluated outside a setup yields null, so Meta is constructed
            // with the mock workbook and a null string.
            var toReturn = new Mock<Meta>(mockWorkbook.Object, It.IsAny<string>());
            // Because mrqColumnNumber defaults to 1, this fallback to MrqColumnQ or MrqColumnHY
            // applies only when a caller passes null explicitly.
            if (!mrqColumnNumber.HasValue) mrqColumnNumber = useQuarters ? MockUpdaterConstants.TestIndices.MrqColumnQ : MockUpdaterConstants.TestIndices.MrqColumnHY;

            if (useQuarters)
            {
                toReturn.Setup(m => m.SubyearType).Returns(SubyearTypes.Quarters);
            }
            else
            {
                toReturn.Setup(m => m.SubyearType).Returns(SubyearTypes.HalfYears);
            }
            toReturn.SetupGet(s => s.CompanyName).Returns(companyName);
            toReturn.SetupGet(s => s.Csin).Returns(csin);
            toReturn.SetupGet(s => s.TradeCurrency).Returns(tradeCurrency);
            toReturn.SetupGet(s => s.ReportCurrency).Returns(reportCurrency);
            toReturn.SetupGet(s => s.MrqPeriod).Returns(mrqPeriod);
            toReturn.SetupGet(s => s.MrqColumnNumber).Returns(mrqColumnNumber.Value);
            // The four ticker lookups return the given strings; any other name passed to
            // GetValueByName gets no value from this setup.
            mockWorkbook.Setup(o => o.GetValueByName("MO.Ticker.Bloomberg")).Returns(bloombergTicker);
            mockWorkbook.Setup(o => o.GetValueByName("MO.Ticker.Thomson")).Returns(thomsonTicker);
            mockWorkbook.Setup(o => o.GetValueByName("MO.Ticker.CapIQ")).Returns(capIqTicker);
            mockWorkbook.Setup(o => o.GetValueByName("MO.Ticker.FactSet")).Returns(factSetTicker);
            
            //the mocked Tickers object will not actually be accessing the workbook so it's ok to mock the workbook 
            //and just have that return null for all calls, because the actual tickers will be mocked
            var mockedTicker = new Mock<Tickers>(mockWorkbook.Object); 
            toReturn.SetupGet(t => t.Tickers).Returns(mockedTicker.Object);

            return toReturn;
        }

        /// <summary>
        /// The default of false here is not relied on, since the one caller in this class passes
        /// useQuarters explicitly.
        /// </summary>
        private static Mock<LanvoraWorkbook> SetupLanvoraWorksheets(Mock<LanvoraWorkbook> mockedLanvoraWorkbook, bool useQuarters = false,
            Mock<FrontPage> frontPageMock = null, Mock<Model> modelMock = null, Mock<SummaryPage> summaryPageMock = null, 
            Mock<HistoricalPricing> historicalPricingMock = null, Mock<UpdateLog> updateLogMock = null)
        {
            // One instance is taken and shared, so every default sheet mock is constructed around
            // this same mocked workbook.
            var mockedLanvoraWorkbookObject = mockedLanvoraWorkbook.Object;

            if (frontPageMock == null) frontPageMock = new Mock<FrontPage>(mockedLanvoraWorkbookObject);
            // The default model comes from ModelMocker, so its layout follows useQuarters
            // (quarterly or half-year), unlike the other sheets, which are plain mocks.
            if (modelMock == null)
            {
                var mockAndMock = new ModelMocker();
                modelMock = mockAndMock.GetModelMock(mockedLanvoraWorkbookObject, useQuarters);
            }
            if (summaryPageMock == null) summaryPageMock = new Mock<SummaryPage>(mockedLanvoraWorkbookObject);
            if (historicalPricingMock == null) historicalPricingMock = new Mock<HistoricalPricing>(mockedLanvoraWorkbookObject);
            if (updateLogMock == null) updateLogMock = new Mock<UpdateLog>(mockedLanvoraWorkbookObject);

            // Whether supplied or defaulted, each sheet mock is wired to its property so callers
            // reading FrontPage, Model and the rest get these exact objects.
            mockedLanvoraWorkbook.SetupGet(c => c.FrontPage).Returns(frontPageMock.Object);
            mockedLanvoraWorkbook.SetupGet(c => c.Model).Returns(modelMock.Object);
            mockedLanvoraWorkbook.SetupGet(c => c.SummaryPage).Returns(summaryPageMock.Object);
            mockedLanvoraWorkbook.SetupGet(c => c.HistoricalPricing).Returns(historicalPricingMock.Object);
            mockedLanvoraWorkbook.SetupGet(c => c.UpdateLog).Returns(updateLogMock.Object);

            return mockedLanvoraWorkbook;
        }
    }
}
