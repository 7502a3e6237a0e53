using System;

namespace ModelModification.Exceptions
{
    /// <summary>
    /// Thrown when an anchor row does not have a valid name and thus cannot be modified
    /// </summary>
    public class AnchorRowHasNoNameException : Exception
    {
        /// <inheritdoc />
        public AnchorRowHasNoNameException() : base()
        {

        }

        /// <inheritdoc />
        public AnchorRowHasNoNameException(string message) : base(message)
        {

        }
    }
}
