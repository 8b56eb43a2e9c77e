/*
 * Extends ObservableCollection so that property changes of its items surface through one
 * collection-level ItemPropertyChanged event. Items are subscribed when the collection is built
 * from a sequence and when change notifications report new items. They are unsubscribed when
 * notifications report old items or when the collection is cleared. BlockItemPropertyEvents
 * suppresses forwarding without touching any subscription.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace calnera.analysis.ui.wpf.collections
{
	public class ObservablePropertyChangeCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
	{
		public bool BlockItemPropertyEvents { get; set; }

		public event PropertyChangedEventHandler ItemPropertyChanged;

		#region "BaseCollection overrides"

		public ObservablePropertyChangeCollection() : base()
		{
		}

		public ObservablePropertyChangeCollection(IEnumerable<T> collection) : base(collection)
		{
			foreach (T item in Items)
			{
				SubscribeToItemPropertyChanged(item);
			}
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnCollectionChanged(e);

			// Items added or replaced are subscribed and removed ones unsubscribed. A Reset has no
			// OldItems, so items removed by Clear are unsubscribed in ClearItems.
			if (e.NewItems != null)
			{
				foreach (T item in e.NewItems)
				{
					SubscribeToItemPropertyChanged(item);
				}
			}

			if (e.OldItems != null)
			{
				foreach (T item in e.OldItems)
				{
					UnsubscribeFromItemPropertyChanged(item);
				}
			}
		}

		protected override void ClearItems()
		{
			// Checked before unsubscribing, so a Clear that the reentrancy check rejects throws
			// before any item has lost its handler.
			CheckReentrancy();
			foreach (T item in Items)
			{
				UnsubscribeFromItemPropertyChanged(item);
			}

			base.ClearItems();
		}

		#endregion

		private void SubscribeToItemPropertyChanged(T item)
		{
			item.PropertyChanged += OnItemPropertyChanged;
		}

		private void UnsubscribeFromItemPropertyChanged(T item)
		{
			item.PropertyChanged -= OnItemPropertyChanged;
		}

		private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (BlockItemPropertyEvents)
			{
				return;
			}

			// property of item changed - raise event
			ItemPropertyChanged?.Invoke(sender, e);
		}

		/// <summary>
		/// Raises ItemPropertyChanged with the collection as sender and a null property name, so
		/// the change is not tied to one item or property.
		/// </summary>
		public void OnItemPropertyChanged()
		{
			if (BlockItemPropertyEvents)
			{
				return;
			}

			// property of item changed - raise event
			ItemPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
		}
	}
}
