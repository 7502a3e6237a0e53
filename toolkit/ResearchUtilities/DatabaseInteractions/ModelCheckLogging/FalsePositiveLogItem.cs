/*
 * Holds one reported model-check false positive: who reported it, when, their permission flags and
 * where in the model it applies. The location strings are packed into LogItemIndexFields, which
 * also infers the index type. The comparer matches items on check id, user, both permission flags
 * and those location strings. It ignores the reporting date, so a report submitted again on a
 * later date counts as the same item.
 */
using System;
using System.Collections.Generic;
using ResearchUtilities.DatabaseInteractions.SourceFileAttribution;

namespace ResearchUtilities.DatabaseInteractions.ModelCheckLogging
{
    public class FalsePositiveLogItem
    {
        /// <summary>
        /// This constructor leaves IndexFields as the default struct, whose strings are null and
        /// whose Type is Ambiguous.
        /// </summary>
        public FalsePositiveLogItem()
        {
        }

        public FalsePositiveLogItem(
            DateTime reportingDate,
            string modelCheckId,
            string reportingUser,
            string csin,
            string worksheetName,
            string companySpecificName,
            string period,
            string definedName,
            bool hasAnalystPermission,
            bool hasSuperUserPermission)
        {
            ReportingDate = reportingDate;
            ModelCheckId = modelCheckId;
            ReportingUser = reportingUser;
            // Building the struct here classifies the location at once. For example, csin,
            // worksheet and companySpecificName without a period or definedName give Type Row.
            IndexFields = new LogItemIndexFields(csin, worksheetName, companySpecificName, period, definedName);
            HasAnalystPermission = hasAnalystPermission;
            HasSuperUserPermission = hasSuperUserPermission;
        }

        public DateTime ReportingDate { get; set; }
        public string ModelCheckId { get; set; }
        public string ReportingUser { get; set; }
        public bool HasAnalystPermission { get; set; }
        public bool HasSuperUserPermission { get; set; }
        public LogItemIndexFields IndexFields { get; set; }
    }

    public class PreviouslySubmittedFalsePositiveEqualityComparer : IEqualityComparer<FalsePositiveLogItem>
    {
        public bool Equals(FalsePositiveLogItem x, FalsePositiveLogItem y)
        {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (x == null)
                {
                    return false;
                }

                if (y == null)
                {
                    return false;
                }

                // Items of different runtime types, such as a derived item and a base one, count
                // as unequal even when all fields match.
                if (x.GetType() != y.GetType())
                {
                    return false;
                }

                // IndexFields.Equals compares the five location strings ordinally, so a null
                // string and an empty string are not equal here.
                return x.ModelCheckId == y.ModelCheckId &&
                    x.ReportingUser == y.ReportingUser &&
                    x.HasAnalystPermission == y.HasAnalystPermission &&
                    x.HasSuperUserPermission == y.HasSuperUserPermission && (
                        x.IndexFields.Equals(y.IndexFields)
                    );
        }

        public int GetHashCode(FalsePositiveLogItem obj)
        {
            // The multiply-then-xor by 397 mixes the same fields that Equals compares, so equal
            // items always get the same hash. unchecked lets the products wrap instead of
            // throwing.
            const int prime = 397;
            unchecked
            {
                var hashCode = (obj.ModelCheckId != null ? obj.ModelCheckId.GetHashCode() : 0);
                hashCode = (hashCode * prime) ^ (obj.ReportingUser != null ? obj.ReportingUser.GetHashCode() : 0);
                hashCode = (hashCode * prime) ^ obj.HasAnalystPermission.GetHashCode();
                hashCode = (hashCode * prime) ^ obj.HasSuperUserPermission.GetHashCode();
                hashCode = (hashCode * prime) ^ obj.IndexFields.GetHashCode();
                return hashCode;
            }
        }
    }
}
