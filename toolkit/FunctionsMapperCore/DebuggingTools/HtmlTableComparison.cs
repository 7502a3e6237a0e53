/*
 * Renders a prior table and a current table side by side as HTML, to show how a prior-period value
 * was compared, and gives these comparisons value equality so the store's set keeps one entry per
 * comparison. The constructor only captures its inputs. GetHtmlOutput writes the model name, the
 * value description and the scenario label, then calls BuildTable for the prior table and then for
 * the current one. Cells are colored according to which table they belong to and which row indexes
 * were passed in.
 */
using SourceFileManagement.TableGenerator.Constructs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FunctionsMapperCore.DebuggingTools
{
    public class HtmlTableComparison
    {

        private readonly TableBlock priorTable;
        private readonly TableBlock currentTable;
        private readonly string priorPeriodValueDescription;
        private readonly int priorPeriodCellRowIndex;
        private readonly List<int> rowDescriptionRows;
        private readonly string ModelName;
        private readonly TableComparisonScenario ComparisonScenario;

        public HtmlTableComparison(TableBlock priorTable, TableBlock currentTable, string priorPeriodValueDescription, int priorPeriodCellRowIndex, List<int> rowDescriptionRows, string modelName, TableComparisonScenario tableComparisonScenario)
        {
            this.priorTable = priorTable;
            this.currentTable = currentTable;
            this.priorPeriodValueDescription = priorPeriodValueDescription;
            this.priorPeriodCellRowIndex = priorPeriodCellRowIndex;
            this.rowDescriptionRows = rowDescriptionRows;
            this.ModelName = modelName;
            ComparisonScenario = tableComparisonScenario;
        }

        /// <summary>
        /// Equality rests on the two table Ids, the prior-period row index, the model name and the
        /// scenario. The value description and the description rows are left out, so two
        /// comparisons that differ only there count as one entry in a HashSet.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            var htmlTableComparison = (HtmlTableComparison)obj;

            return this.priorTable.Id == htmlTableComparison.priorTable.Id
                && this.currentTable.Id == htmlTableComparison.currentTable.Id
                && this.priorPeriodCellRowIndex == htmlTableComparison.priorPeriodCellRowIndex
                && this.ModelName == htmlTableComparison.ModelName
                && this.ComparisonScenario == htmlTableComparison.ComparisonScenario;
        }
        /// <summary>
        /// Hashes the same five fields that Equals compares, so equal objects get equal hashes.
        /// unchecked lets the multiply-by-23 steps wrap around instead of throwing when overflow
        /// checking is on. ModelName must be non-null, or its GetHashCode call throws.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + this.priorTable.Id.GetHashCode();
                hash = hash * 23 + this.currentTable.Id.GetHashCode();
                hash = hash * 23 + this.priorPeriodCellRowIndex.GetHashCode();
                hash = hash * 23 + this.ModelName.GetHashCode();
                hash = hash * 23 + this.ComparisonScenario.GetHashCode();
                return hash;
            }
        }

        public string GetHtmlOutput()
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Adds model description
            stringBuilder.Append($"<p>From model: {this.ModelName}</p>");
            // Adds prior period value description as green background color
            stringBuilder.Append($"<p><b>Prior period value description: </b><span style='background-color: #90EE90'>{this.priorPeriodValueDescription}</span></p>");
            // Adds table comparison scenario type with colored background
            string tableComparisonScenarioMessage = ComparisonScenario switch
            {
                TableComparisonScenario.NoMatchingSubheader => "<span style='background-color: #7FDBFF'>No Matching Subheader</span>",
                TableComparisonScenario.MultipleMatchingRowDescriptions => "<span style='background-color: #ffa454'>Multiple Matching Row Descriptions</span>",
                TableComparisonScenario.NoMatchingRowDescriptions => "<span style='background-color: #FF5155'>No Matching Row Descriptions</span>",
                _ => throw new NotImplementedException()
            };
            // A scenario other than the three handled above has already thrown
            // NotImplementedException by this point, so only those three ever produce output.
            stringBuilder.Append($"Table Comparison Scenario: {tableComparisonScenarioMessage}");

            // Open table tag to generate prior and current table side by side
            stringBuilder.Append("<div style='margin: 0 auto'>");
            // The prior table goes first with isPriorTable set, so its prior-period row gets the
            // same green as the description above. The current table follows, and its description
            // rows are shaded pink.
            BuildTable(stringBuilder, priorTable, isPriorTable: true);
            BuildTable(stringBuilder, currentTable);
            // Close table tag
            stringBuilder.Append("</div>");
            // Add break and horizontal rule
            stringBuilder.Append("<br/><br/><hr/><br/>");
            return stringBuilder.ToString();
        }

        private void BuildTable(StringBuilder stringBuilder, TableBlock table, bool isPriorTable = false)
        {
            // inline-block lets the two tables sit next to each other inside the wrapping div.
            stringBuilder.Append("<table style='display:inline-block;margin-right:1em'>"); // Open Table Tag

            // Rows are walked 1-based up to RowsCount, so priorPeriodCellRowIndex and
            // rowDescriptionRows must use the same 1-based numbering to match.
            for (int rowIndex = 1; rowIndex <= table.GetTableShape().RowsCount; rowIndex++)
            {
                int currentRow = rowIndex;
                // Each cell takes the first style that applies: header cells become th, then the
                // prior-period row of the prior table is green, then description rows of the
                // current table are pink, and any other cell is a plain td. SelectMany flattens
                // each cell's string into characters, which string.Join with an empty separator
                // puts back together.
                string cellRow = string.Join(String.Empty, table.CellsInRow(rowIndex).SelectMany(c => c.IsHeader ? $"<th>{c.Text}</th>" : currentRow == priorPeriodCellRowIndex && isPriorTable ? $"<td style='background-color: #90EE90'>{c.Text}</td>" : rowDescriptionRows.Contains(currentRow) && !isPriorTable ? $"<td style='background-color: #FFC0CB;opacity:0.8'>{c.Text}</td>" : $"<td>{c.Text}</td>"));
                stringBuilder.Append($"<tr>{cellRow}</tr>");
            }

            stringBuilder.Append("</table>"); // Close table tag
        }
    }
}
