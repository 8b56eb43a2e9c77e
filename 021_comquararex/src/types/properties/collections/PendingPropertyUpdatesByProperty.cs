/*
 * Buffers pending property updates keyed by property name, each key owning a PropertyValueList
 * capped at the size given to the constructor. queuePropertyUpdate appends, keeping a history up
 * to the cap, while setPropertyUpdate keeps only one value per property. StorageType picks between
 * the two only when replacePropertyUpdates feeds updates back in. drainPendingPropertyUpdates
 * hands the buffered lists to a new object and empties this one, while toInfoTable reads them into
 * rows without clearing. The methods that read or change the dictionary hold _lock.
 */
using System;
using System.Collections.Generic;
using com.quararex.messagestore;
using com.quararex.metadata;

namespace com.quararex.types.properties.collections
{
    public class PendingPropertyUpdatesByProperty : Dictionary<String, PropertyValueList>
    {
        /// <summary>
        /// Built once by the static constructor and shared by every instance as the row layout for
        /// toInfoTable. Its fields match PropertyValue.toValueCollection.
        /// </summary>
        static DataShapeDefinition dataShape;

        static PendingPropertyUpdatesByProperty()
        {
            dataShape = new DataShapeDefinition();
            dataShape.getFields().addFieldDefinition(new FieldDefinition("name", BaseTypes.STRING));
            dataShape.getFields().addFieldDefinition(new FieldDefinition("value", BaseTypes.VARIANT));
            dataShape.getFields().addFieldDefinition(new FieldDefinition("time", BaseTypes.DATETIME));
            dataShape.getFields().addFieldDefinition(new FieldDefinition("quality", BaseTypes.STRING));
        }

        private readonly object _lock = new object();
        private uint _valueListMaxItemsCount;
        private MessageStoreConfiguration.StoreType _storageType = MessageStoreConfiguration.StoreType.FOLD;

        /// <summary>
        /// Private, so outside code must pass a list size or copy an existing buffer.
        /// </summary>
        private PendingPropertyUpdatesByProperty()
        {
        }

        public PendingPropertyUpdatesByProperty(uint valueListMaxItemsCount)
        {
            _valueListMaxItemsCount = valueListMaxItemsCount;
        }

        public PendingPropertyUpdatesByProperty(PendingPropertyUpdatesByProperty updates) :
            base(updates)
        {
        }

        public MessageStoreConfiguration.StoreType StorageType
        {
            get { return this._storageType; }
            set { this._storageType = value; }
        }

        /// <summary>
        /// Creates the property's list on first use with the configured cap. A full list drops its
        /// oldest value to take the new one.
        /// </summary>
        public void queuePropertyUpdate(PropertyValue propertyValue)
        {
            lock (this._lock)
            {
                PropertyValueList vall = null;
                if (this.ContainsKey(propertyValue.getName()))
                {
                    vall = this[propertyValue.getName()];
                }
                if (vall == null)
                {
                    vall = new PropertyValueList(_valueListMaxItemsCount);
                    this.Add(propertyValue.getName(), vall);
                }
                vall.queuePropertyValue(propertyValue);
            }
        }

        public void queuePropertyUpdate(Property property)
        {
            this.queuePropertyUpdate(new PropertyValue(property));
        }

        /// <summary>
        /// Empties an existing list before storing, so after this call the property holds just this
        /// one value, even if it is older than what was there.
        /// </summary>
        public void setPropertyUpdate(PropertyValue propertyValue)
        {
            lock (_lock)
            {
                PropertyValueList vall = null;
                if (this.ContainsKey(propertyValue.getName()))
                {
                    vall = this[propertyValue.getName()];
                    vall.Clear();
                }
                else
                {
                    vall = new PropertyValueList(_valueListMaxItemsCount);
                    this.Add(propertyValue.getName(), vall);
                }
                vall.setPropertyValue(propertyValue);
            }
        }

        public void setPropertyUpdate(Property property)
        {
            this.setPropertyUpdate(new PropertyValue(property));
        }

        /// <summary>
        /// Holds the dictionary lock, then each list's own lock, while copying rows. The lists are
        /// left untouched, so calling twice gives the same rows twice.
        /// </summary>
        public InfoTable toInfoTable()
        {
            InfoTable results = new InfoTable();
            results.setDataShape(dataShape);
            //	let's lock the hash while we're reading it
            lock (_lock)
            {
                //	loop through the properties
                foreach (PropertyValueList vall in this.Values)
                {
                    vall.toInfoTable(results);
                }
            }
            return results;
        }

        /// <summary>
        /// The copy constructor copies the key-to-list pairs, so the new object shares the same
        /// list objects and this one starts empty. Doing both under one lock means a concurrently
        /// queued update lands either in the drained set or in the fresh one, not between them.
        /// </summary>
        public PendingPropertyUpdatesByProperty drainPendingPropertyUpdates()
        {
            PendingPropertyUpdatesByProperty pendingUpdates = null;
            lock (_lock)
            {
                pendingUpdates = new PendingPropertyUpdatesByProperty(this);
                this.Clear();
            }
            if (pendingUpdates == null)
            {
                pendingUpdates = new PendingPropertyUpdatesByProperty(_valueListMaxItemsCount);
            }
            return pendingUpdates;
        }

        /// <summary>
        /// Runs under _lock while calling queuePropertyUpdate or setPropertyUpdate, which take
        /// _lock again. C# lock is re-entrant for the same thread, so this does not block. In FOLD
        /// mode the values are appended after anything queued since the drain.
        /// </summary>
        public void replacePropertyUpdates(PendingPropertyUpdatesByProperty updates)
        {
            lock (_lock)
            {
                foreach (String pName in updates.Keys)
                {
                    foreach (PropertyValue val in updates[pName])
                    {
                        if (this.StorageType == MessageStoreConfiguration.StoreType.FOLD)
                        {
                            this.queuePropertyUpdate(val);
                        }
                        else
                        {
                            this.setPropertyUpdate(val);
                        }
                    }
                }
            }
        }
    }
}
