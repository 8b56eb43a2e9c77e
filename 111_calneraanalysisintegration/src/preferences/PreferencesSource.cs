/*
 * Binds a preferences model to a preferences node in both directions. Model sync requests, or a
 * property change event naming no property, trigger Save, and node changes trigger Load. A shared
 * counter lets only the outermost of nested calls run, so a Save whose writes raise a node change
 * does not reload the model mid-save.
 */
using System;
using System.ComponentModel;
using System.Threading;
using calnera.browser.preferences;

namespace calnera.analysis.integration.preferences
{
	internal abstract class PreferencesSource<T> : IDisposable where T : class, new()
	{
		private int m_suspendUpdate;
		private bool m_disposed;
		protected readonly IPreferencesNode m_preferenceNode;
		protected readonly T m_value;
		public T Value => m_value;

		protected PreferencesSource(IPreferencesNode node, T value = null)
		{
			m_value = value ?? new T();

			m_preferenceNode = node;

			// Migrate runs before Load so the getters already see migrated keys.
			Migrate();
			Load(); // load preferences into the settings provider.
			Save(); // ensure that no unnecessary overrides are marked as available.

			if (m_value is ISyncedPreferences syncedPreferences)
			{
				syncedPreferences.SyncRequested += OnSyncRequested;
			}
			else if (m_value is INotifyPropertyChanged propertyChanged)
			{
				propertyChanged.PropertyChanged += OnSyncWithPropertyChanged;
			}

			m_preferenceNode.Changed += OnPreferenceNodeChanged;
		}

		protected virtual void Migrate() { }

		private void OnSyncRequested(object sender, EventArgs e)
		{
			WithReEntryGuard(Save);
		}

		private void OnSyncWithPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (string.IsNullOrEmpty(e.PropertyName))
			{
				WithReEntryGuard(Save); // If all properties change.
			}
		}

		private void OnPreferenceNodeChanged(object sender, PreferencesNodeChangedEventArgs e)
		{
			WithReEntryGuard(Load);
		}

		private void WithReEntryGuard(Action action)
		{
			// For example, Save raises the counter to 1 and runs; if a node write inside it raises
			// Changed, that handler lifts the counter to 2, skips Load, and drops it back to 1.
			// Exceptions from the action are swallowed.
			if (Interlocked.Increment(ref m_suspendUpdate) == 1)
			{
				try
				{
					action();
				}
				catch { }
			}
			Interlocked.Decrement(ref m_suspendUpdate);
		}

		protected abstract void Load();

		protected abstract void Save();

		#region IDisposable

		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					// Handlers are removed before the final Save so its node writes do not trigger
					// Load, and m_disposed keeps a second Dispose from saving again.
					if (m_value is ISyncedPreferences syncedPreferences)
					{
						syncedPreferences.SyncRequested -= OnSyncRequested;
					}
					else if (m_value is INotifyPropertyChanged propertyChanged)
					{
						propertyChanged.PropertyChanged -= OnSyncWithPropertyChanged;
					}
					m_preferenceNode.Changed -= OnPreferenceNodeChanged;

					Save(); // Save any unsaved changes before disposing
				}

				m_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
