/*
 * Tracing preference page that hosts the WPF tracing control inside a WinForms ElementHost. The
 * control and its model are built lazily on the first request and reused after that. Apply saves
 * the model, raises the static update event and refreshes legend preferences. Close disposes both
 * and clears them, so the next request builds fresh ones from current defaults.
 */
using System;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

using BrowserControls;

namespace calnera.objectstoreui.traces.preferences
{
	public class TracingPreferencePage : calnera.browser.PreferencePage
	{
		public const string PagePath = "Tracing";

		ElementHost control;
		TracingPreferencesModel model;

		/// <summary>
		/// Static, so subscribers are notified on apply from any page instance. It is raised with
		/// null event args.
		/// </summary>
		public static event EventHandler TracingSettingsUpdated;

		public System.Windows.Forms.Control getPreferencePageControl()
		{
			if (control == null)
			{
				model = new TracingPreferencesModel();

				control = new ElementHost() {
					Child = new TracingControl() { DataContext = model }
				};
				// F1 inside the hosted control opens context help and marks the request handled so
				// it does not bubble further.
				control.HelpRequested += (s, e) => {
					ContextHelpProvider.ShowHelp(4011);
					e.Handled = true;
				};
			}

			return control;
		}

		public string getPreferencePagePath()
		{
			return PagePath;
		}

		public void onPreferencePageApply()
		{
			// After a close, model is null and this save is skipped, but the event and legend
			// update still run.
			model?.SaveSettings();
			
			TracingSettingsUpdated?.Invoke(this, null);
			BrowserUI.LegendsManager.UpdateLegendPreferences();
		}

		public void onPreferencePageClose()
		{
			control?.Dispose();
			control = null;

			model?.Dispose();
			model = null;
		}
	}
}
