/*
 * Exception raised during a company-specific identifier update. It covers a name clash when
 * joining an equivalent pair and non-equivalent pairs that remain after an update.
 */
using System;
using QuavaNix.Exceptions;

namespace ResearchUtilities.StandardWorksheetRows.Exceptions
{
    public class UpdateCompanySpecificRowIdentifiersException : BaseLanvoraException
    {
        public UpdateCompanySpecificRowIdentifiersException()
        {
        }

        public UpdateCompanySpecificRowIdentifiersException(string message) : base(message)
        {
        }
        
        public UpdateCompanySpecificRowIdentifiersException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
