/*
 * Writes a uint array to JSON as one comma-separated string, e.g. {1, 20, 3} as "1,20,3", and
 * parses such a string back; a JSON null reads as a null array.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace ResearchUtilities.Serialization.JsonConverters
{
	public class UnsignedIntegerArrayJsonConverter : JsonConverter<uint[]>
	{
		public override void WriteJson(JsonWriter writer, uint[] value, JsonSerializer serializer)
		{
			writer.WriteValue(string.Join(",", value));
		}

		public override uint[] ReadJson(JsonReader reader, Type objectType, uint[] existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			return reader.Value == null ? null : ConvertStringToUnsignedIntegerArray(reader.Value.ToString());
		}

		/// <summary>
		/// Empty pieces are dropped, so "1,,2," gives {1, 2} and "" gives an empty array; any other
		/// non-numeric piece makes uint.Parse throw.
		/// </summary>
		public static uint[] ConvertStringToUnsignedIntegerArray(string text) => text.Split(',').Where(s => !string.IsNullOrEmpty(s)).Select(uint.Parse).ToArray();
	}
}
