namespace calnera.vision.launcher;

/// <summary>
/// Interface for all Launchers for <see cref="IProgram"/>s.
/// </summary>
public interface ILauncher
{
	#region Methods

	/// <summary>
	/// Starts the program which was passed to this launcher.
	/// </summary>
	void Startup(StartupEventArgs e);

	/// <summary>
	/// Closes the program which was passed to this launcher.
	/// </summary>
	void Shutdown();

	#endregion Methods
}
