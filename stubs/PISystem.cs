// Stand-in for the AF SDK's PISystem, the connection to the configuration server: it keeps in
// memory what the analysis service configuration saves to it.
using System.Collections.Generic;

namespace OSIsoft.AF
{
    public class PISystem
    {
        public PISystem(string name)
        {
            Name = name;
        }

        public string Name { get; }

        internal List<string> SavedHostNames { get; set; } = new List<string>();

        internal bool SavedIsTelemetryAllowed { get; set; }
    }
}
