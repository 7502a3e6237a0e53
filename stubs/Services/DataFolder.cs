// Part of the stand-in for the Lanvora back-end: the data folder it serves from (README, "Back-end services").
// models/ and templates/ hold workbooks; a workbook's metadata is read from its defined names and sheets, and a JSON
// file beside it (same name + ".json") overrides or adds fields. flags.json, users.json, sources/<CSIN>.json, addin/.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;

namespace Lanvora.Services
{
    /// <summary>A workbook of the data folder with its metadata.</summary>
    public class DataFile
    {
        public string RelativePath;
        public JObject Meta;
        public List<string> Sheets;
        public Dictionary<string, string> Names;

        /// <summary>The names that refer to one row: the row (sheet!row) and its label (first text in the row).</summary>
        public Dictionary<string, Tuple<string, string>> Rows;
    }

    public class DataFolder
    {
        private readonly ConcurrentDictionary<string, Tuple<DateTime, DataFile>> cache = new ConcurrentDictionary<string, Tuple<DateTime, DataFile>>();

        public DataFolder(string root)
        {
            Root = Path.GetFullPath(root);
        }

        public string Root { get; }

        /// <summary>Every model workbook (one variant of one model version each), newest published first.</summary>
        public List<DataFile> Models() => Workbooks("models").OrderByDescending(m => (DateTimeOffset)m.Meta["publishedAt"]).ToList();

        public List<DataFile> Templates() => Workbooks("templates").ToList();

        public JObject Flags() => ReadJson("flags.json");

        /// <summary>The user's record in users.json (by the e-mail of the JWT), or an empty one.</summary>
        public JObject User(string email) => ReadJson("users.json")[email ?? ""] as JObject ?? new JObject();

        public string SourcesPath(string csin) => Path.Combine(Root, "sources", csin + ".json");

        public JArray Sources(string csin) => File.Exists(SourcesPath(csin)) ? JArray.Parse(File.ReadAllText(SourcesPath(csin))) : new JArray();

        /// <summary>The full path of a file under the data folder, or null if it isn't one.</summary>
        public string FilePath(string relativePath)
        {
            var path = Path.GetFullPath(Path.Combine(Root, relativePath));
            // The separator in the prefix rejects paths that leave Root, such as Root "C:\data"
            // and "..\data2\a.xlsx", which gives "C:\data2\a.xlsx". Root itself never matches, and
            // neither does a folder.
            return path.StartsWith(Root + Path.DirectorySeparatorChar) && File.Exists(path) ? path : null;
        }

        private JObject ReadJson(string name)
        {
            var path = Path.Combine(Root, name);
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        private IEnumerable<DataFile> Workbooks(string folder)
        {
            var dir = Path.Combine(Root, folder);
            if (!Directory.Exists(dir))
            {
                return Enumerable.Empty<DataFile>();
            }

            // Names starting with "~$" are the lock files Excel writes beside an open workbook.
            // The extension test is case-sensitive, so ".XLSX" is skipped. The query is lazy and
            // rereads the folder each time it is enumerated.
            return Directory.GetFiles(dir).Where(p => (p.EndsWith(".xlsx") || p.EndsWith(".xlsm")) && !Path.GetFileName(p).StartsWith("~$")).Select(path =>
            {
                var json = path + ".json";
                // The stamp is the later write time of the workbook and its JSON. A missing JSON
                // counts as DateTime.MinValue.
                var stamp = new[] { File.GetLastWriteTimeUtc(path), File.Exists(json) ? File.GetLastWriteTimeUtc(json) : DateTime.MinValue }.Max();
                // Any change of stamp rereads the file, an older one too, such as a restored copy.
                if (!cache.TryGetValue(path, out var cached) || cached.Item1 != stamp)
                {
                    cached = Tuple.Create(stamp, Read(path, json));
                    cache[path] = cached;
                }

                return cached.Item2;
            });
        }

        private DataFile Read(string path, string json)
        {
            // Root is a full path without a trailing separator, so the +1 drops the separator,
            // e.g. "C:\data\models\a.xlsx" gives "models/a.xlsx".
            var file = new DataFile { RelativePath = path.Substring(Root.Length + 1).Replace('\\', '/'), Names = new Dictionary<string, string>(), Rows = new Dictionary<string, Tuple<string, string>>() };
            using (var workbook = new XLWorkbook(path))
            {
                file.Sheets = workbook.Worksheets.Select(w => w.Name).ToList();
                foreach (var name in workbook.DefinedNames)
                {
                    // RefersTo starts with "=". A name without it gives "".
                    var refersTo = name.RefersTo?.TrimStart('=') ?? "";
                    // A quoted constant gives its text, e.g. ="USD" gives USD. Otherwise the name
                    // gives the first cell of its first range, or the formula text when it has no
                    // range.
                    file.Names[name.Name] = refersTo.StartsWith("\"") ? refersTo.Trim('"')
                        : name.Ranges.FirstOrDefault()?.FirstCell().Value.ToString() ?? refersTo;
                    // Only a name with exactly one range spanning one row gets a Rows entry. Its
                    // label is the first text cell of the whole sheet row, not only of the range.
                    var range = name.Ranges.Count == 1 ? name.Ranges.First() : null;
                    if (range != null && range.RowCount() == 1)
                    {
                        var row = range.Worksheet.Row(range.RangeAddress.FirstAddress.RowNumber);
                        var label = row.CellsUsed().FirstOrDefault(c => c.DataType == XLDataType.Text)?.GetString();
                        file.Rows[name.Name] = Tuple.Create(range.Worksheet.Name + "!" + row.RowNumber(), label);
                    }
                }
            }

            string Name(string key) => file.Names.TryGetValue(key, out var v) ? v : null;
            var tickers = new JObject();
            // "MO.Ticker.Bloomberg" becomes tickers["Bloomberg"].
            foreach (var ticker in file.Names.Where(n => n.Key.StartsWith("MO.Ticker.")))
            {
                tickers[ticker.Key.Substring("MO.Ticker.".Length)] = ticker.Value;
            }

            // The publish time is the workbook's own write time. A change to the JSON alone
            // doesn't move it.
            var published = new DateTimeOffset(File.GetLastWriteTimeUtc(path));
            // ticker takes the Lanvora ticker before the Bloomberg one, and is null when neither
            // name exists.
            var meta = new JObject
            {
                ["csin"] = Name("AA.CSIN"),
                ["version"] = Name("AA.ModelVersion"),
                ["name"] = Name("MO.CompanyName") ?? Path.GetFileNameWithoutExtension(path),
                ["ticker"] = (string)tickers["Lanvora"] ?? (string)tickers["Bloomberg"],
                ["tickers"] = tickers,
                ["mostRecentFiscalPeriod"] = Name("MO.MRFP"),
                ["primarySectorDisplayName"] = "",
                ["publishedAt"] = published,
                ["modelUpdatedDatetime"] = published,
                ["periodOrder"] = Name("AA.ModelColumnOrder") == "QQFYFY" ? "ANNUAL_GROUPED" : "CHRONOLOGICAL",
                ["driversWorksheets"] = file.Sheets.Contains("Drivers") ? "STANDARD_FCF" : "NULL",
                ["theme"] = Name("AA.ModelColorScheme") == "Classic" ? "CLASSIC" : "LANVORA",
            };
            if (File.Exists(json))
            {
                // JSON values replace generated ones, nested objects merge key by key, and arrays
                // replace whole.
                meta.Merge(JObject.Parse(File.ReadAllText(json)), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            }

            file.Meta = meta;
            return file;
        }
    }
}
