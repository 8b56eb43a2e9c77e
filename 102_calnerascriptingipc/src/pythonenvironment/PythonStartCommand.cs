namespace calnera.scripting.ipc.pythonenvironment
{
    /// <summary>
    /// A command string which can be passed to an IIPCEnvironment.
    /// </summary>
    public struct PythonStartCommand
    {
        /// <summary>
        /// Argument string which can be passed to python exe
        /// </summary>
        public string ArgumentStringForPython { get; }

        private PythonStartCommand(string argumentStringForPython)
        {
            ArgumentStringForPython = argumentStringForPython;
        }

        /// <summary>
        /// Python start command like "PythonExeOrBatFile path/of/python_sample_script.py".
        /// </summary>
        public static PythonStartCommand ForPythonFile(string pathOfPythonFileWithoutQuotes)
        {
            // The path is quoted so spaces survive; a path that contains a quote would break the
            // argument string.
            return new PythonStartCommand(
                "\"" + pathOfPythonFileWithoutQuotes + "\""
            );
        }

        /// <summary>
        /// Python start command like "PythonExeOrBatFile -m program". (This is typically used for internal utility python programs which are installed as library file, for example pip.)
        /// </summary>
        public static PythonStartCommand GeneralCommand(string cmd)
        {
            return new PythonStartCommand(cmd);
        }

        /// <summary>
        /// Python start command like "PythonExeOrBatFile path/of/debugpy --connect port path/of/python_sample_script.py".
        /// </summary>
        public static PythonStartCommand ForDebugWithDebugPy(string locationOfDebugPy, int debugConnectionPort, string pathOfPythonFileWithoutQuotes)
        {
            // Both paths are quoted; the port number goes in without quotes. For example port 5678
            // gives --connect 5678.
            return new PythonStartCommand(
                string.Format("\"{0}\" --connect {1} \"{2}\"", locationOfDebugPy, debugConnectionPort, pathOfPythonFileWithoutQuotes)
            );
        }
    }
}
