/*
 * Holds string metadata about a source file and its filing, built either from named optional
 * arguments or from one positional row of values. Both constructors set the same 21 properties in
 * the same order and append each value to Attributes right after setting it. The row constructor
 * reads column 0 into FileId through column 20 into FilingReceivedDate, matching the parameter
 * order of the named constructor. Properties have private setters and are assigned only in the
 * constructors.
 */
using System.Collections.Generic;

namespace SourceFileManagement.SourceFiles
{
    /// <summary>
    /// Additional metadata about the source file
    /// </summary>
    public class SourceFileMetadata
    {
        /// <summary>
        /// After either constructor this list holds exactly 21 entries, one per property, in column
        /// order: index 0 is FileId and index 20 is FilingReceivedDate. Null values are added too,
        /// so each position stays aligned with its column even when data is missing.
        /// </summary>
        public List<string> Attributes { get; } = new List<string>();

        /// <summary>
        /// Every parameter defaults to null, so calling this with no arguments gives 21 null
        /// properties and 21 null entries in Attributes.
        /// </summary>
        public SourceFileMetadata(
            string fileId = null,
            string fileKey = null,
            string fileName = null,
            string fileExtension = null,
            string fileCreatedDateTime = null,
            string companyCsin = null,
            string companyCik = null,
            string companyTicker = null,
            string companyName = null,
            string filingAccessionNumber = null,
            string filingType = null,
            string filingFiledDate = null,
            string filingPeriodEndDate = null,
            string filingPeriod = null,
            string modelVersion = null,
            string edgarProFilingId = null,
            string edgarProFilingTypeId = null,
            string edgarProCompanyId = null,
            string lanvoraUserEmail = null,
            string filingAcceptanceDate = null,
            string filingReceivedDate = null)
        {
            // Each assignment is followed at once by its Add, so the order of these statements
            // sets the index of each value in Attributes; moving a pair would shift positions away
            // from the row constructor's column order.
            FileId = fileId;
            Attributes.Add(FileId);
            FileKey = fileKey;
            Attributes.Add(FileKey);
            FileName = fileName;
            Attributes.Add(FileName);
            FileExtension = fileExtension;
            Attributes.Add(FileExtension);
            FileCreatedDateTime = fileCreatedDateTime;
            Attributes.Add(FileCreatedDateTime);
            CompanyCsin = companyCsin;
            Attributes.Add(CompanyCsin);
            CompanyCik = companyCik;
            Attributes.Add(CompanyCik);
            CompanyTicker = companyTicker;
            Attributes.Add(CompanyTicker);
            CompanyName = companyName;
            Attributes.Add(CompanyName);
            FilingAccessionNumber = filingAccessionNumber;
            Attributes.Add(FilingAccessionNumber);
            FilingType = filingType;
            Attributes.Add(FilingType);
            FilingFiledDate = filingFiledDate;
            Attributes.Add(FilingFiledDate);
            FilingPeriodEndDate = filingPeriodEndDate;
            Attributes.Add(FilingPeriodEndDate);
            FilingPeriod = filingPeriod;
            Attributes.Add(FilingPeriod);
            ModelVersion = modelVersion;
            Attributes.Add(ModelVersion);
            EdgarProFilingId = edgarProFilingId;
            Attributes.Add(EdgarProFilingId);
            // The edgarProFilingTypeId argument is stored in the EdgarProFilingType property.
            EdgarProFilingType = edgarProFilingTypeId;
            Attributes.Add(EdgarProFilingType);
            EdgarProCompanyId = edgarProCompanyId;
            Attributes.Add(EdgarProCompanyId);
            LanvoraUserEmail = lanvoraUserEmail;
            Attributes.Add(LanvoraUserEmail);
            FilingAcceptanceDate = filingAcceptanceDate;
            Attributes.Add(FilingAcceptanceDate);
            FilingReceivedDate = filingReceivedDate;
            Attributes.Add(FilingReceivedDate);
        }

        /// <summary>
        /// Metadata creator for a row of metadata values
        /// </summary>
        /// <param name="row">The metadata values in column order</param>
        public SourceFileMetadata(object[] row)
        {
            // Short rows are padded with nulls so every index up to 20 can be read. For example, a
            // 5-element row becomes 21 elements, with indices 5 to 20 null, so those properties
            // are null. Array.Resize replaces only this local parameter, so the caller's array
            // keeps its length. Columns past index 20 are ignored, and a null row throws at
            // row.Length.
            if (row.Length < 21)
                System.Array.Resize(ref row, 21);
            // A null cell stays null through the ?. operator; any other cell is converted with
            // ToString, so a boxed 42 is stored as "42".
            FileId = row[0]?.ToString();
            Attributes.Add(FileId);
            FileKey = row[1]?.ToString();
            Attributes.Add(FileKey);
            FileName = row[2]?.ToString();
            Attributes.Add(FileName);
            FileExtension = row[3]?.ToString();
            Attributes.Add(FileExtension);
            FileCreatedDateTime = row[4]?.ToString();
            Attributes.Add(FileCreatedDateTime);
            CompanyCsin = row[5]?.ToString();
            Attributes.Add(CompanyCsin);
            CompanyCik = row[6]?.ToString();
            Attributes.Add(CompanyCik);
            CompanyTicker = row[7]?.ToString();
            Attributes.Add(CompanyTicker);
            CompanyName = row[8]?.ToString();
            Attributes.Add(CompanyName);
            FilingAccessionNumber = row[9]?.ToString();
            Attributes.Add(FilingAccessionNumber);
            FilingType = row[10]?.ToString();
            Attributes.Add(FilingType);
            FilingFiledDate = row[11]?.ToString();
            Attributes.Add(FilingFiledDate);
            FilingPeriodEndDate = row[12]?.ToString();
            Attributes.Add(FilingPeriodEndDate);
            FilingPeriod = row[13]?.ToString();
            Attributes.Add(FilingPeriod);
            ModelVersion = row[14]?.ToString();
            Attributes.Add(ModelVersion);
            EdgarProFilingId = row[15]?.ToString();
            Attributes.Add(EdgarProFilingId);
            EdgarProFilingType = row[16]?.ToString();
            Attributes.Add(EdgarProFilingType);
            EdgarProCompanyId = row[17]?.ToString();
            Attributes.Add(EdgarProCompanyId);
            LanvoraUserEmail = row[18]?.ToString();
            Attributes.Add(LanvoraUserEmail);
            FilingAcceptanceDate = row[19]?.ToString();
            Attributes.Add(FilingAcceptanceDate);
            // Index 20 is the last column read, and the padding above guarantees that it exists.
            FilingReceivedDate = row[20]?.ToString();
            Attributes.Add(FilingReceivedDate);
        }

        /// <summary>
        /// These properties are assigned only by the constructors, and Attributes holds the same
        /// values in this same order.
        /// </summary>
        public string FileId { get; private set; }
        public string FileKey { get; private set; }
        public string FileName { get; private set; }
        public string FileExtension { get; private set; }
        public string FileCreatedDateTime { get; private set; }
        public string CompanyCsin { get; private set; }
        public string CompanyCik { get; private set; }
        public string CompanyTicker { get; private set; }
        public string CompanyName { get; private set; }
        public string FilingAccessionNumber { get; private set; }
        public string FilingType { get; private set; }
        public string FilingFiledDate { get; private set; }
        public string FilingPeriodEndDate { get; private set; }
        public string FilingPeriod { get; private set; }
        public string ModelVersion { get; private set; }
        public string EdgarProFilingId { get; private set; }
        public string EdgarProFilingType { get; private set; }
        public string EdgarProCompanyId { get; private set; }
        public string LanvoraUserEmail { get; private set; }
        public string FilingAcceptanceDate { get; private set; }
        public string FilingReceivedDate { get; private set; }
    }
}
