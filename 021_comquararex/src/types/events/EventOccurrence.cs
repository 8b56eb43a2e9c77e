/*
 * Represents one event occurrence: the descriptor fields from EventDescriptor plus a timestamp and
 * an InfoTable of event data. A static five-field data shape describes an occurrence as a table
 * row, getPayload builds a row whose keys match that shape, and getPayloadAsInfoTable and
 * PendingEvents.toInfoTable put such rows into tables. createGenericServiceDefinition describes
 * the same fields, except the event data, as service parameters.
 */
using System;
using com.quararex.common.utils;
using com.quararex.metadata;
using com.quararex.types.primitives;
using com.quararex.types.collections;

namespace com.quararex.types.events
{
	public class EventOccurrence : EventDescriptor
	{
		/// <summary>
		/// Built once by the static constructor and shared by every instance and by every caller of
		/// getDataShape.
		/// </summary>
		private static DataShapeDefinition dataShape;
		
		static EventOccurrence()
		{
			dataShape = new DataShapeDefinition();
			dataShape.getFields().addFieldDefinition(new FieldDefinition("eventName", BaseTypes.STRING));
			dataShape.getFields().addFieldDefinition(new FieldDefinition("eventTime", BaseTypes.DATETIME));
			dataShape.getFields().addFieldDefinition(new FieldDefinition("source", BaseTypes.STRING));
			dataShape.getFields().addFieldDefinition(new FieldDefinition("sourceProperty", BaseTypes.STRING));
			dataShape.getFields().addFieldDefinition(new FieldDefinition("eventData", BaseTypes.INFOTABLE));
		}

		private DateTime _eventTime;
		private InfoTable _data;
		
		public EventOccurrence()
		{
		}
		
		/// <summary>
		/// Null source or property keep the empty defaults; fields are set directly, which works
		/// because a new instance has no cached descriptors yet. data must not be null, since
		/// toInfoTable is called on it.
		/// </summary>
		public EventOccurrence(String eventName, String source, String sourceProperty, DateTime eventTime, ValueCollection data)
		{
			_eventName = eventName;
			if(source!=null)
			{
					_source = source;
			}
			if(sourceProperty!=null)
			{
					_sourceProperty = sourceProperty;
			}			
			_eventTime = eventTime;
			_data = data.toInfoTable();
		}
		
		/// <summary>
		/// Source and property stay empty, so both descriptors reduce to the event name.
		/// </summary>
		public EventOccurrence(String eventName, DateTime eventTime, ValueCollection data)
		{
			_eventName = eventName;
			_eventTime = eventTime;
			_data = data.toInfoTable();

		}
		
		public void setEventTime(DateTime value)
		{
			_eventTime = value;
		}
		
		public DateTime getEventTime()
		{
			return _eventTime;
		}
		
		public void setEventData(InfoTable value)
		{
			_data = value;
		}
		
		public InfoTable getEventData()
		{
			return _data;
		}
		
		public static ServiceDefinition createGenericServiceDefinition()
		{
			ServiceDefinition sd = new ServiceDefinition();
			sd.getParameters().addFieldDefinition(new FieldDefinition("eventName", "Event name", BaseTypes.STRING));
			sd.getParameters().addFieldDefinition(new FieldDefinition("eventTime", "Event timestamp", BaseTypes.DATETIME));
			sd.getParameters().addFieldDefinition(new FieldDefinition("source", "Source thing name", BaseTypes.STRING));
			sd.getParameters().addFieldDefinition(new FieldDefinition("sourceProperty", "Source Property (for data change events)", BaseTypes.STRING));
			return sd;
		}
		
		/// <summary>
		/// Copies through the setters; event data is passed through InfoTable.Clone rather than
		/// assigned directly, and a null table leaves the clone's data null.
		/// </summary>
		public EventOccurrence clone()
		{
			EventOccurrence clone = new EventOccurrence();
			clone.setEventName(this.getEventName());
			clone.setEventTime(getEventTime());
			clone.setSource(getSource());
			clone.setSourceProperty(getSourceProperty());
			
			if(getEventData()!=null)
			{
				clone.setEventData((InfoTable)getEventData().Clone());
			}
			return clone;
		}		

        /// <summary>
        /// Returns the shared static instance, so changes to it affect every later payload table.
        /// </summary>
        public static DataShapeDefinition getDataShape()
        {
            return dataShape;
        }


        /**
         * Creates a single row info table of the event occurrence based on the EventOccurrence datashape
         * @return
         */
		public InfoTable getPayloadAsInfoTable()
		{
            InfoTable payload = new InfoTable();
            payload.setDataShape(getDataShape());

            //convert to row format.
            payload.addRow(this.getPayload());
            return payload;
        }

        /**
         * Creates a value collection of the event occurrence based on the EventOccurrence datashape
         * @return
         */
		public ValueCollection getPayload()
		{
            // Keys match the data shape's field names; a null event data table is wrapped as is.
            ValueCollection row = new ValueCollection();
            row.Add("eventName", new StringPrimitive(this._eventName));
            row.Add("eventTime", new DatetimePrimitive(this._eventTime));
            row.Add("source", new StringPrimitive(this._source));
            row.Add("sourceProperty", new StringPrimitive(this._sourceProperty));
            row.Add("eventData", new InfoTablePrimitive(this._data));
		    return row;
		}
	}
}
