/*
 * Reads the Windows product name, release id, build, update build revision and OS architecture
 * once, in the static constructor, and caches them for the process. Values come from the
 * CurrentVersion registry key under the local machine hive. VersionDescription formats them into
 * one line, or returns a fixed failure message when reading failed.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace SegmentAnalytics
{
    public static class WindowsVersionProvider
    {
        private const string FailedToGetVersionMessage = "Failed to get Windows version";
        private const string RegistryVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Null when the registry key is missing or reading threw; set only once by the static
        /// constructor.
        /// </summary>
        private static readonly WindowsVersion CachedVersion;

        static WindowsVersionProvider()
        {
            CachedVersion = GetWindowsVersion();
        }

        public static string VersionDescription => CachedVersion?.ToString() ?? FailedToGetVersionMessage;

        private static WindowsVersion GetWindowsVersion()
        {
            try
            {
                // Exceptions while opening or reading are swallowed so the static constructor
                // cannot fail; a missing key also falls through to null.
                using (var key = Registry.LocalMachine.OpenSubKey(RegistryVersionKey))
                {
                    if (key != null)
                    {
                        return new WindowsVersion
                        {
                            ProductName = GetRegistryKeyValue(key, "ProductName"),
                            ReleaseID = GetRegistryKeyValue(key, "ReleaseId"),
                            CurrentBuild = GetRegistryKeyValue(key, "CurrentBuild"),
                            UBR = GetRegistryKeyValue(key, "UBR"),
                            Architecture = GetArchitecture()
                        };
                    }
                }
            }
            catch
            {
                // ignore
            }

            return null;
        }

        private static string GetArchitecture()
        {
            return RuntimeInformation.OSArchitecture.ToString();
        }

        /// <summary>
        /// Returns an empty string for an absent value, so ToString shows a gap rather than
        /// failing; numeric registry values are converted with ToString.
        /// </summary>
        private static string GetRegistryKeyValue(RegistryKey key, string subKeyName)
        {
            if (key != null)
            {
                var subKey = key.GetValue(subKeyName);
                if (subKey != null)
                {
                    return subKey.ToString();
                }
            }

            return String.Empty;
        }

        private class WindowsVersion
        {
            public string ProductName { get; set; }

            public string ReleaseID { get; set; }

            public string CurrentBuild { get; set; }

            public string UBR { get; set; }

            public string Architecture { get; set; }

            public override string ToString()
            {
                // Example: product "X", architecture X64, release "2009", build "19045" and UBR
                // "1234" give "X X64 Release 2009, Build 19045.1234".
                return $"{ProductName} {Architecture} Release {ReleaseID}, Build {CurrentBuild}.{UBR}";
            }
        }
    }
}
