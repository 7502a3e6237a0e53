using XlInterface;

namespace ToolkitUtilities.AddinCommunication
{
    public static class AddinCommunicationUtils
    {
        private const string CommunicationIdName = "CommunicationId";

        /// <summary>
        /// Removes the workbook's add-in communication id, so a saved copy is not taken for the workbook it came from.
        /// </summary>
        public static void ClearCommunicationID(IWorkbook workbook)
        {
            // Removal happens only when a non-empty id is present. A missing or empty id leaves
            // the workbook untouched.
            if (!string.IsNullOrEmpty(workbook.GetCustomXMLData(CommunicationIdName)))
            {
                workbook.RemoveCustomXMLData(CommunicationIdName);
            }
        }
    }
}
