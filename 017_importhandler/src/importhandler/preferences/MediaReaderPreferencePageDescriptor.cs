/*
 * Preference page that hosts a WPF media-reader list inside a Windows Forms ElementHost and saves
 * which readers the user switched off. The page, its view model and the host are created on first
 * request and reused after that. Closing drops the page and host, so the next request builds both
 * again with a fresh view model. Applying turns the inactive readers into an ignore list, gives it
 * to the media handler registry and stores it in preferences.
 */
namespace importhandler.preferences
{
    using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Resources;
	using System.Windows.Forms;
	using System.Windows.Forms.Integration;
	using calnera.browser.importexport;

    using static calnera.browser.importexport.ImportExportCore;
    using BrowserControls;

    internal class MediaReaderPreferencePageDescriptor : calnera.browser.PreferencePage
	{
        private MediaReaderPreferencePage m_control = null;
        private MediaReaderListViewModel m_viewModel = null;
        private ElementHost m_host = null;
        public String getPreferencePagePath()
		{
			return "Media Reader";
		}
		
		public Control getPreferencePageControl()
		{
            if (m_control == null)
            {
                m_viewModel = new MediaReaderListViewModel();

                m_control = new MediaReaderPreferencePage();
                m_control.DataContext = m_viewModel;

                // Init is called only after the model has been set as the page's DataContext.
                m_viewModel.Init();
            }

            if (m_host == null)
            {
                m_host = new ElementHost();
                m_host.Dock = DockStyle.Fill;
                m_host.Child = m_control;

                // F1 on the host opens context help and marks the event handled.
                m_host.HelpRequested += (object sender, HelpEventArgs args) =>
                {
                    ContextHelpProvider.ShowHelp(4016);
                    args.Handled = true;
                };
			}

			return m_host;
		}
	
		public void onPreferencePageClose()
		{
			m_control = null;
			m_host = null;
		}

		public void onPreferencePageApply()
		{
            // Until the registry job has filled the list there is no selection to store.
            if (m_viewModel == null || m_viewModel.IsLoading)
                return;

            // Readers whose Active flag is false form the ignore list; with three readers and one
            // switched off, the list holds that one id.
            var ignoreList = new List<string>(m_viewModel.MediaReader
                .Where(x => !x.Active)
                .Select(x => x.ReaderId));

            MediaHandlerRegistry.SetIgnoreList(ignoreList);

            var preferenceNode = calnera.Browser.PreferencesService.getPreferencesRootNode("com.calnera.browser.importexport");
            // Storing the same list under this key keeps the choice for later sessions, alongside
            // the registry update above.
            preferenceNode.setStringArray("mhrreaderignorelist", ignoreList.ToArray());
        }
	}
}
