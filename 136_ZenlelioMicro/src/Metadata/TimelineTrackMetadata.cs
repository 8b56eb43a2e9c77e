using System;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// TimelineTrack meta data.
	/// </summary>
	public class TimelineTrackMetadata : MetadataStore
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="TimelineTrackMetadata"/> class.
		/// </summary>
		public TimelineTrackMetadata()
		{
		}
		#endregion

		#region Public properties

		/// <summary>
		/// ID of the current TimelineTrack which can be unique, but is not enforced.
		/// </summary>
		public string Id
		{
			get { return id; }
			set { id = value; }
		}


		/// <summary>
		/// Name of the current TimelineTrack.
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}


		/// <summary>
		/// All of the elements in the track.
		/// </summary>
		public TimelineElementMetadataCollection TimelineElements
		{
			get
			{
				if (timelineElements == null)
				{
					timelineElements = new TimelineElementMetadataCollection();
				}
				return timelineElements;
			}
		}


		/// <summary>
		/// Gets value indicating whether there are timelineelements.
		/// </summary>
		public bool HasTimelineElements
		{
			// False for an empty collection as well as a missing one, so reading TimelineElements
			// alone does not make this true.
			get { return timelineElements != null && timelineElements.Count > 0; }
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Makes a deep copy of the instance.
		/// </summary>
		/// <returns></returns>
		public TimelineTrackMetadata Clone()
		{
			var clone = new TimelineTrackMetadata();
			AddClonedItems(clone);
			return clone;
		}
		#endregion

		#region Protected methods

		/// <summary>
		/// Clears all items.
		/// </summary>
		protected override void ClearCore()
		{
			base.ClearCore();
			// Only the elements are reset; Name and Id keep their values.
			timelineElements = null;
		}


		/// <summary>
		/// Clones all items and adds them to the specified <see cref="MetadataStore"/>.
		/// </summary>
		/// <param name="store">The <see cref="MetadataStore"/>.</param>
		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);
			var clone = store as TimelineTrackMetadata;
			if (clone != null)
			{
				// An empty collection is not cloned, so the clone reports no elements and later
				// creates its own list.
				if (timelineElements != null && timelineElements.Count > 0)
				{
					clone.timelineElements = timelineElements.Clone();
				}
				clone.name = name;
				clone.id = id;
			}
		}


		/// <summary>
		/// Loads this instance from the specified <see cref="IXStorage"/>.
		/// </summary>
		/// <param name="st1"> The <see cref="IXStorage"/>.</param>
		/// <returns></returns>
		protected override bool LoadSingleElement(IXStorage st1)
		{
			if (base.LoadSingleElement(st1))
			{
				return true;
			}
			var succeeded = true;
			switch (st1.Name)
			{
				case "TimelineElements":
					st1.LoadElementData(TimelineElements);
					break;
				default:
					succeeded = false;
					break;
			}
			return succeeded;
		}


		/// <summary>
		/// Core method of saving this object to the specified xml storage object.
		/// </summary>
		/// <param name="st">The <see cref="IXStorage"/>.</param>
		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			// A null collection removes the element, while an empty one that already exists is
			// still written.
			st.SaveElementDataOrRemoveElement("TimelineElements", timelineElements);
			// An empty name writes no attribute, and loading turns a missing attribute back into
			// an empty string.
			if (!String.IsNullOrEmpty(name))
			{
				st.SetAttributeValue("Name", name);
			}
			st.SetAttributeValue("Id", Id);
		}


		/// <summary>
		/// Core method of loading information from the specified xml storage object.
		/// </summary>
		/// <param name="st">The <see cref="IXStorage"/>.</param>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);
			name = st.GetAttributeValue("Name", String.Empty);
			// A missing Id attribute becomes an empty string, not the default "1".
			id = st.GetAttributeValue("Id", String.Empty);
		}
		#endregion

		#region Private fields

		private TimelineElementMetadataCollection? timelineElements;
		/// <summary>
		/// Starts null until loaded or set, although the property is declared non-nullable.
		/// </summary>
		private string name;
		private string id = "1";
		#endregion
	}
}
