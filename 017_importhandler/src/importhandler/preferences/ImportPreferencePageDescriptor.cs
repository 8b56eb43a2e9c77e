using calnera.browser;
using calnera.browser.importexport;
using System.Windows.Forms;

namespace importhandler.preferences
{
    internal class ImportPreferencePageDescriptor : PreferencePage
	{
		/// <summary>
		/// Control for the import options.
		/// </summary>
		private ImportPreferencePage m_control;

		/// <summary>
		/// Gets the path in the preference tree.
		/// </summary>
		/// <returns>The path in the preference tree.</returns>
		public string getPreferencePagePath()
		{
			return "New Files & Import";
		}

		/// <summary>
		/// Get the control for the page.
		/// </summary>
		/// <returns>The control for the page.</returns>
		public Control getPreferencePageControl()
		{
			// One control is reused while the page is open, and it is loaded with the stored
			// values each time it is requested.
			if (m_control == null)
				m_control = new ImportPreferencePage();

			m_control.IgnoreChannelSettingsOption = Preferences.IgnoreChannelSettings;
			m_control.DisableBlendingOption = Preferences.AlwaysDisableBlending;
			m_control.UseGZIP = Preferences.UseGZIP;
			// Auto save and restore points are kept in the browser settings, while the other
			// options are kept in the import Preferences.
			var settings = calnera.Browser.BrowserSettings;
			m_control.AutoSave = settings.SaveAfterAcquisition;
			m_control.RestorePoints = settings.SnapshotAfterAcquisition;
			return m_control;
		}

		/// <summary>
		/// Page is closed.
		/// </summary>
		public void onPreferencePageClose()
		{
			// Dropping the control makes the next open build a fresh page, and makes a later apply
			// do nothing.
			m_control = null;
		}

		/// <summary>
		/// Page is to be applied.
		/// </summary>
		public void onPreferencePageApply()
		{
			// An apply with no open page changes nothing.
			if (m_control == null)
				return;

			Preferences.IgnoreChannelSettings = m_control.IgnoreChannelSettingsOption;
			Preferences.AlwaysDisableBlending = m_control.DisableBlendingOption;
			Preferences.UseGZIP = m_control.UseGZIP;
			calnera.Browser.BrowserSettings.SaveAfterAcquisition = m_control.AutoSave;
			calnera.Browser.BrowserSettings.SnapshotAfterAcquisition = m_control.RestorePoints;
		}
	}
}
