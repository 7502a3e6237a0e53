/*
 * Alert that reports a failed working range definition addition by reusing an exception's text.
 */
using ResearchUtilities.Operations.Constructs;
using System;
using QuavaNix.Construct;

namespace ResearchUtilities.ModelModifications.UserMessages
{
    public class WorkingRangeDefinitionNotAddedAlert: Alert
    {
        private const string AlertTitle = "Working Range Definition(s) Not Added";

        /// <summary>
        /// The exception's Message becomes the alert body, so ex must not be null or the base call
        /// throws.
        /// </summary>
        public WorkingRangeDefinitionNotAddedAlert(Exception ex)
            : base(AlertTitle, ex.Message, false)
        {

        }
    }
}
