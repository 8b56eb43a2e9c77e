/*
 * A list of PropertyValue updates for one property, capped at a maximum size and guarded by its
 * own _lock. New values go to the end and push out the oldest once the cap is reached.
 * replaceInQueue puts earlier values back at the front, but only into free space. The toInfoTable
 * methods turn each entry into a row, and toInfoTableWithEmpty also empties the list.
 */
using System;
using System.Collections.Generic;

namespace com.quararex.types.properties.collections
{
    public class PropertyValueList : List<PropertyValue>
    {
        protected readonly int _maximumQueueSize;
        // lock to be enforced on list objects
        private readonly object _lock = new object();

        private PropertyValueList()
        {
        }

        public PropertyValueList(uint maxItemsCount)
        {
            // Convert.ToInt32 throws OverflowException for a cap above int.MaxValue.
            _maximumQueueSize = Convert.ToInt32(maxItemsCount);
        }

        /// <summary>
        /// Callers must hold _lock. Example with a cap of 3: [a,b,c] plus d becomes [b,c,d]. With a
        /// cap of 0 the first value is still added and each later one replaces it, so at most one
        /// value is kept.
        /// </summary>
        protected void addToQueue(PropertyValue value)
        {
            if (this.Count >= _maximumQueueSize)
            {
                if (this.Count > 0)
                {
                    this.RemoveAt(0);
                }
            }
            this.Add(value);
        }

        /// <summary>
        /// Inserts the argument's last values first, at index 0, so they end up at the front in
        /// their original order. Only as many as free space allows are inserted, and the oldest
        /// extras are dropped. Example: a cap of 5 holding [x,y,z] with values [p,q,r] leaves room
        /// for 2, inserting r then q, for [q,r,x,y,z].
        /// </summary>
        public void replaceInQueue(PropertyValueList values)
        {
            lock (_lock)
            {
                int numberThatCanFitinQueue = _maximumQueueSize - this.Count;
                if (numberThatCanFitinQueue < 0)
                {
                    numberThatCanFitinQueue = 0;
                }
                int numberToReplace = values.Count;
                int numToForceFitInQueue = numberToReplace;
                if (numberToReplace > numberThatCanFitinQueue)
                {
                    numToForceFitInQueue = numberThatCanFitinQueue;
                }
                // Go through the ones that will fit in the queue without knocking items off
                int j = numberToReplace;
                for (int i = 0; i < numToForceFitInQueue; i++)
                {
                    j--;
                    this.Insert(0, values[j]);
                }
            }
        }

        public void queuePropertyValue(PropertyValue value)
        {
            lock (_lock)
            {
                addToQueue(value);
            }
        }

        /// <summary>
        /// When values are present, the list is replaced only if the new value's time is later than
        /// the first entry's; an equal or earlier time is ignored.
        /// </summary>
        public void setPropertyValue(PropertyValue value)
        {
            lock (_lock)
            {
                if (this.Count > 0)
                {
                    if (this[0].getVTQ().getTime() < value.getVTQ().getTime())
                    {
                        this.Clear();
                        addToQueue(value);
                    }
                }
                else
                {
                    addToQueue(value);
                }
            }
        }

        public void clearPropertyValues()
        {
            lock (_lock)
            {
                this.Clear();
            }
        }

        public int getPropertyValueCount()
        {
            return this.Count;
        }

        /// <summary>
        /// Reading and clearing under one lock stops a value queued by another thread from being
        /// cleared without being read.
        /// </summary>
        public void toInfoTableWithEmpty(InfoTable it)
        {
            lock (_lock)
            {
                foreach (PropertyValue propValue in this)
                {
                    it.addRow(propValue.toValueCollection());
                }
                this.Clear();
            }
        }

        public void toInfoTable(InfoTable it)
        {
            lock (_lock)
            {
                foreach (PropertyValue propValue in this)
                {
                    it.addRow(propValue.toValueCollection());
                }
            }
        }
    }
}
