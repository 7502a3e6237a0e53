/*
 * Exception thrown when a range formula cannot be expanded, or when the expanded formula's result
 * differs from the original.
 */
using QuavaNix.Exceptions;
using System;

namespace ResearchUtilities.FormulaConverter
{
    public class FormulaConversionException : BaseLanvoraException
    {
        public FormulaConversionException() { }
        public FormulaConversionException(string message) : base(message) { }

        public FormulaConversionException(string message, Exception ex) : base(message, ex) { }
    }
}
