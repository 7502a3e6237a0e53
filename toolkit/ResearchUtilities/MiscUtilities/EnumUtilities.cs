/*
 * Enum helpers built on reflection and Enum.Parse/TryParse: reading a value's Description
 * attribute, listing every value of an enum type, and parsing text into a value either strictly or
 * with a fallback.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ResearchUtilities.MiscUtilities
{
    public static class EnumUtilities
    {
        public static string GetEnumDescription(this Enum enumValue)
        {
            // Finds the enum field whose name equals the value's ToString() and reads the
            // Description attributes declared on it, ignoring inherited ones.
            var attribute = (System.ComponentModel.DescriptionAttribute[])enumValue.GetType().GetField(enumValue.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            if (attribute.Length == 0)
            {
                // Without a Description attribute the member name itself is returned.
                return enumValue.ToString();
            }
            else
            {
                return attribute[0].Description;
            }
        }

        public static IEnumerable<T> GetValues<T>()
        {
            // T must be an enum type, otherwise Enum.GetValues throws.
            return (T[])Enum.GetValues(typeof(T));
        }

        public static T ParseEnum<T>(string enumString)
        {
            return (T)Enum.Parse(typeof(T), enumString);
        }

        public static T TryParseEnum<T>(string enumString, T defaultValue = default(T))
            where T : struct
        {
            // This TryParse overload is case-sensitive and also accepts numeric text; on failure
            // result is ignored and defaultValue is returned.
            var successfullyParsed = Enum.TryParse(enumString.ToString(), out T result);
            return successfullyParsed ? result : defaultValue;
        }
    }
}
