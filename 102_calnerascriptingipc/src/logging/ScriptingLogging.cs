/*
 * Decides for each script run whether its output goes to the scripting log and under which session
 * number, and converts the log-level setting to and from its stored string form. StartSession
 * filters by level and by where the script was started, returning null when nothing is to be
 * logged. The returned Session always writes stderr, and writes stdout and the done message only
 * at the StdOutAndStdErr level.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading;

namespace calnera.scripting.ipc.logging
{
	public static class LogScriptOutput
	{
		private static readonly ILogger Log = LogManager.GetLogger("calnera.scripting.scriptoutput");

		/// <summary>
		/// Shared across threads; Interlocked.Increment gives each session a distinct id, starting
		/// at 1.
		/// </summary>
		private static int sessionId;

		public static string FilePathOfLogFile => Path.Combine(Browser.LocationService.DataPath, "scripting.log");

		/// <summary>
		/// For scripts only; we take some log level and decide if we log via scripting log configuration.
		/// If we don't log to file then we don't "create"
		/// a session at all and return null.
		/// </summary>
		public static Session StartSession(string fileName, calnera.browser.ScriptStartedFrom startedFrom,
			calnera.browser.ScriptFileLogLevel logLevel)
		{
			// does the user want any file logging at all?
			if (logLevel == calnera.browser.ScriptFileLogLevel.None)
			{
				return null;
			}
			// is is only stderr and started from UI?
			if (logLevel == calnera.browser.ScriptFileLogLevel.StdErrOnlyForNonInteractiveScripts)
			{
				// At this level, scripts started from the command line or an analysis operation
				// are logged, while scripts from the run-script menu or the editor get no session;
				// any other source is logged as an error and also gets none.
				switch (startedFrom)
				{
					case calnera.browser.ScriptStartedFrom.CommandLine:
					case calnera.browser.ScriptStartedFrom.AnalysisOperation:
						// these "are the UI"
						break;
					case calnera.browser.ScriptStartedFrom.RunScriptMenu:
					case calnera.browser.ScriptStartedFrom.ScriptEditor:
						// in that case, there is no log
						return null;
					default:
						Log4NetCompatibility.Error(LogManager.GetLogger(typeof(LogScriptOutput)), "unknown source: " + startedFrom.ToString());
						return null;
				}
			}

			int newSessionId = Interlocked.Increment(ref sessionId);
			// StdErrOnly and the non-interactive level still get a session, but one that logs
			// stderr only.
			bool logStdOut = logLevel == calnera.browser.ScriptFileLogLevel.StdOutAndStdErr;
			if (logStdOut)
			{
				Log4NetCompatibility.InfoFormat(Log, "[{0}] Starting: {1}", newSessionId, fileName);
			}

			return new Session(newSessionId, logStdOut);
		}

		public class Session
		{
			int SessionId { get; }
			bool WithStdOut { get; }

			public Session(int newSessionId, bool withStdOut)
			{
				this.SessionId = newSessionId;
				this.WithStdOut = withStdOut;
			}

			public void AddStdErr(string lineOrLines)
			{
				// Always written at error level with trailing whitespace trimmed; each entry
				// carries the session id in brackets, e.g. "[3] STDERR:...".
				Log4NetCompatibility.ErrorFormat(Log, "[{0}] STDERR:{1}", SessionId, lineOrLines.TrimEnd());
			}

			public void AddStdOut(string lineOrLines)
			{
				if (WithStdOut)
				{
					Log4NetCompatibility.InfoFormat(Log, "[{0}] STDOUT:{1}", SessionId, lineOrLines.TrimEnd());
				}
			}

			public void ScriptDone(calnera.browser.ScriptRunResult result)
			{
				if (WithStdOut)
				{
					Log4NetCompatibility.InfoFormat(Log, "[{0}] Done. {1}", SessionId, result.Message);
				}
			}
		}
	}

	public static class ScriptFileLogLevelSerializer
	{
		public static string ToString(calnera.browser.ScriptFileLogLevel level)
		{
			switch (level)
			{
				case calnera.browser.ScriptFileLogLevel.None:
					return "none";
				case calnera.browser.ScriptFileLogLevel.StdErrOnlyForNonInteractiveScripts:
					return "stderr_nonui";
				case calnera.browser.ScriptFileLogLevel.StdErrOnly:
					return "stderr";
				case calnera.browser.ScriptFileLogLevel.StdOutAndStdErr:
					return "stdout";
				default:
					// An unknown enum value throws instead of being stored as text that FromString
					// could not read back.
					throw new ArgumentException("unknown level " + level.ToString());
			}

		}

		/// <summary>
		/// Inverse of ToString; any unrecognised string, including null, gives null, so callers can
		/// choose a default.
		/// </summary>
		public static calnera.browser.ScriptFileLogLevel? FromString(string s)
		{
			switch (s)
			{
				case "none":
					return calnera.browser.ScriptFileLogLevel.None;
				case "stderr_nonui":
					return calnera.browser.ScriptFileLogLevel.StdErrOnlyForNonInteractiveScripts;
				case "stderr":
					return calnera.browser.ScriptFileLogLevel.StdErrOnly;
				case "stdout":
					return calnera.browser.ScriptFileLogLevel.StdOutAndStdErr;
				default:
					return null;
			}
		}
	}

}
