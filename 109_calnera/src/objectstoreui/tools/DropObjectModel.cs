/*
 * Observable settings for placing objects: a mode, a list of 3D points and two tag arrays. Each
 * setter raises PropertyChanged only when its value changes. The point list is copied into an
 * owned ObservableCollection, and edits to that collection are forwarded as Points changes.
 * TagsToAddAsString exposes the extra tags as one comma-separated string for editing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using calnera.objectstore;
using calnera.objectstore.geometry;


namespace calnera.objectstoreui.tools
{
	internal class DropObjectModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler? PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private DropObjectMode m_mode;

		public DropObjectMode Mode
		{
			get
			{
				return m_mode;
			}
			set
			{
				if (m_mode != value)
				{
					m_mode = value;
					OnPropertyChanged(nameof(Mode));
				}
			}
		}

		private ObservableCollection<Point3D>? m_pointList;
		public ICollection<Point3D> Points
		{
			get
			{
				if (m_pointList == null)
				{
					// The collection is created on first read, so Points never returns null even
					// after being set to null; this lazy creation raises no change event.
					setPoints(new ObservableCollection<Point3D>());
				}

				return m_pointList;
			}
			set
			{
				if (m_pointList != value)
				{
					// The incoming collection is copied, so later edits to the caller's list are
					// not seen. For the same reason, the reference check above passes for any
					// value except the collection this getter returned.
					setPoints(value != null ? new 
						ObservableCollection<Point3D>(value) 
						: null);

					OnPropertyChanged(nameof(Points));
				}
			}
		}

		/// <summary>
		/// The handler is moved from the old collection to the new one, so a replaced list no
		/// longer raises Points events.
		/// </summary>
		private void setPoints(ObservableCollection<Point3D>? points)
		{
			if (m_pointList != null)
			{
				m_pointList.CollectionChanged -= OnPointListChanged;
			}
			m_pointList = points;
			if (m_pointList != null)
			{
				m_pointList.CollectionChanged += OnPointListChanged;
			}
		}

		private void OnPointListChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			OnPropertyChanged(nameof(Points));
		}

		private string[]? m_tagsAvailable;
		public string[]? TagsAvailable
		{
			get { return m_tagsAvailable; }
			set
			{
				// A null on either side counts as a change, so setting null over null still raises
				// an event; otherwise the contents are compared element by element.
				if (m_tagsAvailable == null || value == null || !m_tagsAvailable.AsSpan().SequenceEqual(value))
				{
					m_tagsAvailable = value;

					OnPropertyChanged(nameof(TagsAvailable));
				}
			}
		}

		private string[]? m_tags;
		public string[]? TagsToAdd
		{
			get { return m_tags; }
			set
			{
				if (m_tags == null || value == null || !m_tags.AsSpan().SequenceEqual(value))
				{
					m_tags = value;

					OnPropertyChanged(nameof(TagsToAdd));
				}
			}
		}

		public string TagsToAddAsString
		{
			get
			{
				if (m_tags == null)
				{
					return string.Empty;
				}

				// Example: { "a", "b" } reads as "a, b", which the setter parses back into the
				// same array.
				return string.Join(", ", m_tags);
			}
			set
			{
				// Empty or blank text clears the tags to null rather than to an empty array.
				if (string.IsNullOrWhiteSpace(value))
				{
					TagsToAdd = null;
				}
				else
				{
					// Blank entries between commas survive the split and are dropped after
					// trimming, so "a, ,b" gives "a" and "b".
					var split = value.Split(',', System.StringSplitOptions.RemoveEmptyEntries);

					for (int i = 0; i < split.Length; i++)
					{
						split[i] = split[i].Trim();
					}

					TagsToAdd = Array.FindAll(split, t => t.Length > 0);
				}
			}
		}
	}
}
