// Part of the stand-in for the Lanvora back-end (web portal GraphQL API): reads the queries the add-in sends
// (fields, aliases, arguments, variables; no fragments) and answers them from resolvers over the data folder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Lanvora.Services
{
    /// <summary>A field of a query: alias, name, arguments, and the fields selected under it (null for a leaf).</summary>
    public class GqlField
    {
        public string Alias;
        public string Name;
        public Dictionary<string, JToken> Args = new Dictionary<string, JToken>();
        public List<GqlField> Fields;

        public string Key => Alias ?? Name;

        public string Arg(string name) => Args.TryGetValue(name, out var v) && v.Type != JTokenType.Null ? (string)v : null;
    }

    /// <summary>Parses a query and resolves it: a resolver (Func&lt;GqlField, object&gt;) answers each field
    /// selected on it; a JObject answers by its properties; lists are resolved item by item.</summary>
    public static class GraphQL
    {
        private static readonly Regex Token = new Regex(@"""(?:\\.|[^""\\])*""|-?\d+(?:\.\d+)?(?:[eE][-+]?\d+)?|\$?[_A-Za-z][_0-9A-Za-z]*|\.\.\.|[{}():\[\]=!@]|#[^\n]*");

        public static List<GqlField> Parse(string query, JObject variables)
        {
            var tokens = Token.Matches(query).Cast<Match>().Select(m => m.Value).Where(t => !t.StartsWith("#")).ToList();
            // Whatever comes before the first brace (operation type, name, variable definitions)
            // is skipped, so, unlike GraphQL, a variable's default value never applies and only
            // the first selection set of the document is read.
            int pos = tokens.IndexOf("{");
            if (pos < 0)
            {
                throw new FormatException("Syntax Error: no selection set.");
            }

            return ParseSelection(tokens, ref pos, variables ?? new JObject());
        }

        private static List<GqlField> ParseSelection(List<string> t, ref int pos, JObject variables)
        {
            var fields = new List<GqlField>();
            pos++; // {
            while (t[pos] != "}")
            {
                if (t[pos] == "...")
                {
                    throw new FormatException("Fragments are not served.");
                }

                var field = new GqlField { Name = t[pos++] };
                if (t[pos] == ":")
                {
                    field.Alias = field.Name;
                    field.Name = t[pos + 1];
                    pos += 2;
                }

                if (t[pos] == "(")
                {
                    pos++;
                    while (t[pos] != ")")
                    {
                        var name = t[pos];
                        pos += 2; // name :
                        field.Args[name] = ParseValue(t, ref pos, variables);
                    }

                    pos++;
                }

                if (t[pos] == "{")
                {
                    field.Fields = ParseSelection(t, ref pos, variables);
                }

                fields.Add(field);
            }

            pos++; // }
            return fields;
        }

        private static JToken ParseValue(List<string> t, ref int pos, JObject variables)
        {
            var token = t[pos++];
            if (token == "[")
            {
                var list = new JArray();
                while (t[pos] != "]")
                {
                    list.Add(ParseValue(t, ref pos, variables));
                }

                pos++;
                return list;
            }

            if (token == "{")
            {
                var obj = new JObject();
                while (t[pos] != "}")
                {
                    var name = t[pos];
                    pos += 2;
                    obj[name] = ParseValue(t, ref pos, variables);
                }

                pos++;
                return obj;
            }

            if (token.StartsWith("$"))
            {
                // An absent variable reads as null, where GraphQL would use its declared default
                // or report a required variable that was not given.
                return variables[token.Substring(1)] ?? JValue.CreateNull();
            }

            if (token.StartsWith("\"") || char.IsDigit(token[0]) || token[0] == '-' || token == "true" || token == "false" || token == "null")
            {
                return JToken.Parse(token);
            }

            return new JValue(token); // an enum value
        }

        public static JObject Execute(Func<GqlField, object> root, List<GqlField> fields)
        {
            return Select(fields, root);
        }

        public static JToken Resolve(object value, GqlField field)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case Func<GqlField, object> resolver:
                    return Select(field.Fields, resolver);
                case JObject obj when field.Fields != null:
                    return Select(field.Fields, f => obj[f.Name]);
                case JArray array when field.Fields != null:
                    return new JArray(array.Select(item => Resolve(item, field)));
                case JToken token:
                    return token;
                case IEnumerable<object> list:
                    return new JArray(list.Select(item => Resolve(item, field)));
                default:
                    return JToken.FromObject(value);
            }
        }

        private static JObject Select(List<GqlField> fields, Func<GqlField, object> resolver)
        {
            var result = new JObject();
            foreach (var field in fields ?? new List<GqlField>())
            {
                // A field that the resolver or JObject does not know answers null here, where a
                // GraphQL server rejects an unknown field during validation.
                result[field.Key] = Resolve(resolver(field), field);
            }

            return result;
        }
    }
}
