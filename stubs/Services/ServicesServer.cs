// Stands in for the Lanvora back-end services (sign-in, web portal GraphQL API and downloads, feature flags, the market-data
// service's REST endpoints the add-in calls, the source-file-attribution API, the add-in update feed): an HttpListener
// on 127.0.0.1 answering from the data folder (DataFolder).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;

namespace Lanvora.Services
{
    public sealed class ServicesServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly DataFolder data;

        public ServicesServer(string dataFolder, int port)
        {
            data = new DataFolder(dataFolder);
            BaseUrl = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Serve);
        }

        public string BaseUrl { get; }

        public void Dispose() => listener.Close();

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }

                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            Answer answer;
            try
            {
                var body = new StreamReader(request.InputStream).ReadToEnd();
                var segments = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                answer = Route(segments, request.QueryString, body, Claims(request.Headers["Authorization"]));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                answer = Json(500, new JObject { ["detail"] = e.Message });
            }

            Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} -> {answer.Status}");
            context.Response.StatusCode = answer.Status;
            context.Response.ContentType = answer.ContentType;
            context.Response.ContentLength64 = answer.Bytes.Length;
            context.Response.OutputStream.Write(answer.Bytes, 0, answer.Bytes.Length);
            context.Response.Close();
        }

        /// <summary>The claims of the request's bearer JWT (its signature is the sign-in service's, not checked here).</summary>
        private static JObject Claims(string authorization)
        {
            try
            {
                var payload = authorization.Substring("Bearer ".Length).Split('.')[1].Replace('-', '+').Replace('_', '/');
                return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '='))));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private Answer Route(string[] s, NameValueCollection query, string body, JObject claims)
        {
            if (s[0] == "files")
            {
                var path = data.FilePath(string.Join("/", s.Skip(1)));
                return path == null ? NotFound() : new Answer { Status = 200, ContentType = "application/octet-stream", Bytes = File.ReadAllBytes(path) };
            }

            if (s[0] == "mds-metadata")
            {
                return s[1] == "equity-model-series-data" ? Json(200, new JArray(LatestModels().Select(EquityModelSeries)))
                    : Json(200, NamesMappings(query["csin"]));
            }

            if (s[0] == "addin")
            {
                return AddinFeed();
            }

            if (s[0] == "flags" && s.Length == 4)
            {
                var user = data.User(s[2]);
                return Json(200, new JArray(data.Flags().Properties().Select(p => p.Name).Union(Flags(user).Properties().Select(p => p.Name))
                    .Select(key => Flag(key, user))));
            }

            if (s[0] == "graphql" && SignIn.Fields(body) is List<GqlField> signIn)
            {
                return Json(200, new JObject { ["data"] = GraphQL.Execute(f => SignIn.Resolve(f, data), signIn) });
            }

            // the rest answers signed-in users only
            var email = (string)claims?["email"];
            // Expiry is decided only by the user's expired entry: the token's exp claim is never
            // read, while JWT validation rejects a token past its exp.
            if (claims == null || (bool?)data.User(email)["expired"] == true)
            {
                var message = claims == null ? "Authentication credentials were not provided." : "User Expired";
                return s[0] == "graphql" || s[0] == "model-workbooks"
                    ? Json(200, new JObject { ["data"] = null, ["errors"] = new JArray(new JObject { ["message"] = message, ["extensions"] = new JObject { ["code"] = "UNAUTHENTICATED" } }) })
                    : Json(401, new JObject { ["detail"] = message });
            }

            switch (s[0])
            {
                case "graphql":
                case "model-workbooks":
                    // The query is taken from the JSON body only; GraphQL over HTTP can also carry
                    // one in the query string of a GET request, which is not read here.
                    return GraphQLAnswer(JObject.Parse(body), email);
                case "drop-in-templates":
                    return Json(200, new JArray(data.Templates().Select(Template)));
                case "flags":
                    var flag = Flag(s[2], data.User(email));
                    return flag["value"].Type == JTokenType.Null ? NotFound() : Json(200, flag);
                case "api" when s[1] == "source-attribution" && s[2] == "get":
                    return Json(200, new JArray(data.Sources(s[3]).Where(i => (string)i["period"] == s[4]).Select(i => Source(i, s[3]))));
                case "api" when s[1] == "companies":
                    return Companies();
                case "api" when s[1] == "equity-model-series":
                    return EquityModelSeriesList(s, query);
                case "api" when s[1] == "presigned-url" && query["type"] == "mds-metadata":
                    var type = query["metadata_type"];
                    // The link points back at this server and carries no signature or expiry,
                    // unlike a presigned storage URL, which carries both.
                    return Json(200, new JObject { [type] = BaseUrl + "mds-metadata/" + type + (query["csin"] == null ? "" : "?csin=" + Uri.EscapeDataString(query["csin"])) });
            }

            return NotFound();
        }

        private Answer GraphQLAnswer(JObject request, string email)
        {
            List<GqlField> fields;
            try
            {
                fields = GraphQL.Parse((string)request["query"], request["variables"] as JObject);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentOutOfRangeException)
            {
                return Json(200, new JObject { ["errors"] = new JArray(new JObject { ["message"] = "Syntax Error: " + e.Message, ["extensions"] = new JObject { ["code"] = "GRAPHQL_PARSE_FAILED" } }) });
            }

            var models = data.Models();
            return Json(200, new JObject
            {
                ["data"] = GraphQL.Execute(f =>
                {
                    switch (f.Name)
                    {
                        case "modelSeries":
                            return models.Any(m => (string)m.Meta["csin"] == f.Arg("id")) ? ModelSeries(f.Arg("id"), models) : null;
                        case "modelWorkbooks":
                            return ModelWorkbooks(f, models);
                        case "me":
                            return Me(email);
                        default:
                            return null;
                    }
                }, fields)
            });
        }

        /// <summary>The versions of a series, newest published first; each a list of its variants.</summary>
        private static List<List<DataFile>> Versions(IEnumerable<DataFile> models) =>
            models.GroupBy(m => (string)m.Meta["csin"] + "\n" + (string)m.Meta["version"]).Select(g => g.ToList()).ToList();

        private List<DataFile> LatestModels() => Versions(data.Models()).GroupBy(v => (string)v[0].Meta["csin"]).Select(g => g.First()[0]).ToList();

        private Func<GqlField, object> ModelSeries(string csin, List<DataFile> models)
        {
            var versions = Versions(models.Where(m => (string)m.Meta["csin"] == csin));
            return f =>
            {
                switch (f.Name)
                {
                    case "id": return csin;
                    case "models": return versions.Select(ModelWorkbook);
                    case "latestModel": return ModelWorkbook(versions[0]);
                    case "modelByVersion":
                        var version = versions.FirstOrDefault(v => (string)v[0].Meta["version"] == f.Arg("version"));
                        return version == null ? null : ModelWorkbook(version);
                    default: return null;
                }
            };
        }

        /// <summary>A model version: its metadata, and its variants (files), filtered by the dimensions asked for.</summary>
        private Func<GqlField, object> ModelWorkbook(List<DataFile> variants)
        {
            return f =>
            {
                switch (f.Name)
                {
                    case "id": return (string)variants[0].Meta["csin"] + ":" + (string)variants[0].Meta["version"];
                    case "variants": return variants.Select(Variant);
                    case "variantsByDimensions": return variants.Where(v => f.Args.All(a => (string)v.Meta[a.Key] == (string)a.Value)).Select(Variant);
                    default: return variants[0].Meta[f.Name];
                }
            };
        }

        private Func<GqlField, object> Variant(DataFile file)
        {
            return f =>
            {
                switch (f.Name)
                {
                    case "id": return file.RelativePath;
                    case "downloadUrl": return DownloadUrl(file);
                    case "variantDimensions": return new JObject { ["periodOrder"] = file.Meta["periodOrder"], ["driversWorksheets"] = file.Meta["driversWorksheets"], ["theme"] = file.Meta["theme"] };
                    default: return file.Meta[f.Name];
                }
            };
        }

        /// <summary>A page of model workbooks (Relay connection; the cursor is the position), the latest of each series with latestVersion: true.</summary>
        private object ModelWorkbooks(GqlField field, List<DataFile> models)
        {
            var all = Versions(models);
            if (field.Args.TryGetValue("latestVersion", out var latest) && (bool)latest)
            {
                all = all.GroupBy(v => (string)v[0].Meta["csin"]).Select(g => g.First()).ToList();
            }

            // Only first and after are read; last and before, which a Relay connection also takes
            // for paging backwards, are ignored.
            int start = field.Arg("after") == null ? 0 : int.Parse(field.Arg("after")) + 1;
            int first = field.Args.TryGetValue("first", out var f) && f.Type == JTokenType.Integer ? (int)f : all.Count;
            int count = Math.Max(0, Math.Min(first, all.Count - start));
            return (Func<GqlField, object>)(c =>
            {
                switch (c.Name)
                {
                    case "pageInfo":
                        return new JObject
                        {
                            ["hasNextPage"] = start + count < all.Count,
                            ["hasPreviousPage"] = start > 0,
                            ["startCursor"] = count == 0 ? null : start.ToString(),
                            ["endCursor"] = count == 0 ? null : (start + count - 1).ToString(),
                        };
                    case "edges":
                        return Enumerable.Range(start, count).Select(i => (Func<GqlField, object>)(e => e.Name == "cursor" ? i.ToString() : e.Name == "node" ? ModelWorkbook(all[i]) : null));
                    default:
                        return null;
                }
            });
        }

        /// <summary>The signed-in user: the variant preference of users.json, else chronological, with drivers, Lanvora theme.</summary>
        private Func<GqlField, object> Me(string email)
        {
            var preference = new JObject { ["driversWorksheets"] = "STANDARD_FCF", ["periodOrder"] = "CHRONOLOGICAL", ["theme"] = "LANVORA" };
            preference.Merge(data.User(email)["variantPreference"]);
            return f => f.Name == "email" ? email : f.Name == "variantPreference" ? preference : null;
        }

        private JObject Template(DataFile file)
        {
            var sheets = file.Sheets.Select((name, i) => new JObject
            {
                ["sheetId"] = i + 1,
                ["sheetName"] = name,
                ["reportingFrequency"] = file.Meta["reportingFrequency"],
                ["periodOrder"] = file.Meta["periodOrder"],
            });
            var template = new JObject
            {
                ["downloadUrl"] = DownloadUrl(file),
                ["seriesId"] = Path.GetFileNameWithoutExtension(file.RelativePath),
                ["name"] = Path.GetFileNameWithoutExtension(file.RelativePath),
                ["version"] = "1",
                ["isCustom"] = false,
                ["fileType"] = Path.GetExtension(file.RelativePath).TrimStart('.'),
                ["worksheetMetadata"] = new JArray(sheets),
            };
            foreach (var key in new[] { "seriesId", "name", "version", "isCustom", "fileType", "worksheetMetadata" }.Where(k => file.Meta[k] != null))
            {
                template[key] = file.Meta[key];
            }

            return template;
        }

        private JObject Flags(JObject user) => user["flags"] as JObject ?? new JObject();

        private JObject Flag(string key, JObject user) => new JObject { ["key"] = key, ["value"] = Flags(user)[key] ?? data.Flags()[key] };

        /// <summary>A source-file attribution of sources/CSIN.json; "document" names its source document in sources/. Unless the
        /// item gives them, its CSIN is the file's and its value in currency format is the model value's ($1,234.5, -$64).</summary>
        private JToken Source(JToken item, string csin)
        {
            if (item["document"] != null && item["valueURL"] == null)
            {
                item["valueURL"] = BaseUrl + "files/sources/" + Uri.EscapeDataString((string)item["document"]);
            }

            item["csin"] = item["csin"] ?? csin;
            item["valueInCurrencyOrDateFormat"] = item["valueInCurrencyOrDateFormat"]
                ?? ((double)item["modelValue"]).ToString("$#,##0.###;-$#,##0.###", System.Globalization.CultureInfo.InvariantCulture);
            return item;
        }

        private JObject EquityModelSeries(DataFile model)
        {
            var csin = (string)model.Meta["csin"];
            return new JObject
            {
                ["csin"] = csin,
                ["self"] = BaseUrl + "api/equity-model-series/" + csin + "/",
                ["company"] = new JObject { ["name"] = model.Meta["name"], ["tickers"] = model.Meta["tickers"] },
                ["latest_equity_model"] = new JObject
                {
                    ["equity_model_series"] = new JObject { ["csin"] = csin },
                    ["model_version"] = new JObject { ["name"] = model.Meta["version"] },
                    ["most_recent_period"] = new JObject { ["name"] = model.Meta["mostRecentFiscalPeriod"] },
                },
            };
        }

        private Answer EquityModelSeriesList(string[] s, NameValueCollection query)
        {
            var series = LatestModels().Select(EquityModelSeries)
                .Where(m => (query["csin"] ?? (s.Length > 2 && s[2] != "" ? s[2] : null)) is string csin ? (string)m["csin"] == csin : true)
                .Where(m => query["company_ticker_lanvora"] is string ticker ? (string)m["company"]["tickers"]["Lanvora"] == ticker : true).ToList();
            if (s.Length > 7 && s[7] == "historical-data-points")
            {
                return HistoricalDataPoints(s[2], s[4], s[6]);
            }

            if (s.Length > 3)
            {
                return NotFound();
            }

            if (s.Length > 2 && s[2] != "")
            {
                return series.Count == 0 ? NotFound() : Json(200, series[0]);
            }

            return Json(200, new JObject { ["count"] = series.Count, ["next"] = null, ["previous"] = null, ["results"] = new JArray(series) });
        }

        /// <summary>The values of a row (by its name, any case) of a model version in its historical periods (up to MO.MRFPColumnNumber),
        /// by the period headers of MO_Common_ColumnHeader; a value formatted as a percentage is served in percent.</summary>
        private Answer HistoricalDataPoints(string csin, string version, string rowName)
        {
            var model = data.Models().FirstOrDefault(m => (string)m.Meta["csin"] == csin && (string)m.Meta["version"] == version);
            var name = model?.Rows.Keys.FirstOrDefault(n => string.Equals(n, rowName, StringComparison.OrdinalIgnoreCase));
            if (name == null || !model.Rows.ContainsKey("MO_Common_ColumnHeader"))
            {
                return NotFound();
            }

            var points = new JArray();
            int lastColumn = int.TryParse(model.Names.TryGetValue("MO.MRFPColumnNumber", out var c) ? c : null, out var n) ? n : int.MaxValue;
            using (var workbook = new XLWorkbook(Path.Combine(data.Root, model.RelativePath)))
            {
                var row = workbook.DefinedName(name).Ranges.First().FirstRow();
                foreach (var header in workbook.DefinedName("MO_Common_ColumnHeader").Ranges.First().FirstRow().CellsUsed(h => h.Address.ColumnNumber <= lastColumn))
                {
                    var cell = row.Worksheet.Cell(row.RowNumber(), header.Address.ColumnNumber);
                    var percent = cell.Style.NumberFormat.Format.Contains("%");
                    points.Add(new JObject
                    {
                        ["value"] = cell.CachedValue.IsNumber ? ((decimal)(cell.CachedValue.GetNumber() * (percent ? 100 : 1))).ToString(System.Globalization.CultureInfo.InvariantCulture) : null,
                        ["period"] = new JObject { ["name"] = header.GetString() },
                        ["time_series"] = new JObject { ["name"] = name, ["unit"] = new JObject { ["unit_type"] = percent ? "percentage" : "number" } },
                    });
                }
            }

            return Json(200, new JObject { ["count"] = points.Count, ["next"] = null, ["previous"] = null, ["results"] = points });
        }

        private Answer Companies()
        {
            var csv = new StringBuilder("csin,name,ticker\n");
            foreach (var model in LatestModels())
            {
                // Each row ends in a bare line feed, where RFC 4180 CSV ends every line with CRLF.
                csv.Append(string.Join(",", new[] { "csin", "name", "ticker" }.Select(k => "\"" + ((string)model.Meta[k] ?? "").Replace("\"", "\"\"") + "\""))).Append('\n');
            }

            return new Answer { Status = 200, ContentType = "text/csv", Bytes = Encoding.UTF8.GetBytes(csv.ToString()) };
        }

        /// <summary>The names of each row of the series' latest model (names referring to one row), with the row's label.</summary>
        private JArray NamesMappings(string csin)
        {
            var model = LatestModels().FirstOrDefault(m => (string)m.Meta["csin"] == csin);
            return new JArray(model?.Rows.GroupBy(r => r.Value.Item1).Select(g => new JObject
            {
                ["names"] = new JArray(g.Select(r => r.Key)),
                ["description"] = g.First().Value.Item2,
            }) ?? Enumerable.Empty<JObject>());
        }

        /// <summary>The add-in update feed: the newest installer in addin/ (its version is the one in its file name).</summary>
        private Answer AddinFeed()
        {
            var dir = Path.Combine(data.Root, "addin");
            var newest = (Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0])
                .Select(p => new { p, m = Regex.Match(Path.GetFileName(p), @"\d+(\.\d+){1,3}") }).Where(x => x.m.Success)
                .OrderByDescending(x => new Version(x.m.Value)).FirstOrDefault();
            return newest == null ? NotFound() : Json(200, new JObject
            {
                ["version"] = newest.m.Value,
                ["installer"] = BaseUrl + "files/addin/" + Uri.EscapeDataString(Path.GetFileName(newest.p)),
            });
        }

        private string DownloadUrl(DataFile file) => BaseUrl + "files/" + string.Join("/", file.RelativePath.Split('/').Select(Uri.EscapeDataString));

        private static Answer NotFound() => Json(404, new JObject { ["detail"] = "Not found." });

        private static Answer Json(int status, JToken json) =>
            new Answer { Status = status, ContentType = "application/json", Bytes = Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None)) };

        private class Answer
        {
            public int Status;
            public string ContentType;
            public byte[] Bytes;
        }
    }
}
