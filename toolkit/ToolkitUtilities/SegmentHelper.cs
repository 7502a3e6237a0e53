/*
 * Builds string-to-object property dictionaries carrying session ids, WMI hardware details, the
 * registry install source and a persistent install token. Each extension method upserts into the
 * same dictionary and returns it, so calls chain, for example
 * props.WithToolkitSessionId().With("k", v). The hardware, software and install-token steps catch
 * and log any exception, leaving those keys absent instead of failing. The install token is a GUID
 * written once to a file under the app-data folder and read back on later calls.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace ToolkitUtilities
{
    [ExcludeFromCodeCoverage]
    public static class SegmentHelper
    {
        public const string ToolkitSessionIdPropertyName = "toolkitSessionId";
        public const string FileOperationSessionIdPropertyName = "fileOperationSessionId";
        public const string DomainRegEx = @"(?<=https:\/\/).+.com";

        /// <summary>
        /// Returns a new dictionary on every access, so a caller can mutate its copy without
        /// affecting other callers.
        /// </summary>
        public static Dictionary<string, object> PropertyDictWithToolkitSessionId => new(){{ToolkitSessionIdPropertyName, Globals.ToolkitSessionId}};

        public static Dictionary<string, object> PropertyDictWithSessionIds(Guid fileOperationSessionId) =>
            new()
            {
                {ToolkitSessionIdPropertyName, Globals.ToolkitSessionId},
                {FileOperationSessionIdPropertyName, fileOperationSessionId}
            };

        public static Dictionary<string, object> WithToolkitSessionId(this Dictionary<string, object> props)
        {
            // Overwrites any session id already in props instead of throwing on a duplicate key.
            props.Upsert(ToolkitSessionIdPropertyName, Globals.ToolkitSessionId);
            return props;
        }

        public static Dictionary<string, object> WithSessionIds(this Dictionary<string, object> props, Guid fileOperationSessionId)
        {
            props.Upsert(ToolkitSessionIdPropertyName, Globals.ToolkitSessionId);
            props.Upsert(FileOperationSessionIdPropertyName, fileOperationSessionId);
            return props;
        }

        public static Dictionary<string, object> With(this Dictionary<string, object> props, string key, object value)
        {
            props.Upsert(key, value);
            return props;
        }
        
        public static Dictionary<string, object> WithHardwareInfo(this Dictionary<string, object> props, ILogger logger)
        {
            try
            {
                // Both WMI queries run before any key is written. If either throws, none of the
                // six hardware keys are added.
                double totalPhysicalMemoryInGb = GetTotalPhysicalMemoryInGb();
                (string cpuName, uint numberOfCores, uint numberOfEnabledCore, uint numberOfLogicalProcessors, uint numberOfProcessors) = GetCPUInfo();

                props.Upsert("numberOfProcessors", numberOfProcessors);
                props.Upsert("cpuName", cpuName);
                props.Upsert("numberOfCores", numberOfCores);
                props.Upsert("numberOfEnabledCore", numberOfEnabledCore);
                props.Upsert("numberOfLogicalProcessors", numberOfLogicalProcessors);
                props.Upsert("totalPhysicalMemory", totalPhysicalMemoryInGb);
            }
            catch (Exception e)
            {
                logger.Warning(e, "Could not parse processor and RAM information");
            }
            return props;
        }

        public static Dictionary<string, object> WithSoftwareInfo(this Dictionary<string, object> props, ILogger logger, string applicationName)
        {
            try
            {
                (string sourceType, string domainName) = ApplicationSourceType(logger, applicationName);

                props.Upsert("SourceType", sourceType);
                props.Upsert("DomainName", domainName);
            }
            catch (Exception e) 
            {
                logger.Warning(e, e.Message);
            }
            return props;
        }
        
        public static Dictionary<string, object> WithInstallToken(this Dictionary<string, object> props, ILogger logger)
        {
            try
            {
                string installToken;
                // The file sits directly in LanvoraAppDataPath. If that folder does not exist,
                // File.Create throws, the error is logged and no token key is added.
                string path = WellKnownPaths.LanvoraAppDataPath + "/installTokenValue.json";
                if (!File.Exists(path))
                {
                    using (FileStream fs = File.Create(path))
                    {
                        installToken = Guid.NewGuid().ToString();
                        // GetBytes never emits the byte-order mark, so the file holds only the
                        // token text, and File.ReadAllText returns the same string on later runs.
                        byte[] info = new UTF8Encoding(true).GetBytes(installToken);
                        fs.Write(info, 0, info.Length);
                        fs.Close();
                    }
                }
                else
                {
                    using (StreamReader sr = new StreamReader(path))
                    {
                        installToken = File.ReadAllText(path);
                    }
                    
                }

                props.Upsert("install_token", installToken);

            }
            catch (Exception e)
            {
                logger.Error(e, "Error with Reading/Writing to installTokenValue.json");
            }

            return props;

        }

        
        
        
        /// <summary>
        /// Single throws unless WMI returns exactly one row. First() is the single selected
        /// property. Bytes are divided by 1024^3, so 17179869184 becomes 16.0.
        /// </summary>
        private static double GetTotalPhysicalMemoryInGb() =>
            (ulong) new ManagementObjectSearcher("select TotalPhysicalMemory from Win32_ComputerSystem").Get()
                .Cast<ManagementObject>().Single().Properties.Cast<PropertyData>().First().Value / (Math.Pow(1024, 3));

        /// <summary>
        /// Sums the counts over every processor row and joins the names with ", ". For example, two
        /// sockets of 8 cores give numberOfCores 16 and the name "X, X".
        /// </summary>
        private static (string cpuName, uint numberOfCores, uint numberOfEnabledCore, uint numberOfLogicalProcessors, uint numberOfProcessors) GetCPUInfo()
        {
            uint numberOfProcessors = 0;
            string cpuName = "";
            uint numberOfCores = 0;
            uint numberOfEnabledCore = 0;
            uint numberOfLogicalProcessors = 0;

            foreach (var managementObject in new ManagementObjectSearcher("select Name, NumberOfCores, NumberofEnabledCore, NumberOfLogicalProcessors from Win32_Processor").Get()
                .Cast<ManagementObject>())
            {
                numberOfProcessors++;
                // The indexes 0 to 3 below assume the properties come back in the query's column
                // order. Each cast throws if a value has a different type.
                object[] cpuInfo = managementObject.Properties.Cast<PropertyData>().Select(pd => pd.Value).ToArray();
                if (numberOfProcessors != 1)
                {
                    cpuName += ", ";
                }

                cpuName += (string) cpuInfo[0];
                numberOfCores += (uint) cpuInfo[1];
                numberOfEnabledCore += (uint) cpuInfo[2];
                numberOfLogicalProcessors += (uint) cpuInfo[3];
            }

            return (cpuName, numberOfCores, numberOfEnabledCore, numberOfLogicalProcessors, numberOfProcessors);
        }

        private static void Upsert(this Dictionary<string, object> dict, string key, object value)
        {
            if (!dict.ContainsKey(key))
            {
                dict.Add(key, value);
            }
            else 
            {
                dict[key] = value;
            }
        }

        /// <summary>
        /// Only application names containing "Addin" (case-sensitive) read the registry, checking
        /// the current-user key before the local-machine key. Other names return the name itself
        /// with a null domain.
        /// </summary>
        private static (string, string) ApplicationSourceType(ILogger logger, string applicationName)
        {
            try
            {
                string registry = "";
                if (applicationName.Contains("Addin"))
                {
                    registry = Registry.CurrentUser
                                   .OpenSubKey(@"Software\Microsoft\Office\Excel\AddIns\RalmeVel")?.GetValue("Manifest")?.ToString()
                               ?? Registry.LocalMachine
                                   .OpenSubKey(@"Software\Microsoft\Office\Excel\AddIns\RalmeVel")?.GetValue("Manifest")?.ToString();
                }

                else
                { 
                    return (applicationName, null);
                }

                // If neither registry key has a Manifest value, registry is null and StartsWith
                // throws. The catch then produces (null, null).
                string appType = registry.StartsWith("https://") ? "ClickOnce" : "Inno-Setup";
                string domain = null;
                
                if (appType == "ClickOnce")
                {
		        	// Match.Value is an empty string when nothing matches, so domain can be ""
		        	// rather than null.
		        	domain = Regex.Match(registry, DomainRegEx).Value;
                }

                // Produces, for example, "MyAddin: ClickOnce".
                return (applicationName + ": " + appType, domain);
            }
            catch (Exception e)
            {
                logger.Error(e, e.Message);
            }
            return (null, null);
        }




    }
}
