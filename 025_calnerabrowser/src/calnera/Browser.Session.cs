using System;
using System.IO;

namespace calnera
{
    public static partial class Browser
    {
        private static readonly object s_lastSessionLock = new object();
        private static SessionInfo s_lastSession;

        /// <summary>
        /// The program's previous run. Its marker file is written when first asked for and removed
        /// when the program shuts down, so a marker still there means the previous run did not end
        /// through the program's shutdown.
        /// </summary>
        public static SessionInfo LastSession
        {
            get
            {
                lock (s_lastSessionLock)
                {
                    if (s_lastSession == null)
                        s_lastSession = SessionInfo.Begin(Path.Combine(LocationService?.DataPath ?? Path.GetTempPath(), "session.running"));
                    return s_lastSession;
                }
            }
        }

        /// <summary>How the program's previous run ended.</summary>
        public sealed class SessionInfo
        {
            private readonly string m_markerFile;

            private SessionInfo(string markerFile, bool failed)
            {
                m_markerFile = markerFile;
                Failed = failed;
            }

            /// <summary>True when the previous run did not end through the program's shutdown.</summary>
            public bool Failed { get; }

            internal static SessionInfo Begin(string markerFile)
            {
                bool failed = File.Exists(markerFile);
                var session = new SessionInfo(markerFile, failed);
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(markerFile));
                    File.WriteAllText(markerFile, DateTime.UtcNow.ToString("O"));
                    Shutdown += session.OnShutdown;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // Without a marker the next run can't tell; it sees this run as ended well.
                }
                return session;
            }

            private void OnShutdown(object sender, EventArgs e)
            {
                Shutdown -= OnShutdown;
                try
                {
                    File.Delete(m_markerFile);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
