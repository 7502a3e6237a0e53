/*
 * Writes a small HTML filing into a folder named after its period, runs the HTML table generator
 * on it and wraps the result in a SourceFile. The first test checks the parsed values, the periods
 * tied to them, their signs and the table's scale; the second shows that a filing without a table
 * gives null, which the SourceFile constructor rejects. Each test instance works in its own
 * temporary folder, deleted on dispose.
 */
using System;
using System.IO;
using System.Linq;
using SourceFileManagement.SourceFiles;
using SourceFileManagement.TableGenerator.TableGenerators;
using Xunit;

namespace Lanvora.Tests.FunctionsMapper
{
    public class SourceFileTests : IDisposable
    {
        /// <summary>
        /// One table: a header row whose first cell states the unit, with two period columns, then
        /// three value rows where parentheses mark a negative value.
        /// </summary>
        public const string Filing = "<html><head><title>10-Q</title></head><body><p>Condensed Statements of Operations</p><table>"
            + "<tr><td>(in thousands)</td><td>Q3 2021</td><td>Q3 2020</td></tr>"
            + "<tr><td>Net revenues</td><td>$ 16,000</td><td>$ 12,000</td></tr>"
            + "<tr><td>Cost of revenues</td><td>(8,000)</td><td>(5,000)</td></tr>"
            + "<tr><td>Gross profit</td><td>8,000</td><td>7,000</td></tr>"
            + "</table></body></html>";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "lanvora-filing-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Deletes recursively, period subfolder included; the folder itself only comes into being
        /// when WriteFiling creates the subfolder beneath it.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        // The filing's period is the name of its folder, as in the source file store
        public static string WriteFiling(string folder, string html)
        {
            var periodFolder = Path.Combine(folder, "Q3-2021");
            Directory.CreateDirectory(periodFolder);
            var path = Path.Combine(periodFolder, "filing.htm");
            File.WriteAllText(path, html);
            return path;
        }

        [Fact]
        public void HtmlFilingIsParsedIntoTableLinesWithTheirPeriodsAndScale()
        {
            var path = WriteFiling(folder, Filing);

            var tables = HtmlTableGenerator.GenerateResultForFileAndModifyHtmlFile(path, "filing.htm", "Q3-2021", "ABCDEF1234");
            var sourceFile = new SourceFile(tables, path, null);

            var table = tables.Tables.Single();
            Assert.Equal("Q3-2021", sourceFile.OriginalFilePeriod);
            Assert.Equal(4, sourceFile.SourceFileLines.Count);
            // Values are looked up by their parsed number, so "$ 16,000" must be read as 16000
            // once the currency sign and thousands separator are dropped.
            var revenue = sourceFile.GetValues(16000).Single();
            Assert.Equal("net revenues", revenue.TableCell.GetColumnOneDescription());
            Assert.Equal("Q3-2021", revenue.TableCell.GetPeriodsParsedInColumnHeaders().Single().Identifier);
            // The second column's value is tied to its own header, "Q3 2020", not to the folder's
            // period.
            Assert.Equal("Q3-2020", sourceFile.GetValues(12000).Single().TableCell.GetPeriodsParsedInColumnHeaders().Single().Identifier);
            Assert.True(sourceFile.GetValues(5000).Single().ParsedAsNegative);
            Assert.False(sourceFile.GetValues(7000).Single().ParsedAsNegative);
            // The "(in thousands)" label gives the table a scale of 1000.
            Assert.Equal(new[] { 1000 }, table.GetTableShape().TableScales);
        }

        [Fact]
        public void FilingWithoutATableGivesNoTablesAndNoSourceFile()
        {
            var path = WriteFiling(folder, "<html><body><p>Revenue was $16.0 million in the quarter.</p></body></html>");

            var tables = HtmlTableGenerator.GenerateResultForFileAndModifyHtmlFile(path, "filing.htm", "Q3-2021", "ABCDEF1234");

            Assert.Null(tables);
            Assert.Throws<ArgumentNullException>(() => new SourceFile(tables, path, null));
        }
    }
}
