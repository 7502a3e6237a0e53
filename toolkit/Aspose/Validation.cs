/*
 * Wraps a library cell validation so that its type and both formulas can be read and written. A
 * wrapper comes from a library validation by implicit conversion or from a cell, where the cell
 * must already carry a validation.
 */
using System;

namespace Aspose
{
    public class Validation
    {
        public Cells.Validation Self { get; }

        public string Formula1
        {
            get { return Self.Formula1; }
            set { Self.Formula1 = value; }
        }
        
        public string Formula2
        {
            get { return Self.Formula2; }
            set { Self.Formula2 = value; }
        }
        
        public Validation(Cells.Validation validation)
        {
            Self = validation;
        }

        public Cells.ValidationType Type
        {
            get { return Self.Type; }
            set { Self.Type = value; }
        }

        public static implicit operator Validation(Cells.Validation validation)
        {
            // A null library validation converts to null rather than to a wrapper around null.
            return validation == null ? null : new Validation(validation);
        }

        public Validation(Cell cell)
        {
            Self = cell.Self.GetValidation();
            // Without a validation on the cell, construction fails with an ArgumentException whose
            // message names the worksheet and the cell address.
            if (Self == null)
                throw new ArgumentException("provided cell of " + cell.Worksheet.Name + "!" +
                    cell.GetAddress(true, true, false, false) + " " +
                    "does not have any data validation");
        }
    }
}
