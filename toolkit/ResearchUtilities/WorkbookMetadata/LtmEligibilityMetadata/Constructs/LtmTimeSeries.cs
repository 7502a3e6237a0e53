/*
 * Projects a QuavaNix TimeSeries into a slim copy and compares such copies. The copy holds the row
 * name, its time association, and only the data points whose LTM eligibility is explicitly false.
 * Each constructor copies from its source construct field by field; a null source leaves the
 * properties at their defaults instead of throwing. LtmTimeSeriesComparer checks the row-level
 * fields and then hands the point lists, in order, to LtmIneligibilityDataPointComparer. Both
 * comparers return a constant hash code, so hash-based collections place every instance in one
 * bucket and rely on Equals alone.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaNix.Constructs;

namespace ResearchUtilities.WorkbookMetadata.LtmEligibilityMetadata.Constructs
{
    public class LtmTimeSeries
    {
        public string RowName { get; set; }

        public RowMetaData RowMetaData { get; set; }

        public List<LtmIneligibleDataPoint> IneligibleDataPoints { get; set; }

        public LtmTimeSeries() { }

        public LtmTimeSeries(TimeSeries timeSeries)
        {
            RowName = timeSeries.Row_Name;
            // Passing a null source here yields a RowMetaData whose TimeAssociation is null.
            RowMetaData = new RowMetaData(timeSeries.RowMetaData);
            // Because the filter uses `is false`, points with null LTMData, a null Eligibility or
            // true are all dropped. For example, eligibilities false, true and null keep only the
            // first point. A null DataPoints list leaves IneligibleDataPoints null rather than
            // empty.
            IneligibleDataPoints = timeSeries.DataPoints?.Where(dp => dp.LTMData?.Eligibility is false)
                .Select(dp => new LtmIneligibleDataPoint(dp))
                .ToList();
        }
    }

    public class RowMetaData
    {
        public string TimeAssociation { get; set; }

        public RowMetaData()
        {
            
        }

        public RowMetaData(QuavaNix.Constructs.RowMetaData timeSeriesRowMetaData)
        {
            if (timeSeriesRowMetaData is null)
                return;

            TimeAssociation = timeSeriesRowMetaData.Time_Association;
        }
    }

    public class LtmIneligibleDataPoint
    {
        public string Period { get; set; }

        public CellMetaData CellMetaData { get; set; }

        public LtmCellData LtmCellData { get; set; }

        public LtmIneligibleDataPoint() { }

        public LtmIneligibleDataPoint(DataPoint dp)
        {
            // This guard repeats the LtmTimeSeries filter, so a point that is not explicitly
            // ineligible produces an object whose properties all stay null.
            if (dp.LTMData?.Eligibility is not false)
            {
                return;
            }   

            Period = dp.Period;
            CellMetaData = new CellMetaData(dp.CellMetaData);
            LtmCellData = new LtmCellData(dp.LTMData);
        }
    }

    public class CellMetaData
    {
        public string PeriodType { get;set; }

        public CellMetaData()
        {
            
        }

        public CellMetaData(QuavaNix.Constructs.CellMetaData ccCellMetaData)
        {
            if (ccCellMetaData is null)
                return;

            PeriodType = ccCellMetaData.Period_Type;
        }
    }

    public class LtmCellData
    {
        public bool? Eligibility { get; set; }

        public LtmCellData()
        {
            
        }

        public LtmCellData(QuavaNix.Constructs.LTMData ccLtmData)
        {
            if (ccLtmData is null)
                return;

            Eligibility = ccLtmData.Eligibility;
        }
    }

    public class LtmTimeSeriesComparer : EqualityComparer<LtmTimeSeries>
    {
        public override bool Equals(LtmTimeSeries x, LtmTimeSeries y)
        {
            // Row names use ordinal string equality, so a difference in case makes two rows
            // unequal.
            if (x.RowName != y.RowName)
            {
                return false;
            }

            // If both sides have null RowMetaData they compare equal. A null RowMetaData on one
            // side also equals a null TimeAssociation on the other.
            if (x.RowMetaData?.TimeAssociation != y.RowMetaData?.TimeAssociation)
            {
                return false;
            }

            // A null list matches only another null list. Two non-null lists must match point by
            // point in the same order, so the same points in a different order are unequal.
            if (x.IneligibleDataPoints is null && y.IneligibleDataPoints is not null)
            {
                return false;
            }
            else if (x.IneligibleDataPoints is not null && y.IneligibleDataPoints is null)
            {
                return false;
            }
            else if (x.IneligibleDataPoints is not null && y.IneligibleDataPoints is not null &&
                     !x.IneligibleDataPoints.SequenceEqual(y.IneligibleDataPoints, new LtmIneligibilityDataPointComparer()))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode(LtmTimeSeries obj)
        {
            // Every instance gets the same hash, so Equals alone decides matches in dictionaries
            // and sets.
            return 0;
        }
    }

    public class LtmIneligibilityDataPointComparer : EqualityComparer<LtmIneligibleDataPoint>
    {
        public override bool Equals(LtmIneligibleDataPoint x, LtmIneligibleDataPoint y)
        {
            if (x is null && y is not null)
            {
                return false;
            }
            else if (x is not null && y is null)
            {
                return false;
            }

            if (x.Period != y.Period)
            {
                return false;
            }

            if (x.CellMetaData?.PeriodType != y.CellMetaData?.PeriodType)
            {
                return false;
            }

            // Nullable bool comparison: null equals null, but null differs from false.
            if (x.LtmCellData?.Eligibility != y.LtmCellData?.Eligibility)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode(LtmIneligibleDataPoint obj)
        {
            return 0;
        }
    }
}
