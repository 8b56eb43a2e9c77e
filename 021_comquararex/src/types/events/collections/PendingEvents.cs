/*
 * Keeps a bounded, oldest-first queue of event occurrences guarded by a private lock. addEvent
 * drops the oldest entry when full, drainPendingEvents hands back a copy and empties the queue in
 * one locked step, and replaceEvents puts events back at the front. Only the methods that take
 * _lock are synchronized; addToQueue expects its caller to hold it.
 */
using System;
using System.Collections.Generic;
using com.quararex.metadata;

namespace com.quararex.types.events.collections
{
	public class PendingEvents : List<EventOccurrence>
	{
		private Object _lock = new Object();
		protected int _maximumQueueSize = DEFAULT_MAXIMUM_QUEUE_SIZE;

		public static readonly int DEFAULT_MAXIMUM_QUEUE_SIZE = 500;
		
		public PendingEvents()
			: base()
		{
		}

		public PendingEvents(PendingEvents events)
			: base(events)
		{
		}
		
		public int getMaximumQueueSize()
		{
			return _maximumQueueSize;
		}
		
		public void setMaximumQueueSize(int value)
		{
			_maximumQueueSize = value;
		}
		
		protected void addToQueue(EventOccurrence value)
		{
			// At the limit, for example 500 of 500, the oldest entry is removed first so the count
			// stays 500.
			if (this.Count >= _maximumQueueSize)
			{
				this.RemoveAt(0);
			}
			this.Add(value);
		}

		public void replaceEvents(PendingEvents values)
		{
			lock(_lock)
			{
				// Example: limit 500, 495 queued, 10 returned: 5 fit, and values[5] to values[9]
				// go in ahead of the queue in their original order while the older five are
				// dropped. If the queue is already over the limit nothing is inserted.
				int availableSpace = _maximumQueueSize - this.Count;
				int valuesToInsert = values.Count;
				
				int insertLimit=valuesToInsert;
				
				if(valuesToInsert > availableSpace)
				{
					insertLimit = availableSpace;
				}
				//insert that many values at the start of the queue to keep it in FIFO order
				int i = valuesToInsert;
				for(int j=0;j<insertLimit;j++)
				{
					i--;
					this.Insert(0, values[i]);
				}
			}
		}
		
		public void addEvent(EventOccurrence value)
		{
			lock(_lock)
			{
				addToQueue(value);
			}
		}
		
		public void clearEvents()
		{
			lock(_lock)
			{
				this.Clear();
			}
		}
		
		public int getEventCount()
		{
		    lock (_lock)
		    {
		        return this.Count;
		    }
		}
		
		public PendingEvents drainPendingEvents()
		{
			PendingEvents pendingEvents =null;

			lock(_lock)
			{
				// Copying and clearing under one lock means no event added concurrently is lost
				// between the two steps.
				pendingEvents = new PendingEvents(this);
				this.Clear();
			}
			
			if(pendingEvents==null)
			{
				pendingEvents = new PendingEvents();
			}
			
			return pendingEvents;
		}

		
		private static DataShapeDefinition dataShape = new DataShapeDefinition();

		public InfoTable toInfoTable()
		{
		    InfoTable eventTable = new InfoTable();
            eventTable.setDataShape(EventOccurrence.getDataShape());

		    //convert to row format.
		    foreach (EventOccurrence evtOcc in this)
		    {
		        eventTable.addRow(evtOcc.getPayload());


            }

		    return eventTable;
		}
	}
}
