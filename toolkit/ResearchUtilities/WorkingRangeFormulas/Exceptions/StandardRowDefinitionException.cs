/*
 * Error raised when a row cannot be turned into, or written from, a standard row definition.
 */
using System;
using QuavaNix.Exceptions;

namespace ResearchUtilities.WorkingRangeFormulas.Exceptions {
    public class StandardRowDefinitionException : BaseLanvoraException {
        public StandardRowDefinitionException(string message) : base(message) {}

        public StandardRowDefinitionException(string message, Exception inner) : base(message, inner) {}
    }
}
