using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix.Construct;
using QuavaNix.Exceptions;
using ModelModification.RowDefinitions.Exceptions;

namespace ModelModification.RowDefinitions.Constructs
{
    /*
    All Rows must follow a unique naming convention to ensure row identity after refactoring takes place.
    Instead of referencing rows by row number or data or statement type or near by structured block construct names, we can reference rows by name and the precise location of a row is found by Excel in any scenario, even if a row is moved to a different statement.
    */

    /// <summary>
    /// Row Id construct by nature requires validation on the id property, all are read only
    /// </summary>
    public struct RowId
    {
        /// <summary>
        /// CSIN, type, UUID separated by underscores such as y_123_XXX_8DA96823536d479eaedd5baf35d99e3f. Max 255 chars.
        /// </summary>
        private const int MaxLength = 255;

        /// <summary>
        /// Unique to the row identifier string such as 8DA96823536d479eaedd5baf35d99e3f derived from guid
        /// </summary>
        private const string GuidFormat = "N";
        
        /// <summary>
        /// Row Id references
        /// </summary>
        private const int RowIdIndex = 0;
        
        /// <summary>
        /// Row Id references
        /// </summary>
        private const int CsinIndex = 1;
        
        /// <summary>
        /// Row Id references
        /// </summary>
        private const int TypeIndex = 2;
        
        /// <summary>
        /// Row Id references
        /// </summary>
        private const int UuidIndex = 3;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Row Id name structure to validate</param>
        public RowId(string id)
        {
            (var idIsValid, string[] errors) = IsValid(id);
            // Validation runs first, so the constructor never holds an id that breaks the
            // convention.
            if (!idIsValid)
            {
                throw new RowIdException("Invalid Row ID structure. Error(s): " + string.Join("\n", errors));
            }

            Id = id;
            // A valid id always splits into exactly four parts, so the indexes below are in range.
            var idComponents = Id.Split('_');
            Csin = idComponents[CsinIndex];
            Type = idComponents[TypeIndex];
            Uuid = idComponents[UuidIndex];
        }

        /// <summary>
        /// Row Id string to use in ws.Row.AddName
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// CSIN in Id
        /// </summary>
        public string Csin { get; }

        /// <summary>
        /// Row Type in Id
        /// </summary>
        public string Type { get; }

        /// <summary>
        /// Row UUID in Id
        /// </summary>
        public string Uuid { get; }

        /// <summary>
        /// Returns RowId string from private member variable
        /// </summary>
        /// <returns>Row Id</returns>
        public override string ToString()
        {
            return Id;
        }

        /// <summary>
        /// Creates a RowId of type Data following CSIN_UUID structure
        /// </summary>
        /// <param name="csin">CSIN</param>
        /// <returns>RowId instance</returns>
        public static RowId DataRowIdCreator(string csin)
        {
            return RowIdCreator(csin, "Data");
        } 

        /// <summary>
        /// Creates a RowId of type Section following CSIN_UUID structure
        /// </summary>
        /// <param name="csin">CSIN</param>
        /// <returns>RowId instance</returns>
        public static RowId SectionRowIdCreator(string csin)
        {
            return RowIdCreator(csin, "Section");
        }

        /// <summary>
        /// Creates a RowId of type Subsection following CSIN_UUID structure
        /// </summary>
        /// <param name="csin">CSIN</param>
        /// <returns>RowId instance</returns>
        public static RowId SubsectionRowIdCreator(string csin)
        {
            // The type is spelled "SubSection" with a capital S, as ValidTypes requires.
            return RowIdCreator(csin, "SubSection");
        }

        /// <summary>
        /// Creates a RowId of type Blank following CSIN_UUID structure
        /// </summary>
        /// <param name="csin">CSIN</param>
        /// <returns>RowId instance</returns>
        public static RowId BlankRowIdCreator(string csin)
        {
            return RowIdCreator(csin, "Blank");
        }

        /// <summary>
        /// Creates a RowId of type Unstructured following CSIN_UUID structure
        /// </summary>
        /// <param name="csin">CSIN</param>
        /// <returns>RowId instance</returns>
        public static RowId UnstructuredRowIdCreator(string csin)
        {
            return RowIdCreator(csin, "Unstructured");
        }

        /// <summary>
        /// Creates a RowId of type Check following CSIN_UUID structure
        /// </summary>
        /// <param name="csin">CSIN</param>
        /// <returns>RowId instance</returns>
        public static RowId CheckRowIdCreator(string csin)
        {
            // The type is the plural "Checks" and must match the entry in ValidTypes exactly.
            return RowIdCreator(csin, "Checks");
        }

        /// <summary>
        /// Validates a RowID against conventions
        /// </summary>
        /// <param name="id">RowId name structure</param>
        /// <returns>(isValid, errors)</returns>
        public static (bool isValid, string[] errors) IsValid(string id)
        {
            var errors = new List<string>();
            // id must not be null. The length check does not stop the other checks, so all errors
            // are reported together.
            if (id.Length > MaxLength)
            {
                errors.Add($"Length is greater than the max allowed length of {MaxLength}.");
            }

            const int idElementCount = 4;
            // Splitting on every underscore means no part may contain an underscore. For example,
            // y_123_Data_ followed by 32 hex digits gives four parts.
            var idComponents = id.Split('_');
            
            if (idComponents.Length == idElementCount)
            {
                if (!RowConventionIsValid(idComponents[RowIdIndex]))
                {
                    errors.Add(
                        $"Invalid starting row convention value: '{idComponents[RowIdIndex]}'. Row IDs must start with 'y'.");
                }

                if (!CsinIsValid(idComponents[CsinIndex]))
                {
                    errors.Add($"Invalid CSIN value: '{idComponents[CsinIndex]}'.");
                }
                
                if (!TypeIsValid(idComponents[TypeIndex]))
                {
                    errors.Add($"Invalid Type value: '{idComponents[TypeIndex]}'. Valid types: {string.Join(", ", ValidTypes)}.");
                }
                
                if (!UuidIsValid(idComponents[UuidIndex]))
                {
                    errors.Add($"Invalid UUID value: '{idComponents[UuidIndex]}'.");
                }
                if (idComponents.Length != idElementCount)
                {
                    errors.Add($"Invalid number of underscores ('{'_'}'). There should be {(idElementCount - 1)}.");
                }
            }
            else
            {
                // With any count other than four parts, only this error is reported and the parts
                // are not checked.
                errors.Add($"Invalid number of underscores ('{'_'}'). There should be {(idElementCount - 1)}.");
            }

            return (!errors.Any(), errors.ToArray());
        }
        
        private static bool RowConventionIsValid(string rowConventionString)
        {
            // Only a lowercase "y" is accepted.
            return rowConventionString == "y";
        }

        private static bool UuidIsValid(string guidString)
        {
            // The "N" format means 32 hex digits with no hyphens or braces. Other GUID forms fail.
            return Guid.TryParseExact(guidString, GuidFormat, out _);
        }

        private static bool TypeIsValid(string type)
        {
            return ValidTypes.Contains(type);
        }

        private static bool CsinIsValid(string csinString)
        {
            Csin csin;
            
            try
            {
                // Only InvalidCsinException counts as invalid here; other exceptions propagate to
                // the caller.
                csin = new Csin(csinString);
            }
            catch (InvalidCsinException)
            {
                return false;
            }

            // The CSIN must also read back exactly as given, so a CSIN the Csin type accepts but
            // writes differently is rejected.
            return csin.Self == csinString;
        }

        /// <summary>
        /// Matching is case-sensitive, and the creator methods must pass one of these exact
        /// strings.
        /// </summary>
        private static readonly string[] ValidTypes = { "Data", "Section", "SubSection", "Blank", "Unstructured", "Checks" };

        private static RowId RowIdCreator(string csin, string type)
        {
            // A new GUID on each call keeps ids distinct even for the same CSIN and type.
            var uuid = Guid.NewGuid().ToString(GuidFormat);
            // Built through the constructor, so a bad CSIN throws RowIdException instead of
            // producing an invalid name.
            return new RowId(CreateRowNameStructure(csin, type, uuid));
        }

        private static string CreateRowNameStructure(string csin, string type, string uuid)
        {
            var parts = new[] {"y", csin, type, uuid};

            return string.Join("_", parts);
        }
    }
}
