/*
 * An exception type with no message or data, so only its type sets it apart.
 */
using System;

namespace ResearchUtilities.MiscUtilities.Exceptions
{
    public class UserExitException : Exception
    {
        public UserExitException()
            :base()
        {
        }
    }
}
