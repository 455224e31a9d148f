using System;

using OSIsoft.AF;

namespace OSIsoft.Setup.Analytics.Example
{
    /// <summary>
    /// Does the installer's part: Program isAfLocal isTelemetryAllowed (each true or false).
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            var helper = new AnalyticsInstallationHelper
            {
                LogInfo = Console.WriteLine,
                LogError = Console.Error.WriteLine
            };

            // The helper has already logged why the name could not be read.
            var serverName = helper.GetAfServerNameFromServiceConfigFile();
            if (serverName == null)
            {
                return 1;
            }

            Console.WriteLine($"Analysis manager: {AnalyticsInstallationHelper.AnalysisManagerFullPath}");
            Console.WriteLine($"Plugins directory: {AnalyticsInstallationHelper.PluginsDirectory}");
            Console.WriteLine($"AF server: {serverName}");
            Console.WriteLine($"Minimum AF version: {helper.MinAfVersion}");

            var piSystem = new PISystem(serverName);
            helper.SaveServiceConfigurationToAf(piSystem, bool.Parse(args[0]), bool.Parse(args[1]));
            Console.WriteLine($"Registered host: {AnalyticsInstallationHelper.GetRegisteredHost(piSystem)}");
            return 0;
        }
    }
}
