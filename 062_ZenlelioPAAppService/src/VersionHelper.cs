using System.Diagnostics;
using Zenlelio.PA.App.Service;

namespace Zenlelio.PA.App.Service
{
    public class VersionHelper : IVersionHelper
    {
        public string GetCurrentAgentVersion()
        {
            // Reports the file version of the assembly that holds ZenlelioAgent, not its assembly
            // version.
            var agentAssemblyPath = typeof(ZenlelioAgent).Assembly.Location;
            var versionInfo = FileVersionInfo.GetVersionInfo(agentAssemblyPath).FileVersion;
            return versionInfo;
        }
    }
}
