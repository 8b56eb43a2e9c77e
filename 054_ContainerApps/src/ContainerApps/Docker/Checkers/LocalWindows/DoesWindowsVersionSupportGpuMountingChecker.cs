#nullable enable

using ContainerApps.Checkers;
using ContainerApps.Docker.Resources;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;

namespace ContainerApps.Docker.Checkers.LocalWindows
{
    /// <summary>
    /// Detects whether the installed version of Windows supports GPU mounting.
    /// </summary>
    internal sealed class DoesWindowsVersionSupportGpuMountingChecker : IChecker
    {
        private const int MinWindowsBuildNumber = 19043;

        /// <inheritdoc cref="IChecker.Check"/>
        public CheckerResult Check()
        {
            if (MinimumWindowsVersionAvailable())
                return CheckerResult.Good;

            return new CheckerResult(
                isGood: false,
                ResourceStrings.WindowsVersionTooLowToMountGPU);
        }

        [ExcludeFromCodeCoverage]
        private static bool MinimumWindowsVersionAvailable()
        {
            // The registry view is Default, so a 32-bit process may read the redirected view of
            // this key.
            RegistryKey currentVersionKey =
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
                .OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");

            string? productName = currentVersionKey?.GetValue("ProductName")?.ToString();
            string? currentBuildNumber = currentVersionKey?.GetValue("CurrentBuildNumber")?.ToString();
            // A missing key or value gives null through the ?. chain and ends here, not in an
            // exception.
            if (productName == null || currentBuildNumber == null)
            {
                //Should not happen. OS should always contain this keys with the version number.
                //Returing true, as it's not clear if this checker was triggered in the first place
                return true;
            }

            // Windows 11 passes at any build number, so its build is never compared with
            // MinWindowsBuildNumber.
            if (productName.Contains("Windows 11"))
            {
                return true;
            }

            // A Windows 10 build of 19043 or higher passes. A product name with neither marker
            // fails. int.Parse throws if the build value is not a plain integer.
            if (productName.Contains("Windows 10") && int.Parse(currentBuildNumber) >= MinWindowsBuildNumber)
                return true;

            return false;
        }
    }
}
