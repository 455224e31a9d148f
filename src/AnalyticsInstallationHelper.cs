/*
 * Locates the PI Analysis Manager install under PIHOME64, reads the AF server name from its exe
 * config, and reads or writes the Analytics service host registration stored in AF. Progress
 * messages go through the LogInfo delegate, which callers assign and which is skipped when null.
 * GetAfServerNameFromServiceConfigFile returns null instead of throwing when PIHOME64, the
 * executable or the PISystem setting is missing. SaveServiceConfigurationToAf changes the main
 * host and telemetry flag, then persists both with one Save.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;

using OSIsoft.AF;
using OSIsoft.AN.Service;
using OSIsoft.Setup.Common.Utilities;

namespace OSIsoft.Setup.Analytics
{
    public class AnalyticsInstallationHelper
    {
        public delegate void LogInfoDelegate(string message);
        public delegate void LogErrorDelegate(string message);

        /// <summary>
        /// Relative to PIHOME64; combined in AnalysisManagerFullPath.
        /// </summary>
        private const string ManagerExeSubPath = @"Analytics\PIAnalysisManager.exe";
        private const string ManagerConfigFileName = "PIAnalysisManager.exe.config";

        public AnalyticsInstallationHelper()
        {
            // Getter-only, so this value is fixed for the object's lifetime.
            MinAfVersion = new Version("2.6.0");
        }

        public LogInfoDelegate LogInfo
        {
            get; set;
        }

        public LogErrorDelegate LogError
        {
            get; set;
        }

        /// <summary>
        /// Minimum PI AF Version
        /// </summary>
        public Version MinAfVersion { get;}

        /// <summary>
        /// Recomputed from PIHOME64 on every access; Path.Combine throws if PIHOME64 is null.
        /// </summary>
        public static string AnalysisManagerFullPath => Path.Combine(PIdirectory.GetPihome64(), ManagerExeSubPath);

        public static string PluginsDirectory => Path.Combine(PIdirectory.GetPihome64(), @"Analytics\Plugins");

        public string GetAfServerNameFromServiceConfigFile()
        {
            // Must run before any use of AnalysisManagerFullPath, which would throw on a null
            // PIHOME64.
            if (PIdirectory.GetPihome64() == null)
            {
                LogInfo?.Invoke("Cannot retrieve AF Server name from config file because PIHOME64 is not defined.");
                return null;
            }
            if (!File.Exists(AnalysisManagerFullPath))
            {
                LogInfo?.Invoke($"Cannot retrieve AF Server name from config file because {AnalysisManagerFullPath} does not exist.");
                return null;
            }

            var exeConfiguration = ConfigurationManager.OpenExeConfiguration(AnalysisManagerFullPath);
            var appSettings = exeConfiguration.AppSettings;
            // The settings indexer yields null for a missing key, which lands in the check below.
            var piSystem = appSettings?.Settings["PISystem"];
            if (piSystem == null)
            {
                LogInfo?.Invoke($"Cannot retrieve AF Server name from config file because \"PISystem\" is not defined in {ManagerConfigFileName}.");
                return null;
            }

            return piSystem.Value;
        }

        public static string GetRegisteredHost(PISystem piSystem)
        {
            var analyticsConfigManager = new ANServiceConfigurationManager(piSystem);

            // Only the first registered host is reported; with no hosts this returns null.
            return analyticsConfigManager.RegisteredHosts.Count > 0? analyticsConfigManager.RegisteredHosts[0].HostName : null;
        }


        public void SaveServiceConfigurationToAf(PISystem piSystem, bool isAfLocal, bool isTelemetryAllowed)
        {
            // Changes made on this manager stay local until Save at the end.
            var analyticsConfigManager = new ANServiceConfigurationManager(piSystem);

            string hostName;
            if (isAfLocal)
            {
                // A local AF registers the literal "." instead of a resolved machine name.
                hostName = ".";
            }
            else
            {
                var hostEntry = Dns.GetHostEntry(Dns.GetHostName());
                // Uses the DNS host name, or the machine name when the entry is null.
                hostName = hostEntry != null ? hostEntry.HostName : Environment.MachineName;
            }
            LogInfo?.Invoke($"Registering host name {hostName}");

            // Register the host name to the Analytics Service config
            analyticsConfigManager.RegisteredHosts.SetMainHost(hostName);

            LogInfo?.Invoke($"Setting IsTelemetryAllowed to {isTelemetryAllowed}");

            // Set the appropriate value for IsTelemetryAllowed
            analyticsConfigManager.IsTelemetryAllowed = isTelemetryAllowed;

            // Save changes to AF
            analyticsConfigManager.Save();
        }
    }
}
