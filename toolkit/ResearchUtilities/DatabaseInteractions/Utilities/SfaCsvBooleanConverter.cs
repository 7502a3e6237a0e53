/*
 * Converts CSV text to booleans for CsvHelper. Only the exact spellings t, T, true, True, f, F,
 * false and False are accepted; anything else, including "TRUE", empty text or null, throws.
 * Writing uses the value's ToString(), which for a bool gives "True" or "False", so written values
 * read back unchanged.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System;

namespace ResearchUtilities.DatabaseInteractions.Utilities;

public class SfaCsvBooleanConverter : DefaultTypeConverter
{
    public override object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
    {
        switch (text)
        {
            case "t":
            case "T":
            case "true":
            case "True":
                return true;
            case "f":
            case "F":
            case "false":
            case "False":
                return false;
            default:
                throw new ArgumentException("Invalid boolean value: " + text);
        }
    }

    public override string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
    {
        return value.ToString();
    }
}
