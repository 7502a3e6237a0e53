using System.Collections.Generic;
using Moq;
using XlInterface;
namespace QuavaNix.MockingTools
{
    /// <summary>
    /// Builds Moq-backed IRange stubs for tests: header rows with period labels, and cells that
    /// only know their row and column.
    /// </summary>
    public static class IRangeMocker
    {
        /// <summary>
        /// Returns header cells for a model (either half year or quarterly) depending on useQuarters
        /// </summary>
        /// <param name="useQuarters"></param>
        /// <returns></returns>
        public static List<IRange> GetHeaderCells(bool useQuarters)
        {
            // With quarters this gives 23 cells (columns 1-23); with halves it gives 21 (columns
            // 1-21). Both lists include three trailing forecast FY cells.
            return useQuarters ? NameQuarterHeaderCells() : NameHalfYearHeaderCells();
        }

        /// <summary>
        /// Returns the Mock rather than its Object so callers can add more setups. Only Row and
        /// Column are configured.
        /// </summary>
        public static Mock<IRange> GetMockIRangeWithIndexSetup(int row, int column)
        {
            var toReturn = new Mock<IRange>();
            toReturn.SetupGet(r => r.Row).Returns(row);
            toReturn.SetupGet(r => r.Column).Returns(column);

            return toReturn;
        }

        /// <summary>
        /// List of 20 header cells for a quarterly model, each set of quarters followed by its fiscal year, starting with Q1-2016
        /// </summary>
        /// <returns></returns>
        private static List<IRange> NameQuarterHeaderCells()
        {
            List<IRange> toReturn = new List<IRange>();
            int periodIndex = 1; //Number that indicates which quarter the mock will return
            int columnIndex = 1; //Column starts at 1
            int yearIndex = 2016;
            //20 header cells
            for (int i = 0; i < 20; i++)
            {
                var mockHeaderCell = new Mock<IRange>();
                // A periodIndex of 5 means Q1-Q4 are done, so this cell is the year total. It uses
                // up one of the 20 iterations but does not advance the quarter. The 20 cells are
                // Q1-2016 to FY2019.
                if (periodIndex != 5)
                {
                    mockHeaderCell.SetupGet(h => h.Value).Returns(string.Format("Q{0}-{1}", periodIndex, yearIndex));
                    periodIndex++;
                }
                else //if we're getting to next year, reset quarter count
                {
                    periodIndex = 1;
                    mockHeaderCell.SetupGet(h => h.Value).Returns(string.Format("FY{0}", yearIndex));
                    yearIndex++;
                }
                mockHeaderCell.SetupGet(h => h.Column).Returns(columnIndex);

                //This is to artificially set up our starting total
                var offSettedRange = new Mock<IRange>();
                // The offset cell is only there so headers can look two rows up for a starting
                // total.
                offSettedRange.Setup(m => m.Value).Returns(It.IsAny<double>());
                // Only Offset(-2, 0) is set up; any other offset is left to the mock's default
                // behaviour.
                mockHeaderCell.Setup(m => m.Offset(-2, 0)).Returns(offSettedRange.Object);

                toReturn.Add(mockHeaderCell.Object);
                columnIndex++;
            }
            // After 20 cells yearIndex is 2020 and columnIndex is 21, so the forecast cells
            // continue at FY2020 in column 21.
            return AppendLastForecastedHeaders(toReturn, yearIndex, columnIndex);
        }

        /// <summary>
        /// List of 18 header cells for a half-year model, each pair of halves followed by its fiscal year, starting with H1-2013
        /// </summary>
        /// <returns></returns>
        private static List<IRange> NameHalfYearHeaderCells()
        {
            List<IRange> toReturn = new List<IRange>();
            int periodIndex = 1; //Number that indicates which half year the mock will return
            int columnIndex = 1; //Column starts at 1
            int yearIndex = 2013;
            //18 header cells
            for (int i = 0; i < 18; i++)
            {
                var mockHeaderCell = new Mock<IRange>();
                // A periodIndex of 3 means H1 and H2 are done, so this cell is the year total. The
                // 18 cells cover 2013-2018 as H1, H2, FY.
                if (periodIndex != 3)
                {
                    mockHeaderCell.SetupGet(h => h.Value).Returns(string.Format("H{0}-{1}", periodIndex, yearIndex));
                    periodIndex++;
                }
                else //if we're getting to next year, reset half year count
                {
                    periodIndex = 1;
                    mockHeaderCell.SetupGet(h => h.Value).Returns(string.Format("FY{0}", yearIndex));
                    yearIndex++;
                }

                mockHeaderCell.SetupGet(h => h.Column).Returns(columnIndex);

                //This is to artificially set up our starting total
                var offSettedRange = new Mock<IRange>();
                offSettedRange.Setup(m => m.Value).Returns(It.IsAny<double>());
                mockHeaderCell.Setup(m => m.Offset(-2, 0)).Returns(offSettedRange.Object);

                toReturn.Add(mockHeaderCell.Object);
                columnIndex++;
            }
            // After 18 cells yearIndex is 2019 and columnIndex is 19, so the forecast cells are
            // FY2019-FY2021 in columns 19-21.
            return AppendLastForecastedHeaders(toReturn, yearIndex, columnIndex);
        }

        /// <summary>
        /// Forecasted headers are usually appended behind the last built quarter
        /// </summary>
        /// <param name="headerCells"></param>
        /// <param name="yearIndex"></param>
        /// <param name="columnIndex"></param>
        /// <returns></returns>
        private static List<IRange> AppendLastForecastedHeaders(List<IRange> headerCells, int yearIndex, int columnIndex)
        {
            // Adds exactly three FY cells, one year and one column apart, to the list passed in.
            // That list is changed in place and also returned.
            for (int i = 0; i < 3; i++)
            {
                var mockHeaderCell = new Mock<IRange>();
                mockHeaderCell.SetupGet(h => h.Value).Returns(string.Format("FY{0}", yearIndex));
                mockHeaderCell.SetupGet(h => h.Column).Returns(columnIndex);

                //This is to artificially set up our starting total
                var offSettedRange = new Mock<IRange>();
                offSettedRange.Setup(m => m.Value).Returns(It.IsAny<double>());
                mockHeaderCell.Setup(m => m.Offset(-2, 0)).Returns(offSettedRange.Object);

                headerCells.Add(mockHeaderCell.Object);
                yearIndex++;
                columnIndex++;
            }

            return headerCells;
        }
    }
}
