using QuavaNix.LanvoraWorksheets;
using Moq;
using System.Collections.Generic;
using XlInterface;

namespace QuavaNix.MockingTools
{
    /// <summary>
    /// GetModelMock must run first, because it sets totalNumOfColumns and fills entireMockedRange,
    /// and the range methods read both.
    /// </summary>
    public class ModelMocker
    {
        int totalNumOfColumns;
        IRange[,] entireMockedRange;        // We will setup a two dimensional array, to mock IRanges that correspond to real life Model Ranges

        /// <summary>
        /// Get a mock Model object, will only be able to handle calls performed through CS11 Operators
        /// Based on sample CS11 operators - can be modified to be more inclusive
        /// </summary>
        public Mock<Model> GetModelMock(LanvoraWorkbook lanvoraWorkbook, bool useQuarters)     // If useQuarters flag is set to false, then use halfYear as a default
        {
            var mockWorkbook = new Mock<IWorkbook>();
            var mockWorksheet = new Mock<IWorksheet>();
            var mockRange = new Mock<IRange>();
            var mockHeaderRange = new Mock<IRange>();
            var mockModel = new Mock<Model>(lanvoraWorkbook);
            var mockName = new Mock<IName>();

            var headerCells = IRangeMocker.GetHeaderCells(useQuarters);
            // This must be set before ModelRangeMockSetup, which sizes the array from it. The
            // array must be filled before MockGetRange is called on the next lines.
            totalNumOfColumns = useQuarters ? MockUpdaterConstants.TestIndices.TotalNumberOfColumnsQ : MockUpdaterConstants.TestIndices.TotalNumberOfColumnsHY;
            ModelRangeMockSetup(headerCells, useQuarters);

            mockModel.Setup(m => m.GetLastColumnNumber(It.IsAny<bool>())).Returns(totalNumOfColumns);
            // The last working row is row 20 across every column: 1 to 25 for quarters, 1 to 23
            // for half years.
            mockModel.Setup(m => m.GetLastWorkingRow()).Returns(MockGetRange(MockUpdaterConstants.TestIndices.TotalNumberOfRows, 1, MockUpdaterConstants.TestIndices.TotalNumberOfRows, totalNumOfColumns).Object);
            // Column 3 is the first column after the two title columns, where the header cells
            // begin.
            mockModel.SetupGet(m => m.FirstWorkingColumnNumber).Returns(3);

            mockName.SetupGet(h => h.Identifier).Returns("MO_Common_ColumnHeader");
            mockHeaderRange.Setup(r => r.GetCells()).Returns(headerCells);
            mockHeaderRange.SetupGet(r => r.Name).Returns(mockName.Object);
            // Requests are served from the array by 1-based indices. Any index outside 1..20 rows
            // or 1..totalNumOfColumns throws IndexOutOfRangeException.
            mockWorksheet.Setup(w => w.GetRange(It.IsAny<int>(), It.IsAny<int>(), It.IsAny<int>(), It.IsAny<int>())).Returns((int startRowIndex, int startColumnIndex, int endRowIndex, int endColumnIndex) =>
            {
                // Logic to use Mock Ranges defined in our two-dimensional array
                return MockGetRange(startRowIndex, startColumnIndex, endRowIndex, endColumnIndex).Object;
            });

            mockModel.SetupGet(m => m.Worksheet).Returns(mockWorksheet.Object);

            return mockModel;
        }

        // Use programmatically if we want to setup custom Dimensions
        public IRange[,] ModelRangeMockSetup(List<IRange> headerCells, bool useQuarters)
        {
            int rowIndex = 0;
            // The array is 0-based, so [r, c] holds the mock for row r + 1, column c + 1.
            entireMockedRange = new IRange[MockUpdaterConstants.TestIndices.TotalNumberOfRows, totalNumOfColumns];

            // Bunch of garbage ranges as first four rows
            for (; rowIndex < 4; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < totalNumOfColumns; columnIndex++)
                {
                    entireMockedRange[rowIndex, columnIndex] = IRangeMocker.GetMockIRangeWithIndexSetup(rowIndex + 1, columnIndex + 1).Object;
                }
            }

            // Putting in header cells
            for (int columnIndex = 0; columnIndex < totalNumOfColumns; columnIndex++)
            {
                // The header row is row 5 (index 4). Columns 1 and 2 are filler, and column c + 1
                // takes headerCells[c - 2]. This needs at least totalNumOfColumns - 2 header
                // cells, or ArgumentOutOfRangeException is thrown.
                if (columnIndex < 2)
                {
                    entireMockedRange[rowIndex, columnIndex] = IRangeMocker.GetMockIRangeWithIndexSetup(rowIndex + 1, columnIndex + 1).Object;
                }
                else
                    entireMockedRange[rowIndex, columnIndex] = headerCells[columnIndex - 2];
            }

            // Putting in more garbage ranges, to elimiate possibility of mocked ranges with query listenere as null
            rowIndex = 5;
            // Rows 6 to 20 are filled so that every cell of the grid is a mock rather than null.
            for (; rowIndex < MockUpdaterConstants.TestIndices.TotalNumberOfRows; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < totalNumOfColumns; columnIndex++)
                {
                    entireMockedRange[rowIndex, columnIndex] = IRangeMocker.GetMockIRangeWithIndexSetup(rowIndex + 1, columnIndex + 1).Object;
                }
            }

            return entireMockedRange;
        }

        // Essentially like the real GetRange function
        public Mock<IRange> MockGetRange(int startRowIndex, int startColumnIndex, int endRowIndex, int endColumnIndex)
        {
            // The returned range reports the start row and column. Its cells are listed row by
            // row, left to right.
            var mockRange = IRangeMocker.GetMockIRangeWithIndexSetup(startRowIndex, startColumnIndex);
            List<IRange> cells = new List<IRange>();

            // Will iterate through array that we previously setup, to return corresponding rows as would be in a real model
            for (; startRowIndex <= endRowIndex; startRowIndex++)
            {
                for (int columnIndex = startColumnIndex; columnIndex <= endColumnIndex; columnIndex++)
                {
                    cells.Add(entireMockedRange[startRowIndex - 1, columnIndex - 1]);
                }
            }

            mockRange.Setup(r => r.GetCells()).Returns(cells);

            return mockRange;
        }

        public Mock<IRange> MockGetRangeByName(int startRowIndex, int startColumnIndex)
        {
            // The range covers a single row, from the given column to the last column.
            return MockGetRange(startRowIndex, startColumnIndex, startRowIndex, totalNumOfColumns);
        }
    }
}
