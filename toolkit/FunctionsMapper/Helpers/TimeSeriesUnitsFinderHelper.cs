using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MdsRequests.MdsTimeSeriesDefaultUnitStrings.Constructs;
using MdsRequests.MdsUnits;
using Newtonsoft.Json;
using ResearchUtilities.TimeSeriesUnitsTool.Constructs;
using XlInterface;

namespace FunctionsMapper.Helpers
{
    /// <summary>
    /// Resolves the unit metadata for a model row, and caches unit string lookups per instance so
    /// the embedded JSON resources are read at most once.
    /// </summary>
    public class TimeSeriesUnitsFinderHelper : ITimeSeriesUnitsFinder
    {
        /// <summary>
        ///     Dictionary to keep track of unit metadata if retrieved earlier in a session or from the MDSGetAllTimeSeriesDefaultUnitsStrings
        ///     request
        /// </summary>
        /// <remarks>This does not cache data between Excel sessions</remarks>
        private Dictionary<string, UnitStringLookupsResult> CachedUnitMetadata = new Dictionary<string, UnitStringLookupsResult>();

        /// <summary>
        ///     Boolean maintaining whether or not all individual unit strings have been loaded and cached. This allows us to avoid
        ///     reloading them if a unit string isn't present in the bundled unit string lookups
        /// </summary>
        private bool IndividualUnitStringsCached = false;

        private readonly Lazy<Dictionary<string, string>> DefaultUnitsByRowName;

        public TimeSeriesUnitsFinderHelper()
        {
            // The defaults are parsed on the first row-name lookup, not at construction. The first
            // read also fills CachedUnitMetadata, overwriting any entry with the same unit string.
            DefaultUnitsByRowName = new Lazy<Dictionary<string, string>>(() =>
            {
                List<TimeSeriesDefaultUnitString> defaultUnitStrings = GetMDSResponseFromJason<List<TimeSeriesDefaultUnitString>>("FunctionsMapper.MDS.TimeSeriesDefaultUnitStringsGetAll.json");

                foreach (TimeSeriesDefaultUnitString timeSeriesDefaultUnitString in defaultUnitStrings)
                {
                    UnitStringLookupsResult unitString = timeSeriesDefaultUnitString.DefaultUnitString;
                    CachedUnitMetadata[unitString.UnitString] = unitString;
                }

                // A duplicate TimeSeriesName in the resource makes ToDictionary throw. The
                // exception then surfaces from DefaultUnitsByRowName.Value.
                return defaultUnitStrings.ToDictionary(defaultUnitString => defaultUnitString.TimeSeriesName,
                    defaultUnitString => defaultUnitString.DefaultUnitString.UnitString);
            });
        }

        /// <summary>
        /// Returns null when rowNames is null. Each other name is tried in order, and the first
        /// result not from DefaultMillions wins. If none qualifies, the last name's DefaultMillions
        /// result is returned.
        /// </summary>
        public UnitMetadataForRow GetUnitDataForRow(IRange timeSeriesRow, QuavaNix.NamesManagement.RowNames rowNames)
        {
            UnitMetadataForRow unitMetadata = null;

            if(rowNames != null)
            {
                if(rowNames.OtherNames.Count == 0)
                {
                    // With no other names, a null row name skips the default-units-by-row lookup,
                    // so only column A or the "mm" default can apply.
                    unitMetadata = GetUnitMetadataForRow(timeSeriesRow, null);
                }
                else
                {
                    foreach(IName name in rowNames.OtherNames)
                    {
                        unitMetadata = GetUnitMetadataForRow(timeSeriesRow, name.Identifier);

                        if(unitMetadata != null && unitMetadata.source != RowUnitDeterminationSource.DefaultMillions)
                        {
                            break;
                        }
                    }
                }
            }

            return unitMetadata;
        }

        /// <summary>
        /// Check to see if we have the unit string stashed locally. If we haven't, load the bundled MDS unit string lookups once
        /// and cache the result. Otherwise, just return what you've stashed. If an unexpected error occurs, or the unit string
        /// is unknown, null is returned.
        /// </summary>
        /// <remarks>
        /// We call all lookups unit strings becuase at the DBMS level the unit string is a lookup to the unit string table
        /// </remarks>
        /// <param name="unitString"></param>
        /// <returns></returns> 
        public UnitStringLookupsResult GetUnitStringMetadata(string unitString, int? timeout = null)
        {
            if (CachedUnitMetadata.ContainsKey(unitString))
            {
                return CachedUnitMetadata[unitString];
            }
            
            try
            {
                if (!IndividualUnitStringsCached)
                {
                    List<UnitStringLookupsResult> unitStringMetadata = GetMDSResponseFromJason<List<UnitStringLookupsResult>>("FunctionsMapper.MDS.GetIndividualUnitStringLookups.json");

                    foreach (UnitStringLookupsResult unitStringLookupsResult in unitStringMetadata)
                    {
                        // Existing entries are kept, so defaults loaded first by
                        // DefaultUnitsByRowName take precedence over individual lookups.
                        if (!CachedUnitMetadata.ContainsKey(unitStringLookupsResult.UnitString))
                        {
                            CachedUnitMetadata.Add(unitStringLookupsResult.UnitString, unitStringLookupsResult);
                        }
                    }

                    IndividualUnitStringsCached = true;
                }

                // An unknown unit string throws KeyNotFoundException here, which is caught and
                // turned into null. A missing resource is handled the same way.
                return CachedUnitMetadata[unitString];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// This method will pull what Lanvora is identifying as the user-specified time series unit string from the A column
        /// of the row. If no unit string follows a comma in the A column, the method will return null
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns> 
        public static string GetUnitStringFromColumnA(IRange row)
        {
            string unitColumnValue = row.ChangeColumns(1).Value?.ToString();

            if (unitColumnValue != null && unitColumnValue.Contains(","))
            {
                // Take what's after the last comma in the row to get the unit string and trim the white spaces
                string unitString = unitColumnValue.Substring(unitColumnValue.LastIndexOf(',') + 1).Trim();

                // A trailing comma, as in "Revenue,", leaves nothing after trimming and yields
                // null.
                return unitString != string.Empty ? unitString : null;
            }

            return null;
        }

        private UnitMetadataForRow GetUnitMetadataForRow(IRange timeSeriesRow, string databaseRowName)
        {
            // Get user unit string from the set unit string -- we could use the microservice call a second time to get the
            // same metadata, but that requires a much longer call since the user unit string must be set in the DB
            string unitString = GetUnitStringFromColumnA(timeSeriesRow);

            if (unitString != null)
            {
                UnitStringLookupsResult unitStringLookupsResult = GetUnitStringMetadata(unitString);

                if (unitStringLookupsResult != null)
                {
                    return new UnitMetadataForRow(unitStringLookupsResult, RowUnitDeterminationSource.UserUnitStringOnRow);
                }
            }

            // Otherwise, if the user hasn't set a unit string, check the names and our library of default unit strings by row
            // we do this AFTER checking the row column A value becuase there are some rows we are planning to update to be ismm dependent and
            // checking the data base default unit strings would be incorrect
            unitString = GetUnitStringFromDatabaseNamesLibrary(databaseRowName);

            if (unitString != null)
            {
                UnitStringLookupsResult unitStringLookupsResult = GetUnitStringMetadata(unitString);

                if (unitStringLookupsResult != null)
                {
                    return new UnitMetadataForRow(unitStringLookupsResult, RowUnitDeterminationSource.DatabaseNames);
                }
            }

            // Finally, if the user hasn't specified a unit string and the row input has an issue not captured in the MDS instance of the database, coerce
            // add to millions
            return new UnitMetadataForRow(GetUnitStringMetadata("mm"), 
                                                                RowUnitDeterminationSource.DefaultMillions);
        }

        private string GetUnitStringFromDatabaseNamesLibrary(string rowName)
        {
            if (rowName != null && DefaultUnitsByRowName.Value.TryGetValue(rowName, out string unitString))
            {
                return unitString;
            }

            return null;
        }

        private T GetMDSResponseFromJason<T>(string path)
        {
            // Paths are manifest resource names embedded in this assembly. A missing name gives a
            // null stream, and the StreamReader constructor then throws.
            Assembly assembly = Assembly.GetExecutingAssembly();

            using (Stream resourceStream = assembly.GetManifestResourceStream(path))
            using (StreamReader streamReader = new StreamReader(resourceStream))
            {
                return JsonConvert.DeserializeObject<T>(TextReader.Synchronized(streamReader).ReadToEnd());
            }
        }
    }
}
