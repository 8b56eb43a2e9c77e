/*
 * Base class for repository profiles: it holds the Guid, display alias and download directory and
 * raises PropertyChanged when any of them changes. The constructor normalizes loaded or given
 * values: a missing Guid gets a new one, a missing or nonexistent download directory falls back to
 * a "calneraDownloads" folder under AppData, and an empty alias becomes "New Server". Subclasses
 * decide how Persist and Invalidate store and remove the profile.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using calnera.browser.preferences;
using Microsoft.Extensions.Logging;

namespace calnera.browser.galratra
{
	public abstract class RepositoryPreferences : INotifyPropertyChanged
	{
		private static readonly ILogger Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private string      alias;
		private string      downloadDirectory;
		private string      guid;

		/// <summary>
		/// The node's values pass through the same normalizing constructor as values given
		/// directly.
		/// </summary>
		public RepositoryPreferences(IPreferencesNode node)
			: this(GetGuid(node), GetAlias(node), GetDownloadDirectory(node))
		{
		}

		public RepositoryPreferences(string alias, string downloadDirectory)
			: this(System.Guid.NewGuid().ToString(), alias, downloadDirectory)
		{
		}

		protected RepositoryPreferences(string guid, string alias, string downloadDirectory)
		{
			Alias = alias;
			DownloadDirectory = downloadDirectory;
			// A stored Guid is kept as it is, so a profile reloaded from its node keeps the same
			// identity.
			if (string.IsNullOrEmpty(guid))
				Guid = System.Guid.NewGuid().ToString();
			else
				Guid = guid;
			
			// A null directory also takes this path, because Directory.Exists returns false for
			// null.
			if (DownloadDirectory == string.Empty || !Directory.Exists(DownloadDirectory))
			{
				Logger.Warn($"the specified Directory {DownloadDirectory} does not exist. Falling back to AppData.");
				try
				{
					DownloadDirectory = Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
						"calneraDownloads");
					// If creating the folder fails, the error is only logged and DownloadDirectory
					// keeps the fallback path anyway.
					Directory.CreateDirectory(DownloadDirectory);
				}
				catch (Exception ex)
				{
					Logger.ErrorFormat("Error while accessing " + DownloadDirectory, ex);
				}
			}

			// Only an empty alias is replaced; a null alias stays null.
			if (Alias == string.Empty)
				Alias = "New Server";
		}

		public string Guid
		{
			get { return guid; }
			set
			{
				guid = value;
				OnPropertyChanged();
			}
		}

		public string Alias
		{
			get { return alias; }
			set
			{
				alias = value;
				OnPropertyChanged();
				// DisplayText just mirrors Alias, so bindings to it need this second notification
				// to refresh.
				OnPropertyChanged(nameof(DisplayText));
			}
		}

		public string DownloadDirectory
		{
			get { return downloadDirectory; }
			set
			{
				downloadDirectory = value;
				OnPropertyChanged();
			}
		}

		public string DisplayText
		{
			get { return Alias; }
		}

		public abstract void Persist();

		public abstract void Invalidate();

		public override string ToString()
		{
			return DisplayText;
		}

		protected static string GetGuid(IPreferencesNode node)
		{
			return node.getString("Guid", string.Empty);
		}

		protected static string GetAlias(IPreferencesNode node)
		{
			return node.getString("Alias", string.Empty);
		}

		protected static string GetDownloadDirectory(IPreferencesNode node)
		{
			return node.getString("DownloadDirectory", string.Empty);
		}

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
