// Stands in for small parts of Aspose.Cells: FindOptions (LookInType), CellsException, CellsHelper and License.
// License refuses every licence, as Aspose.Cells does with a licence it can't verify.
namespace Aspose.Cells
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;
    using ClosedXML.Excel;

    public class FindOptions
    {
        public LookInType LookInType { get; set; } = LookInType.Values;

        public bool CaseSensitive { get; set; }

        /// <summary>The text of a cell that is looked in.</summary>
        internal string Text(IXLCell cell)
        {
            var formula = cell.HasFormula ? "=" + cell.FormulaA1 : null;
            switch (LookInType)
            {
                case LookInType.Formulas: return formula ?? Values.Read(cell).ToString();
                case LookInType.Contents: return formula ?? Values.Read(cell).ToString();
                default: return Values.Read(cell).ToString();
            }
        }
    }

    public enum LookInType
    {
        Comments = 0,
        Contents = 1,
        Formulas = 2,
        Values = 3,
    }

    public class CellsException : Exception
    {
        public CellsException(string message) : base(message)
        {
        }

        public CellsException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public static class CellsHelper
    {
        /// <summary>True when the sheet name needs single quotes in a formula.</summary>
        public static bool NeedQuoteInFormula(string sheetName)
        {
            return !Regex.IsMatch(sheetName ?? string.Empty, @"^[A-Za-z_\p{L}][\w.\p{L}]*$") ||
                   Regex.IsMatch(sheetName, @"^[A-Za-z]{1,3}\d+$") || Regex.IsMatch(sheetName, @"^[Rr]\d*[Cc]\d*$");
        }
    }

    public class License
    {
        /// <summary>No licence is valid for this stand-in: every one is refused.</summary>
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("The Aspose.Cells licence is not valid.");
        }

        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException("The Aspose.Cells licence is not valid.");
        }
    }
}
