/*
 * Loads a scheme's palette from a JSON file embedded in this assembly, choosing the resource by
 * the enum member's name and deserializing it with Json.NET.
 */
using Colorizer.Constructs;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;

namespace Colorizer
{
    public static class ColorSchemeJsonDeserializer
    {
        private const string BaseResourceNamespace = "Colorizer.JsonColorSchemes.";

        public static StandardWorksheetColorPalette LoadStandardWorksheetColorPalette(ModelColorScheme modelColorScheme)
        {
            return JsonConvert.DeserializeObject<StandardWorksheetColorPalette>(GetJsonFileString(modelColorScheme.ToString()));
        }

        private static string GetJsonFileString(string fileName)
        {
            // For ModelColorScheme.Classic this builds Colorizer.JsonColorSchemes.Classic.json;
            // the name must match the embedded resource exactly.
            string jsonManifestResourceStreamName = BaseResourceNamespace + fileName + ".json";
            return new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(jsonManifestResourceStreamName)).ReadToEnd();
        }
    }
}
