/*
 * Holds the tag list for a filter dialog over an ObjectDataModel. LoadItems fills a new list from
 * the model's source and leaves this object's state untouched, so callers pass its result to
 * AssignItems. AssignItems marks each tag selected if its name is among the model's selection
 * tags, then swaps in the list and raises PropertyChanged for Items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using calnera.ImageAbstraction;
using calnera.objectstoreui.data;
using System.Windows.Forms;

namespace calnera.objectstoreui.dialog {
	class FilterSettingsViewModel : INotifyPropertyChanged {
		ObjectDataModel m_dataModel;

		List<TagReference> m_tagList = new List<TagReference> ();

		bool m_showOnlySelected;

		public FilterSettingsViewModel(ObjectDataModel dataModel) {
			m_dataModel = dataModel;

			m_tagList = new List<TagReference>();

			this.Order = TagFilterOrders.Count;
		}

		public List<TagReference> Items {
			get {
				return m_tagList;
			}
		}

		public TagFilterOrders Order { get; set; }

		public ObjectDataModel DataModel {
			get {
				return m_dataModel;
			}
		}

		public bool ShowOnlySelected {
			get {
				return m_showOnlySelected;
			}
			set {
				if (m_showOnlySelected != value) {
					m_showOnlySelected = value;
					// Raised only when the value actually changes, so setting the current value
					// again sends no notification.
					this.OnPropertyChanged ("ShowOnlySelected");
				}
			}
		}

		public ObjectSource Source {
			get {
				return m_dataModel.Source;
			}
		}

		public List<TagReference> LoadItems(IProgressMonitor monitor) {
			List<TagReference> tagList = new List<TagReference>();

			m_dataModel.Source.LoadTags (tagList, monitor);
			
			return tagList;
		}

		public void AssignItems(List<TagReference> tagList) {
			// A null tag array counts as empty, so every item ends up unselected.
			String[] selectedTags = m_dataModel.Selection.Tags ?? new String[0];
			foreach (TagReference item in tagList) {
				// Exact, case-sensitive name match; a tag listed twice in the selection changes
				// nothing.
				item.Selected = selectedTags.Any(str => str == item.TagName );
			}

			// The caller's list is stored as is, not copied, so later changes to it show through
			// Items.
			m_tagList = tagList;
			this.OnPropertyChanged ("Items");
		}


		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged ([CallerMemberName] String propertyName = "") {
			this.PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
		}
	}
}
