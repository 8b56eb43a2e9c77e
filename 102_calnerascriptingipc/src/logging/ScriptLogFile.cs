using Microsoft.Extensions.Logging;
using System;
using System.IO;

namespace calnera.scripting.ipc.logging
{
	/// <summary>
	/// Writes the script output log (the "calnera.scripting.scriptoutput" logger of
	/// <see cref="LogScriptOutput"/>) to its file, <see cref="LogScriptOutput.FilePathOfLogFile"/>,
	/// one line an entry.
	/// </summary>
	internal class ScriptLogFile : ILoggerProvider, ILogger
	{
		private const string Category = "calnera.scripting.scriptoutput";

		private static bool added;

		/// <summary>Adds the file to the program's loggers once.</summary>
		public static void AddToLogging()
		{
			if (added)
				return;
			added = true;
			LogManager.GetLoggerFactory().AddProvider(new ScriptLogFile());
		}

		public ILogger CreateLogger(string categoryName)
		{
			return categoryName == Category ? this : Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
		}

		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + logLevel.ToString().ToUpperInvariant() + " " + formatter(state, exception) + Environment.NewLine;
			try
			{
				lock (this)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(LogScriptOutput.FilePathOfLogFile));
					File.AppendAllText(LogScriptOutput.FilePathOfLogFile, line);
				}
			}
			catch (IOException)
			{
				// A log that can't be written loses the line; the script goes on.
			}
		}

		public bool IsEnabled(LogLevel logLevel) => true;

		public IDisposable BeginScope<TState>(TState state) => null;

		public void Dispose()
		{
		}
	}
}
