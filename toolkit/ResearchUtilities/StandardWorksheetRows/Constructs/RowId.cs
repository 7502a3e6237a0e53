/*
 * Represents a row identifier of the form y_csin_type_uuid, which is validated when constructed
 * and then split into its parts. The creator methods build a fresh identifier for one of six row
 * types, using a new GUID in the "N" format. IsValid collects a message for every problem found
 * rather than stopping at the first. The constructor throws RowIdException with all of those
 * messages joined by newlines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix.Construct;
using QuavaNix.Exceptions;
using ResearchUtilities.StandardWorksheetRows.Exceptions;

namespace ResearchUtilities.StandardWorksheetRows.Constructs
{
    public struct RowId
    {
        /// <summary>
        /// The type segment must equal one of these exactly, with case mattering, so "subsection"
        /// is rejected.
        /// </summary>
        private static readonly string[] ValidTypes = {"Data", "Section", "SubSection", "Blank", "Unstructured", "Checks"};

        /// <summary>
        /// This is the maximum length of the whole identifier string. Exceeding it adds an error,
        /// but the segments are still checked.
        /// </summary>
        private const int MaxLength = 255;
        private const string GuidFormat = "N";
        /// <summary>
        /// These are segment positions after splitting on underscores; segment 0 is the fixed "y"
        /// prefix.
        /// </summary>
        private const int RowIdIndex = 0;
        private const int CsinIndex = 1;
        private const int TypeIndex = 2;
        private const int UuidIndex = 3;

        public string Id { get; }
        public string Csin { get; }
        public string Type { get; }
        public string Uuid { get; }

        /// <summary>
        /// Validation passes only with exactly four segments, so indexes 1 to 3 of the split below
        /// always exist.
        /// </summary>
        public RowId(string id)
        {
            var (isValid, errors) = IsValid(id);

            if (!isValid)
            {
                var errorMessages = string.Join("\n", errors);
                throw new RowIdException("Invalid Row ID structure. Error(s): " + errorMessages);
            }
            Id = id;
            var splitId = Id.Split('_');
            Csin = splitId[CsinIndex];
            Type = splitId[TypeIndex];
            Uuid = splitId[UuidIndex];
            
        }

        public override string ToString() => Id;

        public static RowId DataRowIdCreator(string csin) => RowIdCreator(csin, "Data");
        
        public static RowId SectionRowIdCreator(string csin) => RowIdCreator(csin, "Section");

        public static RowId SubsectionRowIdCreator(string csin) => RowIdCreator(csin, "SubSection");

        public static RowId BlankRowIdCreator(string csin) => RowIdCreator(csin, "Blank");

        public static RowId UnstructuredRowIdCreator(string csin) => RowIdCreator(csin, "Unstructured");

        public static RowId CheckRowIdCreator(string csin) => RowIdCreator(csin, "Checks");

        /// <summary>
        /// The id must not be null, since its length is read first. Example: "y_X_Data" splits into
        /// three parts and yields only the underscore-count error. A CSIN or type that itself
        /// contains an underscore changes the segment count, so it fails the same way.
        /// </summary>
        public static (bool isValid, string[] errors) IsValid(string id)
        {
            var idIsValid = new List<string>();

            if (id.Length > MaxLength)
            {
                idIsValid.Add($"Length is greater than the max allowed length of {MaxLength}.");
            }

            const int rowIdLength = 4;
            var splitRowId = id.Split('_');

            if (splitRowId.Length == rowIdLength)
            {
                if (!RowConventionIsValid(splitRowId[RowIdIndex]))
                {
                    idIsValid.Add($"Invalid starting row convention value: '{splitRowId[RowIdIndex]}'. Row IDs must start with 'y'.");
                }
                if (!CsinIsValid(splitRowId[CsinIndex]))
                {
                    idIsValid.Add($"Invalid CSIN value: '{splitRowId[CsinIndex]}'.");
                }
                if (!TypeIsValid(splitRowId[TypeIndex]))
                {
                    idIsValid.Add($"Invalid Type value: '{splitRowId[TypeIndex]}'. Valid types: {string.Join(", ", ValidTypes)}.");
                }
                if (!UuidIsValid(splitRowId[UuidIndex]))
                {
                    idIsValid.Add($"Invalid UUID value: '{splitRowId[UuidIndex]}'.");
                }
            }
            else
            {
                // The message asks for 3 underscores, one fewer than the four segments.
                idIsValid.Add($"Invalid number of underscores ('{"_"}'). There should be {rowIdLength-1}.");
            }
            return (isValid: !idIsValid.Any(), errors: idIsValid.ToArray());
        }

        private static bool RowConventionIsValid(string rowConventionString) => rowConventionString == "y";

        /// <summary>
        /// The "N" format is 32 hex digits with no hyphens or braces, so the usual hyphenated GUID
        /// text fails here.
        /// </summary>
        private static bool UuidIsValid(string guidString) => Guid.TryParseExact(guidString, GuidFormat, out _);

        private static bool TypeIsValid(string type) => ValidTypes.Contains(type);

        /// <summary>
        /// A string that the Csin constructor accepts but normalises to a different Self value is
        /// rejected, so only the exact canonical form passes. Only InvalidCsinException is turned
        /// into false; any other exception propagates.
        /// </summary>
        private static bool CsinIsValid(string csinString)
        {
            Csin csin = null;
            
            try
            {
                csin = new Csin(csinString);
            }
            catch (InvalidCsinException)
            {
                return false;
            }
            
            return csin.Self == csinString;
        }

        /// <summary>
        /// The built string still goes through the validating constructor, so an invalid csin makes
        /// this throw RowIdException.
        /// </summary>
        private static RowId RowIdCreator(string csin, string type)
        {
            var guid = Guid.NewGuid();
            
            var guidString = guid.ToString(GuidFormat);

            var rowNameStructure = CreateRowNameStructure(csin, type, guidString);

            return new RowId(rowNameStructure);
        }

        private static string CreateRowNameStructure(string csin, string type, string uuid)
        {
            var rowNameStructure = new[] {"y", csin, type, uuid};

            return string.Join("_", rowNameStructure);
        }
    }
}
