/*
 * Exception for mapper failures, with a settable flag saying whether a solution exists; the flag
 * defaults to false.
 */
using System;

namespace FunctionsMapper.Exceptions {
    public class FunctionsMapperException : Exception {
        public bool HasSolution { get; set; }

        public FunctionsMapperException(string message, bool hasSolution = false) : base(message) {
            HasSolution = hasSolution;
        }
    }
}
