// Stand-in for the setup library's PIdirectory: the install folder is the PIHOME64 environment
// variable, null when it is not defined.
using System;

namespace OSIsoft.Setup.Common.Utilities
{
    public static class PIdirectory
    {
        public static string GetPihome64()
        {
            return Environment.GetEnvironmentVariable("PIHOME64");
        }
    }
}
