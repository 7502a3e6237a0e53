using System;

namespace QuavaNix.MiscUtilities
{
    public static class VersionTools
    {
        public const string DefaultTemplateVersion = "0.0.0.0";

        public static bool IsWorkbookTemplateVersionGreaterThanEqualTo(LanvoraWorkbook lanvoraWorkbook, string version)
        {
            return IsTemplateVersionGreaterThanEqualTo(GetWorkbookTemplateVersion(lanvoraWorkbook), version);
        }

        public static string GetWorkbookTemplateVersion(this LanvoraWorkbook lanvoraWorkbook)
        {
            if (lanvoraWorkbook == null)
            {
                throw new ArgumentNullException(nameof(lanvoraWorkbook));
            }

            // Both a missing name and a null value end up as DefaultTemplateVersion.
            return lanvoraWorkbook.Workbook.GetValueByName("AA.TemplateVersion")?.ToString() ?? DefaultTemplateVersion;
        }

        public static bool IsTemplateVersionGreaterThanEqualTo(string left, string right)
        {
            if (left == null)
            {
                throw new ArgumentNullException(nameof(left));
            }

            if (right == null)
            {
                throw new ArgumentNullException(nameof(right));
            }

            string[] version1 = left.Split('.');
            string[] version2 = right.Split('.');

            // Parts are not padded, so comparing "1.2" with "1.2.0" throws instead of treating
            // them as equal.
            if (version1.Length != version2.Length)
                throw new ArgumentException("left and right must have equal amount of integers separated by periods.");

            // Both sides are parsed before any comparison, and a non-integer part such as "1.a"
            // leads to the ArgumentException below.
            if (TryParseStringArray(version1, out int[] ints1) && TryParseStringArray(version2, out int[] ints2))
            {
                for (int i = 0; i < version1.Length; i++)
                {
                    if (ints1[i] > ints2[i])
                        return true;
                    else if (ints1[i] < ints2[i])
                        return false;
                }

                return true;
            }
            else
            {
                throw new ArgumentException("left and right must only contain integers separated by periods.");
            }
        }

        public static bool IsVersion(string versionString, LanvoraWorkbook lanvoraWorkbook)
        {
            if (lanvoraWorkbook == null)
            {
                throw new ArgumentNullException(nameof(lanvoraWorkbook));
            }

            if (versionString == null)
            {
                throw new ArgumentNullException(nameof(versionString));
            }

            string modelVersion = lanvoraWorkbook.Workbook.GetValueByName("AA.TemplateVersion")?.ToString();

            return !string.IsNullOrEmpty(modelVersion) && versionString.Equals(modelVersion);
        }

        private static bool TryParseStringArray(string[] stringArray, out int[] intArray)
        {
            try
            {
                // ConvertAll stops at the first part that fails to parse; the filter below catches
                // only the parse-related exceptions.
                intArray = Array.ConvertAll(stringArray, int.Parse);
            }
            catch (Exception e) when (e is ArgumentNullException || e is FormatException || e is OverflowException)
            {
                intArray = null;
                return false;
            }

            return true;
        }
    }
}
