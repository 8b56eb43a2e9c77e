/*
 * Holds the style items shown in the edit-styles dialog, built from the site's StyleRules in
 * Order, and tracks which item is current. Changes to the list, to the current item's
 * EffectiveStyle or to the site's tags re-run validation and error tracking. They also refresh the
 * live preview, which is pushed to the site as the whole list, or null when preview is off.
 * ReloadStyles rebuilds the list whenever StyleRules change and tries to keep the same item
 * selected. ApplyChanges hands the list back to the site.
 */
using calnera.objectstore;
using calnera.objectstore.styles;
using static calnera.BrowserUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.objectstoreui.wpf.dialogs
{
	internal class StyleDialogModel : PropertyChangedModel
	{
		private readonly IObjectStyleSite m_site;

		private bool m_preview;

		private bool m_hasError;

		private ObjectStyleModel m_currentItem;

		private ObservableCollection<ObjectStyleModel> m_items;

		/// <summary>
		/// A counter rather than a flag: while it is above zero UpdatePreview does nothing, so
		/// ReloadStyles can swap the items and the selection without pushing previews of the steps
		/// in between.
		/// </summary>
		private int m_suspendUpdatePreview;

		public ICommand RemoveCommand { get; }

		public ICommand ResetCommand { get; }

		public ICommand ApplyChangesCommand { get; }

		public bool Preview
		{
			get
			{
				return m_preview;
			}
			set
			{
				if (m_preview != value)
				{
					m_preview = value;
					OnPropertyChanged("Preview");
					UpdatePreview();
				}
			}
		}

		public ObjectStyleModel CurrentItem
		{
			get
			{
				return m_currentItem;
			}
			set
			{
				// Only the current item is subscribed and has SaveLatestValues on. The old item is
				// unhooked first, so its later edits no longer drive preview or error updates.
				if (m_currentItem != value)
				{
					if (m_currentItem != null)
					{
						m_currentItem.PropertyChanged -= OnCurrentItem_PropertyChanged;
						m_currentItem.DynamicColor.SaveLatestValues = false;
					}
					m_currentItem = value;
					if (m_currentItem != null)
					{
						m_currentItem.PropertyChanged += OnCurrentItem_PropertyChanged;
						m_currentItem.DynamicColor.SaveLatestValues = true;
					}
					OnPropertyChanged("CurrentItem");
				}
			}
		}

		public ObservableCollection<ObjectStyleModel> Items
		{
			get
			{
				return m_items;
			}
			// Moves the CollectionChanged subscription to the new collection. Replacing the whole
			// list raises no CollectionChanged, so preview and error state are updated here
			// directly.
			private set
			{
				if (m_items != value)
				{
					if (m_items != null)
					{
						m_items.CollectionChanged -= OnItems_CollectionChanged;
					}
					m_items = value;
					if (m_items != null)
					{
						m_items.CollectionChanged += OnItems_CollectionChanged;
					}
					OnPropertyChanged("Items");
					UpdatePreview();
					UpdateHasError();
				}
			}
		}

		public bool HasError => m_hasError;

		public IObjectStyleSite Site => m_site;

		public StyleDialogModel()
			: this((IObjectStyleSite)null)
		{
		}

		public StyleDialogModel(IObjectStyleSite site)
		{
			m_site = site;
			RemoveCommand = new RelayCommand(Remove_Execute, Remove_CanExecute);
			ResetCommand = new RelayCommand(Reset_Execute, Reset_CanExecute);
			ApplyChangesCommand = new RelayCommand(ApplyChanges_Execute);
			ReloadStyles();
			if (m_site != null)
			{
				m_site.PropertyChanged += OnSite_PropertyChanged;
				m_site.PreviewDisabled += OnSite_PreviewDisabled;
			}
		}

		private void OnCurrentItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
			// Renaming a selection-mode item can create or clear a duplicate name, so the
			// duplicate flags are recomputed.
			case "Name":
			{
				ObjectStyleModel objectStyleModel = sender as ObjectStyleModel;
				if (objectStyleModel != null && objectStyleModel.TagModel.TagMode == TagMode.Selection)
				{
					ValidateSelectionModeItems();
				}
				break;
			}
			case "EffectiveStyle":
				UpdatePreview();
				break;
			case "HasError":
				UpdateHasError();
				break;
			}
		}

		private void OnItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ValidateSelectionModeItems();
			UpdateHasError();
			UpdatePreview();
		}

		private void OnSite_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			string propertyName = e.PropertyName;
			// StyleRules changes rebuild the whole list; AvailableTags changes only revalidate the
			// existing items; any other property is ignored.
			if (!(propertyName == "StyleRules"))
			{
				if (propertyName != "AvailableTags")
				{
					return;
				}
			}
			else
			{
				ReloadStyles();
				return;
			}
			foreach (ObjectStyleModel item in Items)
			{
				item.Validate();
			}
			UpdateHasError();
			UpdatePreview();
		}

		private void OnSite_PreviewDisabled(object sender, EventArgs e)
		{
			Preview = false;
		}

		private bool Remove_CanExecute(object parameter)
		{
			return parameter is ObjectStyleModel;
		}

		private void Remove_Execute(object parameter)
		{
			// A null or non-style parameter removes the current item instead; removing an item
			// that is not in the list does nothing.
			ObjectStyleModel objectStyleModel = parameter as ObjectStyleModel;
			if (objectStyleModel != null)
			{
				Items.Remove(objectStyleModel);
			}
			else
			{
				Items.Remove(CurrentItem);
			}
		}

		private bool Reset_CanExecute(object parameter)
		{
			return Items.Count > 0;
		}

		private void Reset_Execute(object parameter)
		{
			// If any global item exists, the list is replaced by one fresh global item from the
			// factory, and that item becomes current; otherwise every item is removed.
			ObjectStyleModel objectStyleModel = this.m_items.FirstOrDefault((ObjectStyleModel x) => x.IsGlobal);
			if (objectStyleModel != null)
			{
				objectStyleModel = ObjectStyleModelFactory.CreateGlobal(this.m_site);
				Items = new ObservableCollection<ObjectStyleModel>
				{
					objectStyleModel
				};
				CurrentItem = Items.FirstOrDefault();
			}
			else
			{
				Items.Clear();
			}
		}

		private void ApplyChanges_Execute(object parameter)
		{
			m_site.ApplyChanged(Items);
		}

		private string CreateUniqueStyleTag(ObjectStyleModel item)
		{
			int num = 1;
			string text = "Style 1";
			ICollection<string> collection = m_site.AvailableTags ?? new List<string>();
			ICollection<string> list = (from x in Items.Where((ObjectStyleModel x) => x != item && x.TagModel.TagMode == TagMode.Selection)
				select x.TagModel.EffectiveTagName).ToList();
			while (collection.Contains(text) || list.Contains(text))
			{
				text = $"Style {++num}";
			}
			return text;
		}

		private void UpdateHasError()
		{
			// True when any item reports an error; the event fires only when this value flips.
			bool flag = m_items != null && m_items.Any((ObjectStyleModel x) => x.HasError);
			if (m_hasError != flag)
			{
				m_hasError = flag;
				OnPropertyChanged("HasError");
			}
		}

		private void UpdatePreview()
		{
			if (m_suspendUpdatePreview == 0)
			{
				m_site.UpdatePreview(Preview ? Items : null);
			}
		}

		private void ReloadStyles()
		{
			m_suspendUpdatePreview++;
			string selectionName = null;
			ISet<string> selectionProperties = null;
			// The current item's effective tag name and its style property names are kept so that
			// a matching item can be found after the rebuild.
			ObjectStyleModel objectStyleModel = m_currentItem;
			if (objectStyleModel != null)
			{
				selectionName = objectStyleModel.TagModel.EffectiveTagName;
				selectionProperties = new SortedSet<string>(((JObjectBasedData)objectStyleModel.EffectiveStyle).GetPropertyNames());
			}
			IOrderedEnumerable<ObjectStyleModel> collection = from x in from styleRule in m_site.StyleRules
					select ObjectStyleModelFactory.Create(styleRule, m_site)
				orderby x.Order
				select x;
			Items = new ObservableCollection<ObjectStyleModel>(collection);
			CurrentItem = null;
			// The old selection is not in the rebuilt list, so it is cleared before this restore
			// runs.
			if (m_currentItem == null && selectionName != null && selectionProperties != null)
			{
				CurrentItem = m_items.FirstOrDefault(delegate(ObjectStyleModel x)
				{
					string b = x.TagModel.EffectiveTagName;
					// An item matches when its tag name is equal and its style has at least every
					// property the old one had, e.g. old {color} matches new {color, size} but not
					// {size}.
					return selectionName == b && selectionProperties.IsSubsetOf(((JObjectBasedData)x.EffectiveStyle).GetPropertyNames());
				});
			}
			// Without a match, the last item (highest Order) becomes current; an empty list leaves
			// it null.
			if (m_currentItem == null && m_items.Count > 0)
			{
				CurrentItem = m_items.Last();
			}
			m_suspendUpdatePreview--;
			UpdatePreview();
		}

		private void ValidateSelectionModeItems()
		{
			// Selection-mode items are grouped by effective tag name; every member of a group with
			// two or more items is flagged as a duplicate, and single items are cleared. Items in
			// other modes keep whatever flag they had.
			foreach (IGrouping<string, ObjectStyleModel> group in from x in Items
				where x.TagModel.TagMode == TagMode.Selection
				group x by x.TagModel.EffectiveTagName)
			{
				bool hasDuplicateName = group.Count() > 1;
				foreach (ObjectStyleModel item in group)
				{
					item.TagModel.HasDuplicateName = hasDuplicateName;
				}
			}
		}
	}
}
