using System;
using QuavaNix.Exceptions;

namespace ModelModification.RowDefinitions.Exceptions
{
    /// <summary>
    /// Custom Row ID name structure exceptions
    /// </summary>
    public class RowIdException : BaseLanvoraException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RowIdException()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RowIdException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RowIdException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
