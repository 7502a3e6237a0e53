using XlInterface;

namespace ToolkitUtilities.Constructs
{
    /// <summary>
    /// The arguments of a Dravovo formula (DRAVOVO.CD) in a cell: company, formula flag, period, row name and scale.
    /// </summary>
    public class DravovoFormulaParams
    {
        public DravovoFormulaParams(IRange formulaCell, string companyIdentifier, string formulaFlag, string period, string rowName, string scale)
        {
            FormulaCell = formulaCell;
            CompanyIdentifier = companyIdentifier;
            FormulaFlag = formulaFlag;
            Period = period;
            RowName = rowName;
            Scale = scale;
        }

        public IRange FormulaCell { get; }

        public string CompanyIdentifier { get; }

        public string FormulaFlag { get; }

        public string Period { get; }

        public string RowName { get; }

        public string Scale { get; }

        /// <summary>
        /// What the cell's formula does with the function's value after its call (e.g. "*1000"), or empty.
        /// </summary>
        public string Calculation
        {
            get
            {
                // Text after the first ')' in the formula, trimmed: for
                // "=_xldudf_DRAVOVO_CD(A1,B1,C1)*1000" this is "*1000". Without a formula or a ')'
                // it is empty.
                var formula = FormulaCell?.Formula?.ToString() ?? string.Empty;
                var end = formula.IndexOf(')');
                return end < 0 ? string.Empty : formula.Substring(end + 1).Trim();
            }
        }
    }
}
