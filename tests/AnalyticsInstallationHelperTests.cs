using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using OSIsoft.AF;
using OSIsoft.AN.Service;

using Xunit;

namespace OSIsoft.Setup.Analytics.Tests
{
    public class AnalyticsInstallationHelperTests : IDisposable
    {
        private readonly string pihome64 = Directory.CreateTempSubdirectory().FullName;
        private readonly List<string> messages = new List<string>();
        private readonly AnalyticsInstallationHelper helper;

        public AnalyticsInstallationHelperTests()
        {
            // The variable is process-wide, so it must point at this test's folder before any path
            // is read, and Dispose must clear it again.
            Environment.SetEnvironmentVariable("PIHOME64", pihome64);
            helper = new AnalyticsInstallationHelper { LogInfo = messages.Add };
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PIHOME64", null);
            Directory.Delete(pihome64, true);
        }

        [Fact]
        public void LocatesTheInstallUnderPihome64()
        {
            // Path.Combine adds the separator, so a folder C:\tmp\x gives
            // C:\tmp\x\Analytics\PIAnalysisManager.exe.
            Assert.Equal(Path.Combine(pihome64, @"Analytics\PIAnalysisManager.exe"), AnalyticsInstallationHelper.AnalysisManagerFullPath);
            Assert.Equal(Path.Combine(pihome64, @"Analytics\Plugins"), AnalyticsInstallationHelper.PluginsDirectory);
            Assert.Equal(new Version(2, 6, 0), helper.MinAfVersion);
        }

        [Fact]
        public void ReadsServerNameFromManagerConfig()
        {
            WriteManager("<add key=\"PISystem\" value=\"afserver\"/>");
            Assert.Equal("afserver", helper.GetAfServerNameFromServiceConfigFile());
        }

        [Fact]
        public void ServerNameIsNullAfterLoggingWhyItCannotBeRead()
        {
            // Three failures in turn: the variable is missing, then the executable is missing,
            // then the config lacks the PISystem key. Each logs one message, and the messages are
            // checked in that order below.
            Environment.SetEnvironmentVariable("PIHOME64", null);
            Assert.Null(helper.GetAfServerNameFromServiceConfigFile());
            Environment.SetEnvironmentVariable("PIHOME64", pihome64);
            Assert.Null(helper.GetAfServerNameFromServiceConfigFile());
            WriteManager("");
            Assert.Null(helper.GetAfServerNameFromServiceConfigFile());

            Assert.Collection(messages,
                message => Assert.EndsWith("because PIHOME64 is not defined.", message),
                message => Assert.EndsWith($"because {AnalyticsInstallationHelper.AnalysisManagerFullPath} does not exist.", message),
                message => Assert.EndsWith("because \"PISystem\" is not defined in PIAnalysisManager.exe.config.", message));
        }

        [Fact]
        public void SavesLocalHostAndTelemetryFlag()
        {
            var piSystem = new PISystem("afserver");
            Assert.Null(AnalyticsInstallationHelper.GetRegisteredHost(piSystem));

            helper.SaveServiceConfigurationToAf(piSystem, true, true);

            // With AF on this machine the registered host is "."; a new manager reads the flag
            // back, which shows the telemetry setting was saved too.
            Assert.Equal(".", AnalyticsInstallationHelper.GetRegisteredHost(piSystem));
            Assert.True(new ANServiceConfigurationManager(piSystem).IsTelemetryAllowed);
        }

        [Fact]
        public void SavesThisMachinesDnsNameWhenAfIsRemote()
        {
            var piSystem = new PISystem("afserver");
            helper.SaveServiceConfigurationToAf(piSystem, false, false);
            // With AF remote the host saved is this machine's DNS host name.
            Assert.Equal(Dns.GetHostEntry(Dns.GetHostName()).HostName, AnalyticsInstallationHelper.GetRegisteredHost(piSystem));
        }

        private void WriteManager(string appSettings)
        {
            var exePath = AnalyticsInstallationHelper.AnalysisManagerFullPath;
            // An empty executable passes the existence check; the settings go in the .config file
            // beside it.
            File.WriteAllText(exePath, "");
            File.WriteAllText(exePath + ".config", $"<configuration><appSettings>{appSettings}</appSettings></configuration>");
        }
    }
}
