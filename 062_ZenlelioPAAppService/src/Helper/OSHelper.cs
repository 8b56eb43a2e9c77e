using System;

namespace Zenlelio.PA.App.Service.Helper
{
    /// <summary>Operating system checks of the agent.</summary>
    public static class OSHelper
    {
        /// <summary>True on Windows 7 / Server 2008 R2 (NT 6.1) and older Windows versions.</summary>
        public static bool IsWindowsSevenOrBelow()
        {
            var os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version < new Version(6, 2);
        }
    }
}
