/*
 * Exception that carries only a message; WorkbookValidator throws it when worksheets' periods
 * differ from the Model's.
 */
using System;
using System.Diagnostics.CodeAnalysis;
namespace PeriodInserterTool
{
    [ExcludeFromCodeCoverage]
    public class PeriodInserterException : Exception
    {
        public PeriodInserterException(string message) : base(message)
        {
        }
    }
}
