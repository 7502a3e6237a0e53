/*
 * Describes a file held by the web portal and derives a local workbook file name from it.
 */
using System;

namespace ResearchUtilities.WebPortal.Constructs
{
    public class WebPortalResource
    {
        public string Id { get; set; }
        public string Csin { get; set; }

        public string FileUrl { get; set; }

        public string FileName { get; set; }

        public string FolderPath { get; set; }

        public string ModelVersion { get; set; }

        public string UploaderId { get; set; }

        public string UploaderName { get; set; }

        /// <summary>
        /// Null FileName gives null. Otherwise every '/' becomes '-' and ".xlsx" is appended, so
        /// "Q1/Q2 model" becomes "Q1-Q2 model.xlsx".
        /// </summary>
        public string GetSafeExcelFileName()
        {
            if (FileName == null)
                return null;
            return FileName.Replace('/', '-') + ".xlsx";
        }
    }
}
