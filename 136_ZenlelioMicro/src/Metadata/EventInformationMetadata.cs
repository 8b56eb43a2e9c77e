using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Maths core Event Information Data.
	/// </summary>
	public class EventInformationMetadata : MetadataStore
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="EventInformationMetadata"/> class.
		/// </summary>
		public EventInformationMetadata()
		{
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Gets the <see cref="Zenlelio.Micro.Metadata.BleachingEventMetadata"/> for the current <see cref="TimelineElementMetadata"/>.
		/// </summary>
		/// <value>The Bleaching.</value>
		public BleachingEventMetadata Bleaching
		{
			// Reading any event property creates and registers an empty entry if none exists, so
			// the matching Has flag turns true and that event is saved; check the Has property
			// first to only inspect.
			get { return (BleachingEventMetadata)CheckAddEventData(typeof(BleachingEventMetadata)); }
		}


		/// <summary>
		/// Gets a value indicating whether this instance has Bleaching.
		/// </summary>
		/// <value><c>true</c> if this instance has Bleaching; otherwise, <c>false</c>.</value>
		public bool HasBleaching
		{
			get
			{
				// The legacy variant counts too, because the loader can store a legacy object
				// under either key.
				return eventDataDictionary.ContainsKey(typeof(BleachingEventMetadata)) ||
					   eventDataDictionary.ContainsKey(typeof(BleachingEventMetadataLegacy));
			}
		}


		/// <summary>
		/// Gets the <see cref="Zenlelio.Micro.Metadata.UserMarkerEventMetadata"/> for the current <see cref="TimelineElementMetadata"/>.
		/// </summary>
		/// <value>The UserMarker.</value>
		public UserMarkerEventMetadata UserMarker
		{
			get { return (UserMarkerEventMetadata)CheckAddEventData(typeof(UserMarkerEventMetadata)); }
		}


		/// <summary>
		/// Gets a value indicating whether this instance has UserMarker.
		/// </summary>
		/// <value><c>true</c> if this instance has UserMarker; otherwise, <c>false</c>.</value>
		public bool HasUserMarker
		{
			get { return eventDataDictionary.ContainsKey(typeof(UserMarkerEventMetadata)); }
		}


		/// <summary>
		/// Gets the <see cref="Zenlelio.Micro.Metadata.UserSettingEventMetadata"/> for the current <see cref="TimelineElementMetadata"/>.
		/// </summary>
		/// <value>The UserSetting.</value>
		public UserSettingEventMetadata UserSetting
		{
			get { return (UserSettingEventMetadata)CheckAddEventData(typeof(UserSettingEventMetadata)); }
		}


		/// <summary>
		/// Gets a value indicating whether this instance has UserSetting.
		/// </summary>
		/// <value><c>true</c> if this instance has UserSetting; otherwise, <c>false</c>.</value>
		public bool HasUserSetting
		{
			get { return eventDataDictionary.ContainsKey(typeof(UserSettingEventMetadata)); }
		}


		/// <summary>
		/// Gets the <see cref="Zenlelio.Micro.Metadata.IncubationRecordingEventMetadata"/> for the current <see cref="TimelineElementMetadata"/>.
		/// </summary>
		/// <value>The IncubationRecording.</value>
		public IncubationRecordingEventMetadata IncubationRecording
		{
			get { return (IncubationRecordingEventMetadata)CheckAddEventData(typeof(IncubationRecordingEventMetadata)); }
		}


		/// <summary>
		/// Gets a value indicating whether this instance has IncubationRecording.
		/// </summary>
		/// <value><c>true</c> if this instance has IncubationRecording; otherwise, <c>false</c>.</value>
		public bool HasIncubationRecording
		{
			get { return eventDataDictionary.ContainsKey(typeof(IncubationRecordingEventMetadata)); }
		}


		/// <summary>
		/// Gets the <see cref="Zenlelio.Micro.Metadata.LinkamRecordingEventMetadata"/> for the current <see cref="TimelineElementMetadata"/>.
		/// </summary>
		/// <value>The LinkamRecording.</value>
		public LinkamRecordingEventMetadata LinkamRecording
		{
			get { return (LinkamRecordingEventMetadata)CheckAddEventData(typeof(LinkamRecordingEventMetadata)); }
		}


		/// <summary>
		/// Gets a value indicating whether this instance has LinkamRecording.
		/// </summary>
		/// <value><c>true</c> if this instance has LinkamRecording; otherwise, <c>false</c>.</value>
		public bool HasLinkamRecording
		{
			get { return eventDataDictionary.ContainsKey(typeof(LinkamRecordingEventMetadata)); }
		}


		/// <summary>
		/// Gets the <see cref="Zenlelio.Micro.Metadata.FocusActionEventMetadata"/> for the current <see cref="TimelineElementMetadata"/>.
		/// </summary>
		/// <value>The FocusAction.</value>
		public FocusActionEventMetadata FocusAction
		{
			get { return (FocusActionEventMetadata)CheckAddEventData(typeof(FocusActionEventMetadata)); }
		}


		/// <summary>
		/// Gets a value indicating whether this instance has FocusAction.
		/// </summary>
		/// <value><c>true</c> if this instance has FocusAction; otherwise, <c>false</c>.</value>
		public bool HasFocusAction
		{
			get { return eventDataDictionary.ContainsKey(typeof(FocusActionEventMetadata)); }
		}


		/// <summary>
		/// Gets the <see cref="Zenlelio.Micro.Metadata.DigitalInputEventMetadata"/> for the current <see cref="TimelineElementMetadata"/>.
		/// </summary>
		/// <value>The DigitalInput.</value>
		public DigitalInputEventMetadata DigitalInput
		{
			get { return (DigitalInputEventMetadata)CheckAddEventData(typeof(DigitalInputEventMetadata)); }
		}


		/// <summary>
		/// Gets a value indicating whether this instance has DigitalInput.
		/// </summary>
		/// <value><c>true</c> if this instance has DigitalInput; otherwise, <c>false</c>.</value>
		public bool HasDigitalInput
		{
			get { return eventDataDictionary.ContainsKey(typeof(DigitalInputEventMetadata)); }
		}


		/// <summary>
		/// Gets the <see cref="Zenlelio.Micro.Metadata.ExecutionInformationEventMetadata"/> for the current <see cref="TimelineElementMetadata"/>.
		/// </summary>
		/// <value>The ExecutionInformation.</value>
		public ExecutionInformationEventMetadata ExecutionInformation
		{
			get { return (ExecutionInformationEventMetadata)CheckAddEventData(typeof(ExecutionInformationEventMetadata)); }
		}


		/// <summary>
		/// Gets a value indicating whether this instance has ExecutionInformation.
		/// </summary>
		/// <value><c>true</c> if this instance has ExecutionInformation; otherwise, <c>false</c>.</value>
		public bool HasExecutionInformation
		{
			get { return eventDataDictionary.ContainsKey(typeof(ExecutionInformationEventMetadata)); }
		}


		/// <summary>
		/// Gets the <see cref="SetIntervalEventMetadata"/> for the current <see cref="TimelineElementMetadata"/>.
		/// </summary>
		/// <value>The SetInterval.</value>
		public SetIntervalEventMetadata SetInterval
		{
			get { return (SetIntervalEventMetadata)CheckAddEventData(typeof(SetIntervalEventMetadata)); }
		}


		/// <summary>
		/// Gets a value indicating whether this instance has SetInterval.
		/// </summary>
		/// <value><c>true</c> if this instance has SetInterval; otherwise, <c>false</c>.</value>
		public bool HasSetInterval
		{
			get { return eventDataDictionary.ContainsKey(typeof(SetIntervalEventMetadata)); }
		}


		/// <summary>
		/// Gets the <see cref="ImmersionEventMetadata"/> for the current <see cref="TimelineElementMetadata"/>.
		/// </summary>
		/// <value>The Immersion.</value>
		public ImmersionEventMetadata Immersion
		{
			get { return (ImmersionEventMetadata)CheckAddEventData(typeof(ImmersionEventMetadata)); }
		}


		/// <summary>
		/// Gets a value indicating whether this instance has Immersion.
		/// </summary>
		/// <value><c>true</c> if this instance has Immersion; otherwise, <c>false</c>.</value>
		public bool HasImmersion
		{
			get { return eventDataDictionary.ContainsKey(typeof(ImmersionEventMetadata)); }
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Returns all instances of event metadata data of the type contained in this instance.
		/// </summary>
		/// <returns>A list of all instances of event metadata data of the type contained in this instance.</returns>
		public List<EventMetadataBase> GetAllEventData()
		{
			// Holds only event types that were read through their properties or loaded, in the
			// dictionary's own order.
			return eventDataDictionary.Values.ToList();
		}


		/// <summary>
		/// Makes a copy of the instance.
		/// </summary>
		/// <returns></returns>
		public EventInformationMetadata Clone()
		{
			var clone = new EventInformationMetadata();
			AddClonedItems(clone);
			return clone;
		}


		/// <summary>
		/// Clears all items.
		/// </summary>
		protected override void ClearCore()
		{
			base.ClearCore();
			eventDataDictionary.Clear();
		}


		/// <summary>
		/// Clones all items and adds them to the specified <see cref="MetadataStore"/>.
		/// </summary>
		/// <param name="store">The <see cref="MetadataStore"/>.</param>
		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);
			var clone = store as EventInformationMetadata;
			if (clone != null)
			{
				foreach (var key in eventDataDictionary.Keys)
				{
					// Each event is cloned as its own type, so changing an event on one instance
					// leaves the other unchanged.
					clone.eventDataDictionary.Add(key, (EventMetadataBase)eventDataDictionary[key].Clone());
				}
			}
		}

		#endregion

		#region Private methods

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
				case "Bleaching":
					// "BleachWithLaser" data is put into a legacy object registered under the
					// current type key, so the Bleaching getter below finds it and returns it
					// through the base type.
					if (st1.GetElementValue("Type", String.Empty) == "BleachWithLaser")
					{
						eventDataDictionary[typeof(BleachingEventMetadata)] = new BleachingEventMetadataLegacy();
					}
					// The getter runs after the legacy substitution on purpose; calling it first
					// would create a plain BleachingEventMetadata instead.
					st1.LoadElementData(Bleaching);
					break;
				case "UserMarker":
					st1.LoadElementData(UserMarker);
					break;
				case "UserSetting":
					st1.LoadElementData(UserSetting);
					break;
				case "IncubationRecording":
					st1.LoadElementData(IncubationRecording);
					break;
				case "LinkamRecording":
					st1.LoadElementData(LinkamRecording);
					break;
				case "FocusAction":
					st1.LoadElementData(FocusAction);
					break;
				case "DigitalInput":
					st1.LoadElementData(DigitalInput);
					break;
				case "ExecutionInformation":
					st1.LoadElementData(ExecutionInformation);
					break;
				case "SetInterval":
					st1.LoadElementData(SetInterval);
					break;
				case "Immersion":
					st1.LoadElementData(Immersion);
					break;
				// Unknown names return false so the caller can treat them as unhandled.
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
			foreach (var eventObject in eventDataDictionary.Values)
			{
				// Each event is written under its own EventName; a null event removes that element
				// instead.
				st.SaveElementDataOrRemoveElement(eventObject.EventName, eventObject);
			}
		}
		#endregion

		#region Private fields

		private EventMetadataBase CheckAddEventData(Type eventDataType)
		{
			if (!eventDataDictionary.ContainsKey(eventDataType))
			{
				// The type must have a parameterless constructor and derive from
				// EventMetadataBase, or the creation or the cast fails.
				eventDataDictionary.Add(eventDataType, (EventMetadataBase)Activator.CreateInstance(eventDataType));
			}
			return eventDataDictionary[eventDataType];
		}


		/// <summary>
		/// At most one event object per type; the key is the requested type, not always the
		/// object's runtime type.
		/// </summary>
		private readonly Dictionary<Type, EventMetadataBase> eventDataDictionary = new Dictionary<Type, EventMetadataBase>();
		#endregion
	}
}
