using System;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// TimelineElement meta data.
	/// </summary>
	public class TimelineElementMetadata : MetadataStore
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="TimelineElementMetadata"/> class.
		/// </summary>
		public TimelineElementMetadata()
		{
		}
		#endregion

		#region Public properties

		/// <summary>
		/// ID of the current TimelineElement which can be unique, but is not enforced.
		/// </summary>
		public string Id
		{
			get { return id; }
			set { id = value; }
		}


		/// <summary>
		/// Start time for the given TimelineElement.
		/// </summary>
		public DateTime Time
		{
			// With no stored time this returns the current clock time, so the value differs
			// between reads; set Time explicitly when it must be stable.
			get { return GetValue("Time", DateTime.Now); }
			set { SetValue("Time", value); }
		}

		/// <summary>
		/// End time for the given TimelineElement.
		/// </summary>
		public DateTime EndTime
		{
			get
			{
				// A NaN duration makes the element an instant, ending at its start.
				if (double.IsNaN(Duration)) return Time;
				// Seconds are converted to ticks and rounded, so 1.5 s gives 15,000,000 ticks;
				// checked arithmetic throws on overflow rather than wrapping.
				long ticks = checked((long) Math.Round(Duration * TimeSpan.TicksPerSecond));
				return Time + new TimeSpan(ticks);
			}
		}


		/// <summary>
		/// Start time of an element in seconds.
		/// </summary>
		[Obsolete("Use Time instead.")]
		public double Start
		{
			get { return GetValue("Start", double.NaN); }
			set { SetValue("Start", value); }
		}


		/// <summary>
		/// Duration of an element in seconds.
		/// </summary>
		public double Duration
		{
			get { return GetValue("Duration", double.NaN); }
			set { SetValue("Duration", value); }
		}


		/// <summary>
		/// Gets the <see cref="SubsetBounds"/> for this instance.
		/// </summary>
		/// <value>The bounds.</value>
		public SubsetBounds Bounds
		{
			get
			{
				// Reading Bounds creates an empty instance, so HasBounds is true afterwards and
				// the bounds get saved.
				if (bounds == null)
				{
					bounds = new SubsetBounds();
				}
				return bounds;
			}
		}


		/// <summary>
		/// Gets a value indicating whether this instance has bounds.
		/// </summary>
		/// <value><c>true</c> if this instance has bounds; otherwise, <c>false</c>.</value>
		public bool HasBounds
		{
			get { return bounds != null; }
		}


		/// <summary>
		/// Gets or sets the trigger for this instance of <see cref="TimelineElementMetadata"/>.
		/// </summary>
		/// <value>The trigger.</value>
		public string Trigger
		{
			get { return GetValue("Trigger", String.Empty); }
			set { SetValue("Trigger", value); }
		}


		/// <summary>
		/// Gets or sets a value indicating whether annotations are enabled for this <see cref="TimelineElementMetadata"/>.
		/// </summary>
		/// <value>A value indicating whether annotations are enabled for this <see cref="TimelineElementMetadata"/>.</value>
		public bool? IsEnabledForAnnotations { get; set; }


		/// <summary>
		/// Gets the <see cref="EventInformationMetadata"/> for this instance of <see cref="TimelineElementMetadata"/>.
		/// </summary>
		/// <value>The event information.</value>
		public EventInformationMetadata EventInformation
		{
			get
			{
				// Reading EventInformation creates it on demand, so HasEventInformation becomes
				// true and the element gets saved.
				if (eventInformation == null)
				{
					eventInformation = new EventInformationMetadata();
				}
				return eventInformation;
			}
		}


		/// <summary>
		/// Gets a value indicating whether this instance has event information.
		/// </summary>
		/// <value><c>true</c> if this instance has event information; otherwise, <c>false</c>.</value>
		public bool HasEventInformation
		{
			get { return eventInformation != null; }
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Makes a deep copy of the instance.
		/// </summary>
		/// <returns></returns>
		public TimelineElementMetadata Clone()
		{
			var clone = new TimelineElementMetadata();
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
			// Only event information and bounds are reset here; Id and IsEnabledForAnnotations
			// keep their values.
			eventInformation = null;
			bounds = null;
		}


		/// <summary>
		/// Clones all items and adds them to the specified <see cref="MetadataStore"/>.
		/// </summary>
		/// <param name="store">The <see cref="MetadataStore"/>.</param>
		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);
			var clone = store as TimelineElementMetadata;
			if (clone != null)
			{
				if (eventInformation != null)
				{
					// Event information and bounds are cloned only when present, so a clone does
					// not gain empty objects.
					clone.eventInformation = eventInformation.Clone();
				}
				if (bounds != null)
				{
					clone.bounds = bounds.Clone();
				}

				clone.id = id;
				clone.IsEnabledForAnnotations = IsEnabledForAnnotations;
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
				case "EventInformation":
					st1.LoadElementData(EventInformation);
					break;
				case "Bounds":
					st1.LoadElementData(Bounds);
					break;
				case "IsEnabledForAnnotations":
					// If the value cannot be read, the element counts as enabled.
					IsEnabledForAnnotations = st1.GetValue(true);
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
			// A null member removes its element, so nothing stale is left when the storage is
			// reused.
			st.SaveElementDataOrRemoveElement("EventInformation", eventInformation);
			st.SaveElementDataOrRemoveElement("Bounds", bounds);
			st.SetAttributeValue("Id", Id);
			if (IsEnabledForAnnotations.HasValue)
			{
				// Null means not specified; the element is then omitted rather than written as
				// false.
				st.SetElementValue("IsEnabledForAnnotations", IsEnabledForAnnotations);
			}
		}


		/// <summary>
		/// Core method of loading information from the specified xml storage object.
		/// </summary>
		/// <param name="st">The <see cref="IXStorage"/>.</param>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);
			// A missing Id attribute loads as an empty string, not as the constructor default "1".
			id = st.GetAttributeValue("Id", String.Empty);
		}
		#endregion

		#region Private fields

		private SubsetBounds? bounds;
		private EventInformationMetadata? eventInformation;
		private string id = "1";
		#endregion
	}
}
