/*
 * A Collection that raises ItemAdded and ItemRemoved for each item entering or leaving, then
 * raises its own ValidationRequired after every change. It subscribes to each contained item's
 * ValidationRequired and forwards it. A listener on the collection therefore hears validation
 * requests from both the collection and its items. Add, Insert, Remove, indexer set and Clear all
 * pass through the overridden Collection hooks below.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DynamicsModule;

namespace dynamics.model
{
    public class ObservableCollection<ItemType> :
            Collection<ItemType>, RequiresValidation
        where ItemType : RequiresValidation
    {
        public event EventHandler<ItemType> ItemAdded;
        public event EventHandler<ItemType> ItemRemoved;
        public event EventHandler ValidationRequired;

        /// <summary>
        /// Adds items one at a time through Add, so each item triggers its own ItemAdded and
        /// ValidationRequired. Adding three items raises three of each.
        /// </summary>
        public virtual void AddRange(IEnumerable<ItemType> collection)
        {
            foreach (ItemType item in collection)
            {
                this.Add(item);
            }
        }

        protected override void InsertItem(int index, ItemType newItem)
        {
            base.InsertItem(index, newItem);
            // The subscription is per insert. An item added twice is subscribed twice and forwards
            // each of its signals twice until one copy is removed.
            newItem.ValidationRequired += new EventHandler(OnItemValidationRequired);
            if (null != ItemAdded)
            {
                ItemAdded(this, newItem);
            }
            OnValidationRequired();
        }
        protected override void SetItem(int index, ItemType newItem)
        {
            // The old item is read before base.SetItem overwrites the slot, so it can still be
            // unsubscribed and reported.
            ItemType oldItem = this.Items[index];
            base.SetItem(index, newItem);
            // Removing a newly built delegate works because delegates for the same method and
            // target compare equal.
            oldItem.ValidationRequired -= new EventHandler(OnItemValidationRequired);
            newItem.ValidationRequired += new EventHandler(OnItemValidationRequired);
            if (null != ItemRemoved)
            {
                ItemRemoved(this, oldItem);
            }
            if (null != ItemAdded)
            {
                ItemAdded(this, newItem);
            }
            OnValidationRequired();
        }
        protected override void RemoveItem(int index)
        {
            ItemType oldItem = Items[index];
            base.RemoveItem(index);
            oldItem.ValidationRequired -= new EventHandler(OnItemValidationRequired);
            if (null != ItemRemoved)
            {
                ItemRemoved(this, oldItem);
            }
            OnValidationRequired();
        }
        protected override void ClearItems()
        {
            // Items are copied before the base clear so each can be unsubscribed and reported
            // after the list is empty. One ValidationRequired fires for the whole clear, even when
            // the collection was already empty.
            ItemType[] itemsToBeRemoved = new ItemType[Count];
            this.CopyTo(itemsToBeRemoved, 0);
            base.ClearItems();
            for (int i = 0; i < itemsToBeRemoved.Length; i++)
            {
                ItemType item = itemsToBeRemoved[i];
                item.ValidationRequired -= new EventHandler(OnItemValidationRequired);
                if (null != ItemRemoved)
                {
                    ItemRemoved(this, item);
                }
            }
            OnValidationRequired();
        }

        //support firing OnValidationRequired when an item it contains calls .OnValidationRequired
        private void OnValidationRequired()
        {
            if (null != ValidationRequired)
            {
                ValidationRequired(this, EventArgs.Empty);
            }
        }
        private void OnItemValidationRequired(object sender, EventArgs args)
        {
            OnValidationRequired();
        }
    }
}
