/*
 * Reads, regenerates and writes back the LTM eligibility part of a workbook's stored metadata. The
 * constructor reads the workbook's "AA.PeriodLayout" named value and picks a matching eligibility
 * builder for that layout. GenerateNewMetadata hands the stored build policy to that builder.
 * GetPreviouslySavedMetadata turns the saved time series into LtmTimeSeries objects.
 * AddOrUpdateXml converts a list back into the stored form and replaces the saved time series in
 * the workbook's metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.Constructs;
using MdsRequests.MdsPricing;
using ResearchUtilities.RowCategorization;
using ResearchUtilities.TimeSeriesUnitsTool;
using ResearchUtilities.TimeSeriesUnitsTool.Constructs;
using ResearchUtilities.WorkbookMetadata.Constructs;
using ResearchUtilities.WorkbookMetadata.LtmEligibilityMetadata.Constructs;
using ResearchUtilities.WorkbookMetadata.LtmEligibilityMetadata.LtmMetadataBuilder;
using RowMetaData = QuavaNix.Constructs.RowMetaData;
using CellMetaData = QuavaNix.Constructs.CellMetaData;

namespace ResearchUtilities.WorkbookMetadata.LtmEligibilityMetadata
{
    using MdsRequests = global::MdsRequests;
    public class LtmMetadataWrapper : IWorkbookMetadataWrapper<List<LtmTimeSeries>>
    {
        /// <summary>
        /// Saved rows are read back as LTM series only when their time association equals one of
        /// these two strings exactly.
        /// </summary>
        private const string Interval = "interval";
        private const string Eop = "eop";

        private readonly BuildPolicy _policy;
        private readonly LanvoraWorkbook _lanvoraWorkbook;
        private readonly ITimeSeriesUnitsFinder _unitFinder;
        private readonly BaseLtmEligibilityMetadataBuilder _ltmBuilder;

        public LtmMetadataWrapper(
            LanvoraWorkbook lanvoraWorkbook, 
            BuildPolicy policy,
            ITimeSeriesUnitsFinder unitsFinder = null)
        {
            _lanvoraWorkbook = lanvoraWorkbook;
            _policy = policy;
            // When no finder is supplied, a default one is built from an application token and MDS
            // unit sources. The chosen finder is also passed to whichever builder is created
            // below.
            _unitFinder = unitsFinder ?? new TimeSeriesUnitsFinder(
                MdsRequests.Auth.App.Jwt.Get(),
                new MdsUnits(),
                new MdsRequests.MdsTimeSeriesDefaultUnitStrings.MdsTimeSeriesDefaultUnitStrings());

            // A missing name gives null through the null-conditional call, which reaches the
            // default case and throws.
            var nameValue = _lanvoraWorkbook.Workbook.GetValueByName("AA.PeriodLayout")
                ?.ToString();
            
            // The match is exact and case-sensitive, so a value such as "qfy" or " QFY" also
            // reaches the default case and throws.
            switch (nameValue)
            {
                case "QFY":
                    _ltmBuilder = new QfyLtmEligibilityMetadataBuilder(_lanvoraWorkbook, _unitFinder);
                    break;
                case "HFY":
                    _ltmBuilder = new HfyLtmEligibilityMetadataBuilder(_lanvoraWorkbook, _unitFinder);
                    break;
                case "QHFY":
                    _ltmBuilder = new QhfyLtmEligibilityMetadataBuilder(_lanvoraWorkbook, _unitFinder);
                    break;
                default:
                    throw new Exception("This model does not have the correct 'AA.PeriodLayout' value. " +
                                        "Please ensure the value in the name manager is either QFY, HFY, or QHFY");
            }
        }

        public List<LtmTimeSeries> GetPreviouslySavedMetadata()
        {
            var metadata = _lanvoraWorkbook.WorkbookMetadata.GetMetadata();
            // When no metadata or no time series list is stored, the method returns an empty list
            // rather than null.
            if (metadata?.TimeSeriesData == null)
            {
                return new List<LtmTimeSeries>();
            }

            // Rows with no name are dropped before the time association is checked.
            return metadata.TimeSeriesData
                .Where(x => x.Row_Name != null)
                .Where(x => x.RowMetaData.Time_Association == Interval || x.RowMetaData.Time_Association == Eop)
                .Select(x => new LtmTimeSeries(x))
                .ToList();
        }

        public List<LtmTimeSeries> GenerateNewMetadata()
        {
            return _ltmBuilder.Build(_policy);
        }

        public void AddOrUpdateXml(List<LtmTimeSeries> data)
        {
            // A null argument is treated as an empty list, so saving null clears the stored time
            // series.
            if (data == null)
            {
                data = new List<LtmTimeSeries>();
            }

            // Existing metadata is reused, so only TimeSeriesData changes and any other loaded
            // fields are written back as they were. A new Metadata is created only when none is
            // stored.
            var metadata = _lanvoraWorkbook.WorkbookMetadata.GetMetadata() ?? new Metadata();
            metadata.TimeSeriesData = Convert(data);
            
            _lanvoraWorkbook.WorkbookMetadata.AddOrUpdate(metadata);
        }
        
        /// <summary>
        /// Copies only the row name, time association, period, period type and eligibility into new
        /// metadata objects; every other field of the source objects is not carried over.
        /// </summary>
        private static List<TimeSeries> Convert(List<LtmTimeSeries> ltmTimeSeriesList)
        {
            var timeSeriesList = new List<TimeSeries>();

            foreach (var ltmTimeSeries in ltmTimeSeriesList)
            {
                var timeSeries = new TimeSeries
                {
                    Row_Name = ltmTimeSeries.RowName,
                    RowMetaData = new RowMetaData
                    {
                        Time_Association = ltmTimeSeries.RowMetaData?.TimeAssociation
                    }
                };

                // A null IneligibleDataPoints leaves DataPoints unset. An empty list gives an
                // empty DataPoints list.
                if (ltmTimeSeries.IneligibleDataPoints != null)
                {
                    var dataPoints = new List<DataPoint>();
                
                    foreach (var ltmIneligibleDataPoint in ltmTimeSeries.IneligibleDataPoints)
                    {
                        var dataPoint = new DataPoint
                        {
                            Period = ltmIneligibleDataPoint.Period,
                        };

                        // The cell and LTM sub-objects are created only when the source has them,
                        // so a missing source value stays null in the output.
                        if (ltmIneligibleDataPoint.CellMetaData != null)
                        {
                            dataPoint.CellMetaData = new CellMetaData
                            {
                                Period_Type = ltmIneligibleDataPoint.CellMetaData?.PeriodType
                            };
                        }

                        if (ltmIneligibleDataPoint.LtmCellData != null)
                        {
                            dataPoint.LTMData = new LTMData
                            {
                                Eligibility = ltmIneligibleDataPoint.LtmCellData?.Eligibility
                            };
                        }
                        
                        dataPoints.Add(dataPoint);
                    }
                    timeSeries.DataPoints = dataPoints;
                }
                
                timeSeriesList.Add(timeSeries);
            }
            
            return timeSeriesList;
        }
    }
}
