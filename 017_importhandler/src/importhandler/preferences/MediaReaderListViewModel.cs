/*
 * Builds a bindable list of media readers for a preference view. Init marks the model as loading
 * and schedules a background job that initializes the registry, with a UI progress provider
 * attached. When the job finishes, the list is filled on the UI thread with every reader in the
 * registry, its content types and its enabled flag, and loading is cleared. Each completed run
 * appends items rather than replacing them, so Init should run once per model.
 */
using calnera.browser;
using calnera.browser.importexport;
using calnera.browser.jobs;
using calnera.MediaHandler;
using System.Collections.ObjectModel;
using System.Linq;
using Vision.Wpf.Controls;

namespace importhandler.preferences
{
	internal class MediaReaderListItem
	{
		private IMediaReaderFactory m_reader;
		private System.Collections.Generic.IList<ContentType> m_contentTypes;
		public string Name => m_reader.Name;
		/// <summary>
		/// Splits each content type's semicolon-separated extensions, trims them and drops empty
		/// entries, e.g. "*.tif; *.tiff;" and "*.png" give "*.tif; *.tiff; *.png".
		/// </summary>
		public string Extensions => string.Join("; ", m_contentTypes
			.SelectMany(ct => ct.Extensions.Split(';')).Select(ext => ext.Trim()).Where(ext => !string.IsNullOrEmpty(ext)));
		public bool Active { get; set; }
		public string ReaderId => m_reader.Id;

		public MediaReaderListItem(IMediaReaderFactory reader, System.Collections.Generic.IList<ContentType> contentTypes, bool factoryEnabled)
		{
			m_reader = reader;
			m_contentTypes = contentTypes;
			Active = factoryEnabled;
		}
	}

	internal class MediaReaderListViewModel : PropertyChangedModel
	{
		public ObservableCollection<MediaReaderListItem> MediaReader { get; } = new ObservableCollection<MediaReaderListItem>();

		private bool m_isLoading;
		public bool IsLoading
		{
			get { return m_isLoading; }
			set
			{
				// PropertyChanged is raised only on a real change, so bindings are not refreshed
				// needlessly.
				if (m_isLoading != value)
				{
					m_isLoading = value;
					OnPropertyChanged(nameof(IsLoading));
				}
			}
		}

		public void Init()
		{
			IsLoading = true;
			var job = new InitMediaHandlerRegistryJob();
			job.JobFinished += OnJobFinished;

			// Register a job progress provider that shows the task name and progress.
			var provider = new UIProgressProvider();
			calnera.Browser.JobManager.registerProgressProvider(provider, job);

			calnera.Browser.JobManager.schedule(job);
		}

		private void OnJobFinished(Job job)
		{
			calnera.BrowserUI.RunUI(() =>
			{
				var registry = ImportExportCore.MediaHandlerRegistry;
				foreach (var reader in registry.GetAllReaders())
				{
					var content_types = registry.GetAllContentTypes(reader);
					var listItem = new MediaReaderListItem(reader, content_types, reader.IsEnabled);
					MediaReader.Add(listItem);
				}
				IsLoading = false;
			});
		}
	}
}
