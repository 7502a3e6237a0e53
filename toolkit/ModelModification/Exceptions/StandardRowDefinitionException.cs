using System;
using QuavaNix.Exceptions;

namespace ModelModification.Exceptions
{
    /// <summary>
    /// Exceptions thrown from the ApplyStandardRowDefinitionsOperator during execution
    /// </summary>
    public class StandardRowDefinitionException : BaseLanvoraException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Exception text</param>
        public StandardRowDefinitionException(string message) : base(message)
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Exception text</param>
        /// <param name="inner">InnerException</param>
        public StandardRowDefinitionException(string message, Exception inner) : base(message, inner)
        {

        }
    }
}
