using System;

namespace calnera.scripting.ipc.pythonenvironment
{
    /// <summary>
    /// Find cmd.exe on the machine (using machine's environment variables COMSPEC or SystemDirectory)
    /// </summary>
    internal class FindCmdExe
    {
        private static readonly Microsoft.Extensions.Logging.ILogger Log = Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(FindCmdExe));

        /// <summary>
        /// Get fully qualified path to cmd.exe of the machine or just cmd.exe if unsuccessful
        /// </summary>
        public static string GetPathOfCmdExe()
        {
            // System32 is tried first and COMSPEC only after that, so a changed COMSPEC cannot
            // override the system cmd.exe when it exists.
            try
            {
                var t = System.IO.Path.Combine(Environment.SystemDirectory, "cmd.exe");
                if (System.IO.File.Exists(t))
                    return t;
            }
            catch (Exception ex)
            {
                Microsoft.Extensions.Logging.Log4NetCompatibility.Info(Log, "Problem trying to get path of cmd.exe from System32", ex);
            }

            try
            {
                var comspecEnv = Environment.GetEnvironmentVariable("COMSPEC");
                // File.Exists returns false for null, so a missing variable falls through to the
                // bare name.
                if (System.IO.File.Exists(comspecEnv))
                {
                    return comspecEnv;
                }
            }
            catch (Exception ex)
            {
                Microsoft.Extensions.Logging.Log4NetCompatibility.Info(Log, "Problem trying to get path of cmd.exe from COMSPEC", ex);
            }

            // The bare name leaves it to the process start to search the PATH.
            return "cmd.exe";
        }
    }
}
