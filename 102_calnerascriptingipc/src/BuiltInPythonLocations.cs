using System.IO;

namespace calnera.scripting.ipc;

/// <summary>
/// Every path is rebuilt on each read from the startup folder's "Python3" directory, so it follows
/// whatever Browser.LocationService.StartupPath returns at the time of the call.
/// </summary>
internal static class BuiltInPythonLocations
{
    /// <summary>
    /// Gets full path to python.exe.
    /// </summary>
    public static string PathToPythonexe => Path.Combine(Browser.LocationService.StartupPath, "Python3", "python.exe");

    /// <summary>
    /// Gets the path to site-packages.
    /// </summary>
    public static string PathToSitePackages => Path.Combine(Browser.LocationService.StartupPath, "Python3", "Lib", "site-packages");

    /// <summary>
    /// Gets folder for debug packages.
    /// </summary>
    public static string PathToDebugPy => Path.Combine(Browser.LocationService.StartupPath, "Python3", "debugpy");

    /// <summary>
    /// Gets folder that contain whl files for installation of packages offline.
    /// </summary>
    public static string FolderForWHLFiles => Path.Combine(Browser.LocationService.StartupPath, "Python3", "dist");
}
