/*
 * Resolves a time-series row's unit metadata from three sources in order: a unit written after the
 * last comma in column A, a default unit stored for one of the row's database names, and finally
 * "mm". Unit-string metadata is cached by unit string. The cache is seeded from the default-unit
 * download the first time a database default is needed or EagerlyLoadDefaultUnitStrings is called,
 * and filled by individual server lookups otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuavaNix.NamesManagement;
using MdsRequests;
using MdsRequests.MdsPricing;
using MdsRequests.MdsTimeSeriesDefaultUnitStrings;
using MdsRequests.MdsTimeSeriesDefaultUnitStrings.Constructs;
using MdsRequests.MdsUnits;
using RestSharp;
using ResearchUtilities.TimeSeriesUnitsTool.Constructs;
using XlInterface;

namespace ResearchUtilities.TimeSeriesUnitsTool
{
    public class TimeSeriesUnitsFinder : ITimeSeriesUnitsFinder
    {
        /* Properties */
        private readonly string Jwt;
        private readonly MdsUnits MdsUnitsClient;
        /// <summary>
        /// Shared by the default-unit load, which overwrites entries, and single lookups, which
        /// only add missing ones. A cached null is returned as is.
        /// </summary>
        private readonly Dictionary<string, UnitStringLookupsResult> CachedUnitMetadata;
        private readonly Lazy<Dictionary<string, string>> DefaultUnitsByRowName;

        /* Constructor(s) */
        public TimeSeriesUnitsFinder(string jwt, MdsUnits mdsUnits, MdsTimeSeriesDefaultUnitStrings mdsTimeSeriesDefaultUnitStrings, int? timeout = null)
        {
            Jwt = jwt;
            MdsUnitsClient = mdsUnits;
            CachedUnitMetadata = new Dictionary<string, UnitStringLookupsResult>();
            // Runs once on first Value. Lazy with the default mode caches a thrown exception, so a
            // timeout here resurfaces on every later access for this instance.
            DefaultUnitsByRowName = new Lazy<Dictionary<string, string>>(() => {
                var defaultUnitStringResponse = mdsTimeSeriesDefaultUnitStrings.GetAll(Jwt, timeout);
                
                if (defaultUnitStringResponse.ResponseStatus == ResponseStatus.TimedOut)
                    throw new TimeoutException();

                var defaultUnitStrings = defaultUnitStringResponse.Result;

                foreach (var defaultUnitString in defaultUnitStrings)
                {
                    var unitStringMetadata = defaultUnitString.DefaultUnitString;
                    CachedUnitMetadata[unitStringMetadata.UnitString] = unitStringMetadata;
                }

                // ToDictionary throws on a repeated TimeSeriesName. The unit metadata cached above
                // is already stored when that happens.
                return defaultUnitStrings.ToDictionary(
                    defaultUnitString => defaultUnitString.TimeSeriesName, 
                    defaultUnitString => defaultUnitString.DefaultUnitString.UnitString);
            });
        }

        /* Loads all of the DefaultUnitStrings and caches the UnitStrings from the server so we do not make requests retreiving a UnitStringMetadata that we already have.
           Also, this method call is chainable because you receive the TimeSeriesUnitsFinder object back.
        */
        public TimeSeriesUnitsFinder EagerlyLoadDefaultUnitStrings()
        {
            // Reading Count is only a way to force the Lazy factory to run now.
            int _ = DefaultUnitsByRowName.Value.Count;
            return this;
        }

        public virtual UnitMetadataForRow GetUnitDataForRow(IRange timeSeriesRow, RowNames rowNames)
        {
            UnitMetadataForRow unitMetadataForRow = null;
            // Null rowNames returns null rather than the default unit.
            if (rowNames != null)
            {
                if (rowNames.OtherNames.Count == 0)
                {
                    unitMetadataForRow = GetUnitMetadataForRow(timeSeriesRow, null);
                }
                else
                {
                    // Stops at the first name giving a non-default result, otherwise keeps the
                    // last. Column A is checked for every name, so a usable column A unit always
                    // ends the loop on the first pass.
                    foreach (IName name in rowNames.OtherNames)
                    {
                        unitMetadataForRow = GetUnitMetadataForRow(timeSeriesRow, name.Identifier);
                        if (unitMetadataForRow.source != RowUnitDeterminationSource.DefaultUnit)
                            break;
                    }
                }
            }
            return unitMetadataForRow;
        }

        public UnitStringLookupsResult GetUnitStringMetadata(string unitString, int? timeout = null)
        {
            // A null unitString throws here, outside the try.
            if (CachedUnitMetadata.ContainsKey(unitString))
                return CachedUnitMetadata[unitString];

            try
            {
                var unitStringResponse = MdsUnitsClient.GetIndividualUnitStringLookups(Jwt, unitString, timeout);

                // This TimeoutException is caught below, so a timeout yields null and nothing is
                // cached, leaving the next call to retry.
                if (unitStringResponse.ResponseStatus == ResponseStatus.TimedOut)
                    throw new TimeoutException();

                UnitStringLookupsResult unitStringMetadata = unitStringResponse.Result;

                // A null Result is cached too, so that string is never requested again by this
                // instance.
                CachedUnitMetadata.Add(unitString, unitStringMetadata);

                return unitStringMetadata;

            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetUnitStringFromColumnA(IRange row)
        {
            string cellValue = row.ChangeColumns(1).Value?.ToString();
            // Takes the text after the last comma, trimmed: "Revenue, USD mm" gives "USD mm", "A,
            // B, C" gives "C", and "Revenue," gives null.
            if (cellValue != null && cellValue.Contains(","))
            {
                string unitString = cellValue
                    .Substring(cellValue.LastIndexOf(',') + 1)
                    .Trim();
                return unitString != string.Empty ? unitString : null;
            }

            return null;
        }

        private UnitMetadataForRow GetUnitMetadataForRow(IRange timeSeriesRow, string databaseRowName)
        {
            string worksheetUnitString = GetUnitStringFromColumnA(timeSeriesRow);
            if (worksheetUnitString != null)
            {
                // Falls through to the next source when the lookup returns null, not only when
                // column A has no unit.
                UnitStringLookupsResult unitStringResult = GetUnitStringMetadata(worksheetUnitString);
                if (unitStringResult != null)
                    return new UnitMetadataForRow(unitStringResult, RowUnitDeterminationSource.FromWorksheet);
            }

            var databaseUnitString = GetUnitStringFromDatabaseNamesLibrary(databaseRowName);

            if (databaseUnitString != null)
            {
                UnitStringLookupsResult unitStringResult = GetUnitStringMetadata(databaseUnitString);
                if (unitStringResult != null)
                    return new UnitMetadataForRow(unitStringResult, RowUnitDeterminationSource.FromDatabaseRowName);
            }

            // The default's metadata can itself be null if its lookup fails. The wrapper is still
            // returned.
            return new UnitMetadataForRow(GetUnitStringMetadata(ModelUnitsMap.DefaultUnitString), RowUnitDeterminationSource.DefaultUnit);
        }

        private string GetUnitStringFromDatabaseNamesLibrary(string rowName)
        {
            // A null row name returns before touching the Lazy, so no default-unit download is
            // triggered.
            if (rowName != null && DefaultUnitsByRowName.Value.TryGetValue(rowName, out var unitString))
                return unitString;
            return null;
        }
    }
}
