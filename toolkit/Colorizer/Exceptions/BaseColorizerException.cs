/*
 * Common base for colorizer exceptions. It forwards the message, the workbook and any inner
 * exception to BaseLanvoraException, so callers can catch every colorizer failure through this one
 * type.
 */
using QuavaNix;
using QuavaNix.Exceptions;
using System;

namespace Colorizer.Exceptions
{
    public class BaseColorizerException : BaseLanvoraException
    {
        public BaseColorizerException(string message) : base(message)
        {
        }

        public BaseColorizerException(LanvoraWorkbook lanvoraWorkbook) : base(lanvoraWorkbook)
        {
        }

        public BaseColorizerException(string message, LanvoraWorkbook lanvoraWorkbook) : base(message, lanvoraWorkbook)
        {
        }

        public BaseColorizerException(string message, Exception inner, LanvoraWorkbook lanvoraWorkbook) : base(message, inner, lanvoraWorkbook)
        {
        }
    }
}
