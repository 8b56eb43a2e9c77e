using System;
using System.Windows.Forms;
using calnera.ImageAbstraction;
using calnera.browser.runtime;


namespace calnera.shareui.dialogs;

/// <summary>
/// Types of first start permissions
/// </summary>
public enum LicenseSelectionMode
{
	/// <summary>
	/// In NormalStart one licence is found and one Product.
	/// The License must be activated at the end of first start.
	/// </summary>
	NormalStart,


	/// <summary>
	/// In Firststart no licence is found or Licences with Product
	/// </summary>
	FirstStart,


	/// <summary>
	/// In SwitchLicence no Product is found, but somes Licences are. On Licence has to be selected.
	/// </summary>
	SwitchLicense
}


/// <summary>
/// Splashscreen dialog interface
/// </summary>
public interface IStartupWindow
{
	/// <summary>
	/// Splashscreen Status porgressbar monitor
	/// </summary>
	IProgressMonitor ProgressMonitor { get; }

	/// <summary>
	/// Splashscreen Initialize
	/// </summary>
	void Initialize(IProduct product);

	/// <summary>
	/// SplashScreen show
	/// </summary>
	void Show();

	/// <summary>
	/// SplashScreen Close
	/// </summary>
	void Close();

	/// <summary>
	/// ShellEnv invoke
	/// </summary>
	void Invoke(Action startupAction);

	/// <summary>
	/// Splashscreen form
	/// </summary>
#pragma warning disable CA1716
	Form Form { get; }
#pragma warning restore CA1716
}
