/*
 * Collects candidate Python interpreter paths. The registry's PythonCore entries are read first,
 * with an optional filter on version key names deciding which are kept. Only when that yields
 * nothing on a system whose directory separator is '/' are python3 files looked for in /usr/bin
 * and the PATH folders. Errors are logged rather than thrown, so callers get whatever was
 * gathered, possibly an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace calnera.scripting.ipc;

internal class FindPython
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(FindPython));

    /// <summary>
    /// Returns every python.exe path found under Python\PythonCore in the registry. The list may
    /// hold duplicates and paths that do not exist. Where the registry lists none on a machine
    /// without Windows' registry (Linux), it holds the system's python3 and those on the PATH.
    /// </summary>
    public static IEnumerable<string> FindPathExePaths(Func<string, bool> acceptVersionNumber = null)
    {
        var paths = new List<string>();

        try
        {
            // Four places are searched in this order: machine-wide native view, machine-wide
            // Wow6432Node, per-user native view, per-user Wow6432Node. The same install can
            // therefore be reported more than once.
            foreach (var targetRoot in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                foreach (var pythonSubKey in new[] { "SOFTWARE", @"SOFTWARE\Wow6432Node" })
                {
                    using (var sublocalKey = targetRoot.OpenSubKey(pythonSubKey))
                    {
                        if (sublocalKey is null)
                            continue;

                        using (var forPythonKey = sublocalKey.OpenSubKey(@"Python\PythonCore"))
                        {
                            if (forPythonKey is null)
                                continue;

                            string[] subVersionKeyNames = forPythonKey.GetSubKeyNames();
                            // Each subkey name is passed unchanged to acceptVersionNumber. When
                            // the filter is null, every version is accepted.
                            foreach (var versionKeyName in subVersionKeyNames)
                            {
                                // The per-version try means one unreadable version key is logged
                                // and skipped while the remaining versions are still read.
                                try
                                {
                                    if (acceptVersionNumber is not null)
                                        if (!acceptVersionNumber(versionKeyName))
                                            continue;

                                    using (var versionKey = forPythonKey.OpenSubKey(versionKeyName))
                                    {
                                        using (var ip = versionKey.OpenSubKey(@"InstallPath"))
                                        {
                                            if (ip is null)
                                                continue;

                                            // The explicit ExecutablePath value wins. If it is
                                            // absent, the default value of InstallPath is treated
                                            // as a folder, and python.exe is appended to it. If
                                            // neither value exists, nothing is added.
                                            var exePath = ip.GetValue(@"ExecutablePath");
                                            if (exePath is not null)
                                            {
                                                paths.Add(exePath.ToString());
                                            }
                                            else
                                            {
                                                var path = ip.GetValue(null);
                                                if (path is not null)
                                                {
                                                    paths.Add(Path.Combine(path.ToString(), @"python.exe"));
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Warn("Problem occured while enumerating python paths", ex);
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // If the registry cannot be opened at all, this outer catch keeps paths as it stood,
            // so the Unix fallback below can still run.
            Log.Warn("Problem occured when enumerating python paths", ex);
        }

        // The fallback runs only when the registry yielded nothing and the separator is '/'.
        if (paths.Count == 0 && Path.DirectorySeparatorChar == '/')
        {
            // The system's python3 first, then those on the PATH.
            var folders = new List<string> { "/usr/bin" };
            // An unset PATH becomes one empty entry. Empty entries, including those from "::", are
            // skipped below.
            folders.AddRange((Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator));
            foreach (var folder in folders)
            {
                var exePath = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, "python3");
                // The Contains check stops /usr/bin/python3 from appearing twice when /usr/bin is
                // also on PATH. Only files that exist are added.
                if (exePath is not null && File.Exists(exePath) && !paths.Contains(exePath))
                    paths.Add(exePath);
            }
        }

        // The result is never null.
        return paths;
    }
}
