/*
 * Four search targets numbered 0 to 3, plus three aliases; WholeFormulaValue equals Values, not
 * Formulas.
 */
namespace XlInterface
{
    public enum FindOptions
    {
        FormulasAndValues = 0,
        Values = 1,
        Comments = 2,
        Formulas = 3,
        EntireCell = FormulasAndValues,
        WholeFormula = Formulas,
        WholeFormulaValue = Values,
    }
}
