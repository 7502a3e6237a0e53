/*
 * Turns every table in an HTML file into a TableGeneratorResult of numbered table blocks and cell
 * blocks, tagging each cell's nodes with a unique class name.
 * GenerateResultForFileAndModifyHtmlFile loads the file, gets the intermediate table matrices and
 * converts each one through ConvertToCellBlocksAndAddClassToNodes. It can then write the tagged
 * HTML back to the same path.
 */
using QuavaNix;
using HtmlAgilityPack;
using Serilog;
using SourceFileManagement.TableGenerator.Constructs;
using SourceFileManagement.TableGenerator.HtmlTableGeneration;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SourceFileManagement.TableGenerator.TableGenerators
{
    public class HtmlTableGenerator
    {
        /// <summary>
        /// Stamped into each result to record which generator version built it.
        /// </summary>
        private static readonly int Version = 10;

        private readonly ILogger logger;
        private readonly string csin;
        private readonly LanvoraWorkbook lanvoraWorkbook;

        public HtmlTableGenerator(ILogger logger, LanvoraWorkbook lanvoraWorkbook)
        {
            this.logger = logger;
            this.csin = lanvoraWorkbook.Meta.Csin;
            this.lanvoraWorkbook = lanvoraWorkbook;
        }

        internal static TableGeneratorResult GenerateResultForFileAndModifyHtmlFile(string localHtmlFilePath, string fileName, string period, string csin, FilingMetadata metadata = null, bool modifyHtmlFile = true, string setFilingPeriod = null)
        {
            var htmlDocument = new HtmlDocument();
            // The detected encoding is kept so the file can be written back in the same encoding.
            htmlDocument.DetectEncodingAndLoad(localHtmlFilePath);
            var encoding = htmlDocument.DetectEncoding(localHtmlFilePath);

            var tableMatrices = HtmlTableGeneratorUtilities.GetAllIntermediateTableMatrices(htmlDocument);

            // A file with no tables gives null rather than an empty result, and the file is left
            // unwritten.
            if (!tableMatrices.Any())
            {
                return null;
            }

            var tableGenResult = new TableGeneratorResult(fileName, csin, period, System.DateTime.Now, TableGenerator.Constructs.TableGenerator.Html, Version, metadata);
            int tableIndex = 1;
            foreach (var intermediateTableMatrix in tableMatrices)
            {
                // Tables are numbered from 1 in matrix order. The Id joins the XPaths of the
                // table's nodes with "::".
                tableGenResult.Tables.Add(new TableBlock()
                {
                    TableIndex = tableIndex,
                    Id = string.Join("::", intermediateTableMatrix.TableNodes.Select(n => n.XPath)),
                    CellBlocks = ConvertToCellBlocksAndAddClassToNodes(intermediateTableMatrix),
                    FilingPeriod = setFilingPeriod,
                    TitleAboveTable = intermediateTableMatrix.TitlesAboveTable
                });
                ++tableIndex;
            }

            // Class names are added to the in-memory nodes either way; this flag only decides
            // whether they are saved to disk.
            if (modifyHtmlFile)
            {
                File.WriteAllText(localHtmlFilePath, htmlDocument.DocumentNode.OuterHtml, encoding);
            }
            return tableGenResult;
        }

        /// <summary>
        /// Cells are emitted column by column, all rows of one column before the next, with 1-based
        /// row and column indexes.
        /// </summary>
        private static List<CellBlock> ConvertToCellBlocksAndAddClassToNodes(ColumnRowMatrix intermediateTableMatrix, bool modifyNodes = true)
        {
            var result = new List<CellBlock>();
            for (int c = 0; c < intermediateTableMatrix.ColumnsCount; ++c)
            {
                for (int r = 0; r < intermediateTableMatrix.RowsCount; ++r)
                {
                    var im = intermediateTableMatrix.GetCellZeroIndexed(r, c);

                    string className = null;
                    if (modifyNodes)
                    {
                        // A new GUID per cell makes each class name unique. With modifyNodes
                        // false, ClassName stays null.
                        className = $"reas-source-file-{System.Guid.NewGuid()}";
                        foreach (var node in im.Nodes)
                        {
                            node.AddClass(className);
                        }
                    }

                    // IsHeader holds for zero-based rows strictly between LastTitleRow and
                    // FirstNonHeaderRow. With 0 and 3, rows 1 and 2, that is RowIndex 2 and 3, are
                    // headers.
                    var cb = new CellBlock()
                    {
                        Id = string.Join("::", im.Nodes.Select(n => n.XPath).ToList()),
                        ClassName = className,
                        RowIndex = r+1,
                        ColumnIndex = c+1,
                        IsHeader = r < intermediateTableMatrix.FirstNonHeaderRow && r > intermediateTableMatrix.LastTitleRow,
                        Text = im.UpdatedCleanText,
                    };
                    result.Add(cb);
                }
            }
            return result;
        }
    }
}
