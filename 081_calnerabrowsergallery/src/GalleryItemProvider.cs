/*
 * An abstract source of item groups that relays each group's events to its own subscribers, with
 * the provider as sender. Assigning ItemGroups first unsubscribes the provider's four handlers
 * from every group in the old list, then subscribes them to every group in the new list, and
 * finally raises ItemGroupsChangedEvent. dispose performs only the unsubscribing. When relaying,
 * item-changed and selection events keep what the group sent, count changes are rebuilt from the
 * sending group, and visibility changes pass the group as a second argument. Event add and remove
 * run under a lock on the provider, while raising copies the handler field once.
 */
using System.Collections.Generic;


namespace calnera.browser.gallery
{
    public abstract class GalleryItemProvider
    {
        #region --- support for item providers ---
        #region --- item groups ---
        /// <summary>
        /// Stays null until a subclass assigns ItemGroups.
        /// </summary>
        private LinkedList<GalleryItemGroup> m_galleryItemGroupList;

        /// <summary>
        /// Only this setter registers handlers, so a group added later to the returned list itself
        /// does not forward its events until the list is assigned again.
        /// </summary>
        public LinkedList<GalleryItemGroup> ItemGroups
        {
            get { return m_galleryItemGroupList; }
            protected set
            {
                // unregister from old item groups if any
                LinkedList<GalleryItemGroup> oldItemGroups = m_galleryItemGroupList;
                if (oldItemGroups != null)
                {
                    // The old groups are unsubscribed first so they stop forwarding into this
                    // provider. Reassigning the same list instance therefore unregisters and then
                    // re-registers it, ending with one subscription per group instead of two.
                    unregisterItemGroupEventHandlers(oldItemGroups);
                }

                // store list
                m_galleryItemGroupList = value;

                // register on new item groups if any
                if (value != null)
                {
                    registerItemGroupEventHandlers(value);
                }

                // signal that item groups changed
                ItemGroupsChangedEventHandler handler = m_itemGroupsChangedHandler;
                // This is raised even when the new list is null or is the same list as before.
                if (handler != null)
                {
                    handler(this);
                }

            }
        }
        public delegate void ItemChangedEventHandler(GalleryItemProvider sender, ItemChangedEventArgs args);
        public delegate void ItemCountChangedEventHandler(GalleryItemProvider sender, ItemCountChangedEventArgs args);
        public delegate void ItemGroupsChangedEventHandler(GalleryItemProvider sender);
        public delegate void ItemSelectEventHandler(GalleryItemProvider sender, GalleryItemReference iref);
        public delegate void ItemGroupVisibleChangedEventHandler(GalleryItemProvider sender, GalleryItemGroup itemGroup);

        /// <summary>
        /// Each field stays null until its event gets a subscriber.
        /// </summary>
        private ItemChangedEventHandler m_itemChangedHandler;
        private ItemCountChangedEventHandler m_itemCountChangedHandler;
        private ItemGroupsChangedEventHandler m_itemGroupsChangedHandler;
        private ItemSelectEventHandler m_itemSelectHandler;
        private ItemGroupVisibleChangedEventHandler m_itemGroupVisibleChangedHandler;

        public event ItemChangedEventHandler ItemChangedEvent
        {
            add
            {
                // The lock serializes add and remove so that concurrent subscriptions are not
                // lost; raisers read whichever delegate was stored last.
                lock (this)
                {
                    m_itemChangedHandler = (ItemChangedEventHandler)System.Delegate.Combine(m_itemChangedHandler, value);
                    System.GC.KeepAlive(this);
                }
            }

            remove
            {
                lock (this)
                {
                    m_itemChangedHandler = (ItemChangedEventHandler)System.Delegate.Remove(m_itemChangedHandler, value);
                    System.GC.KeepAlive(this);
                }
            }
        }
        /// <summary>
        /// Passes a caller-chosen sender and args, unlike the fire_ methods, which always send this
        /// provider.
        /// </summary>
        protected void raise_ItemChangedEvent(GalleryItemProvider value0, ItemChangedEventArgs value1)
        {
            ItemChangedEventHandler handler = m_itemChangedHandler;
            if (handler != null)
            {
                handler(value0, value1);
            }

        }
        /// <summary>
        /// The args wrap one item reference.
        /// </summary>
        public void fireItemChangedEvent(GalleryItemReference iref)
        {
            ItemChangedEventHandler handler;
            ItemChangedEventArgs info;
            info = new ItemChangedEventArgs(iref);
            handler = m_itemChangedHandler;
            if (handler != null)
            {
                handler(this, info);
            }

        }

        /// <summary>
        /// The args are built from a whole group rather than from one item.
        /// </summary>
        public void fireItemsInGroupChangedEvent(GalleryItemGroup itemGroup)
        {
            ItemChangedEventHandler handler;
            ItemChangedEventArgs info;
            info = new ItemChangedEventArgs(itemGroup);
            handler = m_itemChangedHandler;
            if (handler != null)
            {
                handler(this, info);
            }
        }

        /// <summary>
        /// The args are built with no argument at all, unlike the single-item and single-group
        /// forms above.
        /// </summary>
        public void fireItemsChangedEvent()
        {
            ItemChangedEventHandler handler;
            ItemChangedEventArgs info;
            info = new ItemChangedEventArgs();
            handler = m_itemChangedHandler;
            if (handler != null)
            {
                handler(this, info);
            }
        }
        public event ItemCountChangedEventHandler ItemCountChangedEvent
        {
            add
            {
                lock (this)
                {
                    m_itemCountChangedHandler = (ItemCountChangedEventHandler)System.Delegate.Combine(m_itemCountChangedHandler, value);
                    System.GC.KeepAlive(this);
                }
            }

            remove
            {
                lock (this)
                {
                    m_itemCountChangedHandler = (ItemCountChangedEventHandler)System.Delegate.Remove(m_itemCountChangedHandler, value);
                    System.GC.KeepAlive(this);
                }
            }
        }
        protected void raise_ItemCountChangedEvent(GalleryItemProvider value0, ItemCountChangedEventArgs value1)
        {
            ItemCountChangedEventHandler handler = m_itemCountChangedHandler;
            if (handler != null)
            {
                handler(value0, value1);
            }

        }
        /// <summary>
        /// Takes the group whose count changed and builds the args from it; onItemCountChanged
        /// relays through here.
        /// </summary>
        public void fireItemCountChangedEvent(GalleryItemGroup group)
        {
            ItemCountChangedEventHandler handler;
            ItemCountChangedEventArgs info;
            info = new ItemCountChangedEventArgs(group);
            handler = m_itemCountChangedHandler;
            if (handler != null)
            {
                handler(this, info);
            }

        }
        public event ItemGroupsChangedEventHandler ItemGroupsChangedEvent
        {
            add
            {
                lock (this)
                {
                    m_itemGroupsChangedHandler = (ItemGroupsChangedEventHandler)System.Delegate.Combine(m_itemGroupsChangedHandler, value);
                    System.GC.KeepAlive(this);
                }
            }

            remove
            {
                lock (this)
                {
                    m_itemGroupsChangedHandler = (ItemGroupsChangedEventHandler)System.Delegate.Remove(m_itemGroupsChangedHandler, value);
                    System.GC.KeepAlive(this);
                }
            }
        }
        protected void raise_ItemGroupsChangedEvent(GalleryItemProvider value0)
        {
            ItemGroupsChangedEventHandler handler = m_itemGroupsChangedHandler;
            if (handler != null)
            {
                handler(value0);
            }

        }
        /// <summary>
        /// Lets callers signal a change in the groups without replacing the list.
        /// </summary>
        public void fireItemGroupsChangedEvent()
        {
            ItemGroupsChangedEventHandler handler = m_itemGroupsChangedHandler;
            if (handler != null)
            {
                handler(this);
            }

        }
        public event ItemSelectEventHandler ItemSelectEvent
        {
            add
            {
                lock (this)
                {
                    m_itemSelectHandler = (ItemSelectEventHandler)System.Delegate.Combine(m_itemSelectHandler, value);
                    System.GC.KeepAlive(this);
                }
            }

            remove
            {
                lock (this)
                {
                    m_itemSelectHandler = (ItemSelectEventHandler)System.Delegate.Remove(m_itemSelectHandler, value);
                    System.GC.KeepAlive(this);
                }
            }
        }
        protected void raise_ItemSelectEvent(GalleryItemProvider value0, GalleryItemReference value1)
        {
            ItemSelectEventHandler handler = m_itemSelectHandler;
            if (handler != null)
            {
                handler(value0, value1);
            }

        }
        /// <summary>
        /// Shares its handler field with onItemSelect, which relays group selections.
        /// </summary>
        public void fireItemSelectEvent(GalleryItemReference iref)
        {
            ItemSelectEventHandler handler = m_itemSelectHandler;
            if (handler != null)
            {
                handler(this, iref);
            }

        }
        public event ItemGroupVisibleChangedEventHandler ItemGroupVisibleChangedEvent
        {
            add
            {
                lock (this)
                {
                    m_itemGroupVisibleChangedHandler = (ItemGroupVisibleChangedEventHandler)System.Delegate.Combine(m_itemGroupVisibleChangedHandler, value);
                    System.GC.KeepAlive(this);
                }
            }

            remove
            {
                lock (this)
                {
                    m_itemGroupVisibleChangedHandler = (ItemGroupVisibleChangedEventHandler)System.Delegate.Remove(m_itemGroupVisibleChangedHandler, value);
                    System.GC.KeepAlive(this);
                }
            }
        }
        protected void raise_ItemGroupVisibleChangedEvent(GalleryItemProvider value0, GalleryItemGroup value1)
        {
            ItemGroupVisibleChangedEventHandler handler = m_itemGroupVisibleChangedHandler;
            if (handler != null)
            {
                handler(value0, value1);
            }

        }
        /// <summary>
        /// The group is passed as its own argument because this handler type has no args object.
        /// </summary>
        public void fireItemGroupVisibleChangedEvent(GalleryItemGroup itemGroup)
        {
            ItemGroupVisibleChangedEventHandler handler = m_itemGroupVisibleChangedHandler;
            if (handler != null)
            {
                handler(this, itemGroup);
            }

        }

        #endregion
        #endregion

        /// <summary>
        /// Only unsubscribes from the groups; the list and this provider's own subscribers are
        /// kept. A second call is harmless, because removing a delegate that is not present leaves
        /// the handler unchanged.
        /// </summary>
        public virtual void dispose()
        {
            LinkedList<GalleryItemGroup> itemGroups = m_galleryItemGroupList;
            if (itemGroups != null)
            {
                unregisterItemGroupEventHandlers(itemGroups);
            }
        }


        /// <summary>
        /// A null list is ignored. Each call adds one more subscription per group, so registering
        /// the same list twice without unregistering makes every group event forward twice.
        /// </summary>
        protected void registerItemGroupEventHandlers(LinkedList<GalleryItemGroup> itemGroupList)
        {
            if (itemGroupList != null)
            {
                foreach (GalleryItemGroup g in itemGroupList)
                {
                    g.ItemChangedEvent += onItemChanged;
                    g.ItemCountChangedEvent += onItemCountChanged;
                    g.ItemSelectEvent += onItemSelect;
                    g.VisibleChangedEvent += onItemGroupVisibleChanged;
                }
                System.GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Must receive the same list that was registered for the subscriptions to be removed.
        /// </summary>
        protected void unregisterItemGroupEventHandlers(LinkedList<GalleryItemGroup> itemGroupList)
        {
            if (itemGroupList != null)
            {
                foreach (GalleryItemGroup g in itemGroupList)
                {
                    g.ItemChangedEvent -= onItemChanged;
                    g.ItemCountChangedEvent -= onItemCountChanged;
                    g.ItemSelectEvent -= onItemSelect;
                    g.VisibleChangedEvent -= onItemGroupVisibleChanged;
                }
                System.GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Drops the group sender and forwards the group's args unchanged, with the provider as the
        /// new sender.
        /// </summary>
        protected void onItemChanged(GalleryItemGroup sender, ItemChangedEventArgs args)
        {
            ItemChangedEventHandler handler = m_itemChangedHandler;
            if (handler != null)
            {
                handler(this, args);
            }
        }


        /// <summary>
        /// The group's args are ignored; new args are built from the sending group.
        /// </summary>
        protected void onItemCountChanged(GalleryItemGroup sender, ItemCountChangedEventArgs args)
        {
            fireItemCountChangedEvent(sender);
        }


        protected void onItemSelect(GalleryItemGroup sender, GalleryItemReference iref)
        {
            ItemSelectEventHandler handler = m_itemSelectHandler;
            if (handler != null)
            {
                handler(this, iref);
            }
        }


        /// <summary>
        /// The sending group becomes the second argument, so subscribers learn which group changed
        /// visibility.
        /// </summary>
        protected void onItemGroupVisibleChanged(GalleryItemGroup sender)
        {
            ItemGroupVisibleChangedEventHandler handler = m_itemGroupVisibleChangedHandler;
            if (handler != null)
            {
                handler(this, sender);
            }
        }
    }
}
