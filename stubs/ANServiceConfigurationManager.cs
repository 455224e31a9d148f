// Stand-in for the analysis service's configuration manager: it reads and saves the registered
// hosts and the telemetry flag on a PISystem stand-in.
using System.Collections.Generic;
using System.Linq;

using OSIsoft.AF;

namespace OSIsoft.AN.Service
{
    public class ANServiceConfigurationManager
    {
        private readonly PISystem piSystem;

        public ANServiceConfigurationManager(PISystem piSystem)
        {
            this.piSystem = piSystem;

            // Start from what was last saved; changes stay here until Save runs.
            RegisteredHosts.AddRange(piSystem.SavedHostNames.Select(hostName => new RegisteredHost(hostName)));
            IsTelemetryAllowed = piSystem.SavedIsTelemetryAllowed;
        }

        public RegisteredHostList RegisteredHosts { get; } = new RegisteredHostList();

        public bool IsTelemetryAllowed { get; set; }

        public void Save()
        {
            piSystem.SavedHostNames = RegisteredHosts.Select(host => host.HostName).ToList();
            piSystem.SavedIsTelemetryAllowed = IsTelemetryAllowed;
        }
    }

    public record RegisteredHost(string HostName);

    public class RegisteredHostList : List<RegisteredHost>
    {
        /// <summary>
        /// Makes the host the first entry, without keeping an earlier entry of the same name.
        /// </summary>
        public void SetMainHost(string hostName)
        {
            RemoveAll(host => host.HostName == hostName);
            Insert(0, new RegisteredHost(hostName));
        }
    }
}
