using System;
using System.Collections.Generic;
using XlInterface;

namespace QuavaNix.NamesManagement
{
    /// <summary>
    /// Defines a set of <see cref="IName"/> object that 
    /// belong to the same row. This is most widely used in the Model and SummaryPage worksheets.
    /// </summary>
    public class RowNames
    {

        /// <summary>
        /// True if the <see cref="IName"/> is a canonical company-specific row.
        /// </summary>
        /// <param name="name">The name being checked.</param>
        /// <param name="csin">Optional csin the name must belong to.</param>
        public static bool IsCanonicalCompanySpecificName(string name, string csin = null)
        {
            // A null name is reported as not company-specific rather than throwing.
            if (name == null)
            {
                return false;
            }

            // A null or empty csin drops the csin check, so any y_ or z_ prefix counts. With csin
            // "AB", the name "y_ABC_Rev" fails because the trailing underscore makes the prefix
            // "y_AB_".
            if (string.IsNullOrEmpty(csin))
            {
                return name.StartsWith("y_") || name.StartsWith("z_");
            }

            return name.StartsWith("y_" + csin + "_") || name.StartsWith("z_" + csin + "_");
        }

        /// <summary>
        /// True if the <see cref="IName"/> is a company-specific row.
        /// </summary>
        /// <param name="name">The name being checked.</param>
        /// <param name="csin">Optional csin the name must belong to.</param>
        public static bool IsCompanySpecificName(string name, string csin = null)
        {
            if (name == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(csin))
            {
                // Names starting with a_ are company-specific but never canonical, so the two
                // checks can disagree on the same name.
                return (IsCanonicalCompanySpecificName(name, csin) || name.StartsWith("a_"));
            }

            return (IsCanonicalCompanySpecificName(name, csin) || name.StartsWith("a_" + csin + "_"));
        }

        /// <summary>
        /// Gets the <see cref="IName"/> object for the `CompanySpecific` tag.
        /// </summary>
        public IName CompanySpecific { get; internal set; }

        /// <summary>
        /// Gets the list of <see cref="IName"/> objects that don't match the `CompanySpecific` tag.
        /// </summary>
        public List<IName> OtherNames { get; } = new List<IName>();

        /// <summary>
        /// Initializes a new instance of the <see cref="RowNames"/> class.
        /// </summary>
        /// <param name="companySpecificname">Gets or sets the <see cref="IName"/> object for the `CompanySpecific` tag.</param>
        public RowNames(IName companySpecificname = null)
        {
            // A null argument is allowed and leaves CompanySpecific unset, while OtherNames always
            // starts as an empty list.
            CompanySpecific = companySpecificname;
        }
    }
}
