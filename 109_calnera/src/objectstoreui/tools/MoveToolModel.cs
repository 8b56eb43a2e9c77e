/*
 * Holds the state MoveTool shares with its options bar and raises PropertyChanged for it.
 * ProxyFigures is created lazily, and adding to or removing from it raises "ProxyFigures" through
 * CollectionChanged.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace calnera.objectstoreui.tools
{
	class MoveToolModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Reset to 1 whenever PickedObjects is assigned; raised by one per copy.
		/// </summary>
		public int CopyCounter;

        public bool UseAnalysisStore;

        public List<long> SelectedObjects
		{
			get => m_selectedObjects;
			// Notifies on every assignment, even of the same list.
			set
			{
				m_selectedObjects = value;

				OnPropertyChanged("SelectedObjects");
			}
		}

		public List<long> PickedObjects
		{
			get => m_pickedObjects;
			set
			{
				m_pickedObjects = value;
				CopyCounter = 1;

				OnPropertyChanged("PickedObjects");
			}
		}
		private List<long> m_selectedObjects;

		private List<long> m_pickedObjects;


		public bool IsDirty
		{
			get => m_dirty;
			set
			{
				if (m_dirty != value)
				{
					m_dirty = value;

					OnPropertyChanged("IsDirty");
				}
			}
		}
		private bool m_dirty;


		public ICollection<DragProxyFigure> ProxyFigures
		{
			// The lazy creation does not notify; only the setter and later collection changes do.
			get
			{
				if (m_figures == null)
				{
					setFigures(new ObservableCollection<DragProxyFigure>());
				}

				return (m_figures);
			}
			set
			{
				if (m_figures != value)
				{
					// The given figures are copied into a new collection, so later changes to the
					// caller's collection are not observed.
					setFigures(value != null ? new ObservableCollection<DragProxyFigure>(value) : null);

					OnPropertyChanged("ProxyFigures");
				}
			}
		}
		private ObservableCollection<DragProxyFigure> m_figures;


		public uint WorkingPlane
		{
			get;
			// 'internal' is for preventing UI elements from calling setter
			internal set;
		}


		private void setFigures(ObservableCollection<DragProxyFigure> figures)
		{
			if (m_figures != null)
			{
				m_figures.CollectionChanged -= OnPlaneFiguresChanged;
			}

			m_figures = figures;

			if (m_figures != null)
			{
				m_figures.CollectionChanged += OnPlaneFiguresChanged;
			}
		}

		private void OnPlaneFiguresChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			OnPropertyChanged("ProxyFigures");
		}


		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
