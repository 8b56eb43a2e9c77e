using System;

namespace TeltaTec.Scripting.PythonEnvironment
{
    /// <summary>
    /// Which kind of interpreter an IPythonEnvironment points at.
    /// </summary>
    public enum PythonEnvironmentType
    {
        /// <summary>
        /// The python version delivered with the application
        /// </summary>
        BuiltIn,

        /// <summary>
        /// A user-specified path to a python installation
        /// </summary>
        ExternalPython,

        /// <summary>
        /// A user-specified path to a conda environment
        /// </summary>
        CondaEnvironment
    }
    /// <summary>
    /// One selectable Python interpreter. PathLabel is the text shown to users, while Path is what
    /// gets executed or activated.
    /// </summary>
    public interface IPythonEnvironment
	{
		/// <summary>
		/// Gets the type of this environment.
		/// </summary>
		/// <value>
		/// The type.
		/// </value>
		PythonEnvironmentType Type { get; }

		/// <summary>
		/// Gets the path label.
		/// </summary>
		/// <value>
		/// The path label.
		/// </value>
		string PathLabel { get; }

		/// <summary>
		/// Gets the path.
		/// </summary>
		/// <value>
		/// The path.
		/// </value>
		string Path { get; }

        /// <summary>
        /// If true, we want to define the cmdline to run python in isolated mode. The effect of this is that the user's python environment doesn't leak in and, also importantly, the user's working directory is <em>not</em> added to sys.path. (Which would be useful in practice.)
        /// </summary>
        /// <value>
        /// <c>true</c> if isolated; otherwise, <c>false</c>.
        /// </value>
        bool Isolated { get; set; }
	}

    /// <summary>
    /// Creates environments and discovers candidates. Find methods return full paths, and the Conda
    /// path is the environment folder itself.
    /// </summary>
    public interface IPythonEnvironmentFactory
    {
        /// <summary>
        /// Creates a new Python environment using the built-in, OOTB-installed version of Python.
        /// </summary>
        IPythonEnvironment ForBuiltInPython();

        /// <summary>
        /// Creates a new Python environment using the specified, user-provided Python environment.
        /// </summary>
        /// <param name="pathToExeOrCustomBatFile">A path directly to a python.exe file, or a path to a bat file that accepts Python module path args, passes them internally to a direct call to python.ini, and then passes along any output untouched.</param>
        IPythonEnvironment ForExternalPython(string pathToExeOrCustomBatFile);

        /// <summary>
        /// Creates a new Python environment using the specified Anaconda environment.
        /// </summary>
        /// <param name="path">The path of an Anaconda environment (as folder), not being the path of the 'envs' collection folder.</param>
        IPythonEnvironment ForCondaEnvironment(string path);

        /// <summary>
        /// Finds likely candidates for python.exe installations on this machine
        /// </summary>
        /// <returns>An array of strings containing likely directories (as full filenames).</returns>
        string[] FindPythonExePaths();

        /// <summary>
        /// Attempts to find Anaconda environments on this machine. 
        /// These are given as full paths to a single folder, not the folder that contains the env collection.
        /// </summary>
        /// <returns>An array of full directory paths to located Anaconda environments.</returns>
        string[] FindCondaEnvironments();
    }
}
