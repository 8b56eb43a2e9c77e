using calnera.scripting.ipc.logging;

namespace calnera.scripting.ipc.preferences
{
	/// <summary>
	/// In calnera Vision4D scripting supports different Python environments; Via preferences you can adjust
	/// which one should be used and which Python EXE to use; a literally path and a setting where later
	/// recommendations to e.g. install a specific package will be shown;
	/// and additionally, how logging should work.
	/// </summary>
	public static class IPCPreferences
	{
		// preference path for scripting
		const string PathScripting = "scripting";

		// preference keys for scripting
		const string KeyPythonEnvironmentType = "pythonenvtype";
		/// <summary>
		/// These keys are stored under the "scripting" node; renaming one loses the value users
		/// already saved.
		/// </summary>
		const string KeyPythonExePath = "pythonexepath";
		const string KeyExtendPythonPythWith = "advancedextendpythonpath";
		const string KeyAllowExternalConnections = "allowexternalconnections";
		const string KeyInternalCallLogging = "debuglogcl";
		static readonly string KeyFileLogLevelForScripts = "fileloglevel";

		// convenience method to get preferences node easily
		static calnera.browser.preferences.IPreferencesNode PrefNode
		{
			// The node is fetched again on each access, so no value is cached in this class.
			get { return Browser.PreferencesService.getBrowserPreferences().getPreferencesNode(PathScripting); }
		}

		public static string PythonEnvironmentType
		{
			get { return PrefNode.getString(KeyPythonEnvironmentType, null); }
			set { PrefNode.setString(KeyPythonEnvironmentType, value); }
		}

		public static string PythonExePath
		{
			get { return PrefNode.getString(KeyPythonExePath, null); }
			set { PrefNode.setString(KeyPythonExePath, value); }
		}

		public static string AdvancedExtendPythonPath
		{
			get { return PrefNode.getString(KeyExtendPythonPythWith, null); }
			set { PrefNode.setString(KeyExtendPythonPythWith, value); }
		}

		public static bool AllowExternalConnections
		{
			// External connections default to allowed when nothing has been stored.
			get { return PrefNode.getBoolean(KeyAllowExternalConnections, true); }
			set { PrefNode.setBoolean(KeyAllowExternalConnections, value); }
		}

		public static bool DebugCallLogging
		{
			get { return PrefNode.getBoolean(KeyInternalCallLogging, false); }
			set { PrefNode.setBoolean(KeyInternalCallLogging, value); }
		}

		public static calnera.browser.ScriptFileLogLevel FileLogLevelForScripts
		{
			get
			{
				// A missing or unknown stored string falls back to StdErrInNonUIMode.
				return ScriptFileLogLevelSerializer.FromString(PrefNode.getString(KeyFileLogLevelForScripts, null))
					.GetValueOrDefault(calnera.browser.ScriptFileLogLevel.StdErrOnlyForNonInteractiveScripts);
			}
			set
			{
				PrefNode.setString(KeyFileLogLevelForScripts, ScriptFileLogLevelSerializer.ToString(value));
			}
		}
	}
}
