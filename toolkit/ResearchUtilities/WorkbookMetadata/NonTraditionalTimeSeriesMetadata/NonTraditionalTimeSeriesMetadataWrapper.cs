/*
 * Reads, generates and saves the list of non-traditional time series kept in the workbook's
 * metadata. GetPreviouslySavedMetadata turns stored records into local objects.
 * GenerateNewMetadata builds a fresh list from the rows of the guidance-analysis section.
 * AddOrUpdateXml converts a list back to stored records and writes it through the workbook's
 * metadata store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaNix;
using QuavaNix.Construct;
using QuavaNix.Constructs;
using ResearchUtilities.MiscUtilities.ExtensionMethods;
using ResearchUtilities.WorkbookMetadata.Constructs;
using ResearchUtilities.WorkbookMetadata.NonTraditionalTimeSeriesMetadata.Constructs;
using XlInterface;
using XlInterface.Exceptions;
using NonTraditionalTimeSeries = ResearchUtilities.WorkbookMetadata.NonTraditionalTimeSeriesMetadata.Constructs.NonTraditionalTimeSeries;

namespace ResearchUtilities.WorkbookMetadata.NonTraditionalTimeSeriesMetadata {
    public class NonTraditionalTimeSeriesMetadataWrapper : IWorkbookMetadataWrapper<List<NonTraditionalTimeSeries>> {
        private readonly LanvoraWorkbook _lanvoraWorkbook;

        public NonTraditionalTimeSeriesMetadataWrapper(LanvoraWorkbook lanvoraWorkbook) {
            _lanvoraWorkbook = lanvoraWorkbook;
        }

        /// <summary>
        /// Returns an empty list when there is no metadata or no saved series, so callers never get
        /// null.
        /// </summary>
        public List<NonTraditionalTimeSeries> GetPreviouslySavedMetadata() {
            var metadata = _lanvoraWorkbook.WorkbookMetadata.GetMetadata();

            if (metadata?.NonTraditionalTimeSeriesData == null) {
                return new List<NonTraditionalTimeSeries>();
            }

            return metadata.NonTraditionalTimeSeriesData.Select(x => new NonTraditionalTimeSeries(x)).ToList();
        }

        public List<NonTraditionalTimeSeries> GenerateNewMetadata() {
            // A workbook without the section name yields an empty list rather than an error.
            if (_lanvoraWorkbook.Workbook.GetRangeByName("MO_Section_GuidanceAnalysis") == null) return new List<NonTraditionalTimeSeries>();
            // Each row contributes its first Z row name; a row with no such names makes First
            // throw InvalidOperationException.
            return RangeTools.GetRowsInSection("MO_Section_GuidanceAnalysis", _lanvoraWorkbook).EnumerableRows
                .Select(r => new NonTraditionalTimeSeries() {
                    RowName = r.GetZRowNames().First(),
                })
                .ToList();
        }

        public void AddOrUpdateXml(List<NonTraditionalTimeSeries> data) {
            // A null list is saved as an empty list, which clears any series stored before.
            if (data == null) {
                data = new List<NonTraditionalTimeSeries>();
            }

            // Only the series list is replaced; other fields of existing metadata are kept, and a
            // new Metadata is created when none exists.
            var metadata = _lanvoraWorkbook.WorkbookMetadata.GetMetadata() ?? new Metadata();
            metadata.NonTraditionalTimeSeriesData = Convert(data);

            _lanvoraWorkbook.WorkbookMetadata.AddOrUpdate(metadata);
        }

        private static List<QuavaNix.Constructs.NonTraditionalTimeSeries> Convert(List<NonTraditionalTimeSeries> data) {
            return data.Select(x => new QuavaNix.Constructs.NonTraditionalTimeSeries {
                Row_Name = x.RowName,
            }).ToList();
        }
    }
}
