using System;
using System.ComponentModel;

using calnera.analysis.core;
using calnera.analysis.impl;

namespace calnera.analysisui.settings
{
	/// <summary>
	/// Raises CacheInvalidated when a change upstream of the operation, or an input RoI change on
	/// the pipeline's selection operation, makes cached output stale.
	/// </summary>
	public class OperationCacheStateValidator : IDisposable
	{
		private Pipeline m_pipeline;
		private SelectionOperation m_selection;
		private Operation m_operation;
		private string m_scopeId;

		public bool AlwaysInvalidateOnInputRoIChanges { get; set; } = false;

		public event EventHandler CacheInvalidated;

		public OperationCacheStateValidator(Operation operation)
		{
			m_operation = operation;
			m_pipeline = operation?.Pipeline;
			if (m_pipeline != null)
			{
				m_pipeline.ActiveOperationChanged += OnActiveOperationChanged;

				// Without a selection operation, only active-operation changes are tracked.
				m_selection = m_pipeline.GetSelectionOperation();
				if (m_selection != null)
				{
					// keep track of the imageSetId of the selection to avoid wrong output cache invalidations
					m_scopeId = m_selection.ImageSetId;

					m_selection.PropertyChanged += InputRoIChanged;
				}
			}
		}

		public void Dispose()
		{
			if (m_selection != null)
			{
				m_selection.PropertyChanged -= InputRoIChanged;
				m_selection = null;
			}

			if (m_pipeline != null)
			{
				m_pipeline.ActiveOperationChanged -= OnActiveOperationChanged;
				m_pipeline = null;
			}
		}

		private void OnActiveOperationChanged(object sender, EventArgs e)
		{
			// The event is ignored when the active index is at or after this operation's adapter,
			// since only earlier changes affect its cache.
			var operationIndex = m_pipeline.ActiveOperationIndex;
			var adapterIndex = m_pipeline.IndexOf(m_operation.Adapter);

			// Changing InputRoI will change the ActiveOperation up to the first node *after* the selection
			// nodes *after* the selection operation should only be invalidated by StateChangedEvent 
			if (operationIndex >= adapterIndex)
				return;

			CacheInvalidated?.Invoke(this, EventArgs.Empty);
		}

		private void InputRoIChanged(object sender, PropertyChangedEventArgs e)
		{
			// Returns early only when every condition holds. Any CropToBounds change, active
			// cropping, a scope switch, or the override flag raises the event.
			if (e.PropertyName != nameof(SelectionOperation.CropToBounds)
				&& !m_selection.CropToBounds // any changes in the InputRoI are irrelevant if nothing will change the output of the selection
				&& m_selection.Settings.ImageSetId == m_scopeId // cache is invalidated if the input scope has changed
				&& !AlwaysInvalidateOnInputRoIChanges
				)
				return;

			CacheInvalidated?.Invoke(this, EventArgs.Empty);

			// Updated after raising, so a scope change triggers exactly one invalidation.
			m_scopeId = m_selection.ImageSetId; // update current scope id if selection has changed
		}
	}
}
