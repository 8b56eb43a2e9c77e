/*
 * Render settings preference page that builds its control on first request, forwards Apply to it
 * while it exists, and disposes and forgets it on close so a later request builds a new one.
 */
namespace calnera.eveviewer.preferences {
	using calnera.browser;

	class EveRenderSettingsPreferencesPage : PreferencePage {
		EveRenderSettingsPreferencesControl m_control;

		public System.Windows.Forms.Control getPreferencePageControl() {
			if (m_control == null)
				m_control = new EveRenderSettingsPreferencesControl();

			return m_control;
		}

		public string getPreferencePagePath() {
			return "Viewers/4D Viewer/Render Settings";
		}

		public void onPreferencePageApply() {
			if (m_control != null)
				m_control.OnApply();
		}

		public void onPreferencePageClose() {
			if (m_control != null) {
				m_control.Dispose();
				m_control = null;
			}
		}
	}
}
