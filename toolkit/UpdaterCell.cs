/*
 * Snapshots one indexed cell for the updater: its address, its column and a value. For formula
 * cells, Value is the formula text, alongside a pretty-printed form and a relational form parsed
 * by the workbook. A null indexed cell leaves every property null.
 */
using QuavaNix.ColumnManagement.Construct;
using QuavaNix.Construct;
using ToolkitUtilities;
using Updater.Constructs.UpdaterWorkbooks;

public class UpdaterCell
{
    public string Address { get; }
    public object Value { get; }
    public object RelationalFormula { get; }
    public object PrettyPrintFormula { get; }
    public Column Column { get; }
    /// <summary>
    /// Depends on the parsed relational form, which is only set for formula cells.
    /// </summary>
    public bool HasFormula => RelationalFormula != null;

    public UpdaterCell(IndexedCell indexedCell, UpdaterWorkbook updaterWorkbook)
    {
        if (indexedCell != null)
        {
            Address = indexedCell.Cell.GetAddress(false, false, false, false);

            if (indexedCell.Cell.HasFormula)
            {
                PrettyPrintFormula = CellFormulaPrettyPrinter.BuildCellPrettyPrint(indexedCell.Cell, updaterWorkbook);
                RelationalFormula = updaterWorkbook.ParseFormula(indexedCell.Cell).RelationalFormulaString;
                Value = indexedCell.Cell.Formula.ToString();
            }
            else if (indexedCell.Cell.Value != null)
            {
                Value = indexedCell.Cell.Value;
            }
            else
            {
                // An empty cell reads as an empty string rather than null, so only a null input
                // leaves Value null.
                Value = string.Empty;
            }

            Column = indexedCell.Column;
        }
    }
}
