/*
 * Reads model-level settings stored as workbook names (column order and colour scheme) and the
 * model sheet's periods, and parses cell values to numbers. A missing setting name falls back to a
 * default, but an unrecognised value throws NotImplementedException. IsAnnualGrouped is the
 * exception, since it only answers yes or no.
 */
using QuavaNix;
using QuavaNix.Construct;

namespace ToolkitUtilities
{
    using XlInterface;
    using Period = QuavaNix.ColumnManagement.Construct.Period;

    public static class LanvoraWorkbookExtensions
    {
        public const string AnnualGrouped = "ANNUAL_GROUPED";
        public const string Chronological = "CHRONOLOGICAL";

        public static Period ModelPeriod(this LanvoraWorkbook workbook, string identifier)
        {
            // The cast throws InvalidCastException when the model worksheet is not a
            // StandardWorksheet.
            var worksheet = (StandardWorksheet)workbook.Model;
            return worksheet.ColumnManager.GetPeriodByIdentifierString(identifier);
        }

        public static string PeriodOrderType(this LanvoraWorkbook workbook)
        {
            // A missing name gives null through ?. and so counts as chronological; a value that is
            // not a string makes the cast throw.
            string modelColumnOrder = (string)workbook.NamesManager.GetName("AA.ModelColumnOrder")?.RefersToValue;
            switch (modelColumnOrder)
            {
                case "QQFYFY":
                    return AnnualGrouped;

                case null:
                    return Chronological;

                default:
                    throw new System.NotImplementedException("ModelColumnOrder should either be \"QQFYFY\" or null.");
            }
        }

        public static bool HasDriversWorksheet(this LanvoraWorkbook workbook) => workbook.Workbook.CheckWorksheetExists("Drivers");

        public static string ModelColorScheme(this LanvoraWorkbook workbook)
        {
            // A workbook without the name counts as "Lanvora", and "Canonical" maps to the same
            // scheme.
            if (!workbook.NamesManager.CheckNameExists("AA.ModelColorScheme"))
            {
                return "Lanvora";
            }

            string modelColorScheme = workbook.Workbook.GetValueByName("AA.ModelColorScheme")?.ToString();
            switch (modelColorScheme)
            {
                case "Canonical":
                    return "Lanvora";

                case "Lanvora":
                    return "Lanvora";

                case "Classic":
                    return "Classic";

                default:
                    // A name that exists but holds a null or empty value also lands here.
                    throw new System.NotImplementedException($"Incorrect model color scheme: {modelColorScheme}");
            }
        }

        public static bool IsAnnualGrouped(this LanvoraWorkbook workbook)
        {
            var namesManager = workbook.NamesManager;
            // Unlike PeriodOrderType, any value other than "QQFYFY" gives false instead of
            // throwing.
            if (namesManager.CheckNameExists("AA.ModelColumnOrder") && (string)namesManager.GetName("AA.ModelColumnOrder").RefersToValue == "QQFYFY")
            {
                return true;
            }

            return false;
        }

        public static double GetCellDoubleValue(IRange cell)
        {
            // && binds tighter than ||, so NaN comes back for a null cell, an empty constant cell,
            // or a formula mentioning tb_consensus in any letter case.
            if (cell == null || cell.Value == null && !cell.HasFormula || cell.HasFormula && cell.Formula.ToString().ToLower().Contains("tb_consensus"))
            {
                return double.NaN;
            }

            if (cell.HasFormula)
            {
                try
                {
                    // Recalculates the formula so that Value is current; a failed calculation
                    // keeps whatever value was already there.
                    cell.Calculate();
                }
                catch (System.Exception)
                {
                    // Ignore calculation errors and continue with the current value.
                }
            }

            // Parsing uses the current culture, so text such as "n/a" gives NaN and "12.5" gives
            // 12.5.
            return double.TryParse(cell?.Value?.ToString(), out double numericValue) ? numericValue : double.NaN;
        }

        public enum SubyearExtrapolation
        {
            Match, Divide, Null, Formula, FyOnly,

            // The names the updater's subyear extrapolation uses: a spread whose subyears sum up to the fiscal
            // year is divided evenly, a partial spread repeats the annual value, and without subyear values
            // only the annual is kept.
            Repeat = Match, Flows = Match, PartialSpread = Match,
            /// <summary>
            /// The aliases share the underlying values (Match is 0, Divide is 1, FyOnly is 4), so
            /// they compare equal and cannot appear as separate case labels in one switch.
            /// </summary>
            Evenly = Divide, Even = Divide, FullSpread = Divide,
            Annual = FyOnly, TotalUntilAppropriate = FyOnly
        }
    }
}
