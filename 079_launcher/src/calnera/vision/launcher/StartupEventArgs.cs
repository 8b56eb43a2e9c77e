using System;

namespace calnera.vision.launcher;

/// <summary>
/// Nothing sets defaults, so both plug-in arrays and Settings may be null.
/// </summary>
public class StartupEventArgs : EventArgs
{
	/// <summary>Indicates, if the launcher can start the program.</summary>
	public Boolean CanStart { get; set; }

	/// <summary>List of enabled plug-ins.</summary>
	public String[] EnabledPlugins
	{
		get;
		set;
	}

	/// <summary>List of disabled plug-ins.</summary>
	public String[] DisabledPlugins
	{
		get;
		set;
	}

	/// <summary>Settings</summary>
	public String Settings { get; set; }
}
