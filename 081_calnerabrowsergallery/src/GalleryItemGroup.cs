/*
 * An abstract indexed group of gallery items that subclasses fill by supplying getItemCount and
 * getItem. On top of those two it builds a single-index and a range indexer, index-checked
 * references, first/last lookups and the cursor used by the base class's enumerator. It also
 * carries four events: item changed, count changed, item selected and visibility changed. Their
 * add and remove run under a lock on the instance, while raising copies the handler field once
 * without a lock. The cursor is -1 after reset, and it is range-checked against the current count
 * on every read.
 */
using System;
using System.Collections.Generic;


namespace calnera.browser.gallery
{
    public abstract class GalleryItemGroup : GalleryItemCollection
    {
        //***********************************************
        #region --- support item groups ---
        //***********************************************
        #region --- item interface ---
        //***********************************************

        public abstract override int getItemCount();

        public int ItemCount => getItemCount();

        /// <summary>
        /// Callers in this group pass indices from 0 to count-1; what happens outside that range
        /// depends on the subclass.
        /// </summary>
        public abstract GalleryItem getItem(int idx);

        public virtual void dispose()
        {
        }

        public bool Visible
        {
            get { return m_visible; }
            set
            {
                // This check keeps repeated assignments of the same value from raising
                // VisibleChangedEvent. Since the field starts false, the first assignment of true
                // does raise it.
                if (m_visible != value)
                {
                    m_visible = value;
                    // The handler is copied to a local so that an unsubscribe between the null
                    // check and the call cannot leave the call on null.
                    VisibleChangedEventHandler handler = m_visibleChangedHandler;
                    if (handler != null)
                    {
                        handler(this);
                    }

                }
            }
        }

        /// <summary>
        /// Both bounds are inclusive; for example, [2,4] calls getItem(2), getItem(3) and
        /// getItem(4) and returns three items. With toIdx equal to fromIdx-1 the list is empty.
        /// With toIdx lower than that, such as [5,3], the capacity becomes -1 and the List
        /// constructor throws ArgumentOutOfRangeException.
        /// </summary>
        public List<GalleryItem> this[int fromIdx, int toIdx]
        {
            get
            {
                var itemsInRange = new List<GalleryItem>(toIdx - fromIdx + 1);

                for (int idx = fromIdx; idx <= toIdx; idx += 1)
                {
                    itemsInRange.Add(getItem(idx));
                }

                GC.KeepAlive(this);
                return itemsInRange;
            }
        }

        public GalleryItem this[int idx] => getItem(idx);

        //***********************************************
        #endregion
        //***********************************************


        //***********************************************
        #region --- event interface ---
        //***********************************************
        public delegate void ItemChangedEventHandler(GalleryItemGroup sender, ItemChangedEventArgs args);
        public delegate void ItemCountChangedEventHandler(GalleryItemGroup sender, ItemCountChangedEventArgs args);
        public delegate void ItemSelectEventHandler(GalleryItemGroup sender, GalleryItemReference iref);
        public delegate void VisibleChangedEventHandler(GalleryItemGroup sender);

        /// <summary>
        /// Each handler field is null while it has no subscribers, which is why every raise path
        /// checks for null.
        /// </summary>
        private ItemChangedEventHandler m_itemChangedHandler;
        private ItemCountChangedEventHandler m_itemCountChangedHandler;
        private ItemSelectEventHandler m_itemSelectHandler;
        private VisibleChangedEventHandler m_visibleChangedHandler;

        public event ItemChangedEventHandler ItemChangedEvent
        {
            add
            {
                // The lock serializes concurrent add and remove so that one subscription cannot
                // overwrite another. Delegate.Combine builds a new delegate, so a raiser that has
                // already copied the old one is unaffected.
                lock (this)
                {
                    m_itemChangedHandler = (ItemChangedEventHandler)Delegate.Combine(m_itemChangedHandler, value);
                    GC.KeepAlive(this);
                }
            }

            remove
            {
                lock (this)
                {
                    m_itemChangedHandler = (ItemChangedEventHandler)Delegate.Remove(m_itemChangedHandler, value);
                    GC.KeepAlive(this);
                }
            }
        }
        /// <summary>
        /// The raise_ methods pass a caller-supplied sender and args through unchanged, whereas the
        /// fire_ methods build the args themselves and always send this group.
        /// </summary>
        protected void raise_ItemChangedEvent(GalleryItemGroup value0, ItemChangedEventArgs value1)
        {
            ItemChangedEventHandler handler = m_itemChangedHandler;
            if (handler != null)
            {
                handler(value0, value1);
            }

        }
        /// <summary>
        /// The args are built from this group, not from any single item.
        /// </summary>
        public void fireItemCountChangedEvent()
        {
            ItemCountChangedEventHandler handler;
            ItemCountChangedEventArgs info = new ItemCountChangedEventArgs(this);
            handler = m_itemCountChangedHandler;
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
                    m_itemCountChangedHandler = (ItemCountChangedEventHandler)Delegate.Combine(m_itemCountChangedHandler, value);
                    GC.KeepAlive(this);
                }
            }

            remove
            {
                lock (this)
                {
                    m_itemCountChangedHandler = (ItemCountChangedEventHandler)Delegate.Remove(m_itemCountChangedHandler, value);
                    GC.KeepAlive(this);
                }
            }
        }
        protected void raise_ItemCountChangedEvent(GalleryItemGroup value0, ItemCountChangedEventArgs value1)
        {
            ItemCountChangedEventHandler handler = m_itemCountChangedHandler;
            if (handler != null)
            {
                handler(value0, value1);
            }

        }
        /// <summary>
        /// The args wrap the single reference that changed; compare fireItemsChangedEvent, which
        /// builds them from the whole group.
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

        public void fireItemsChangedEvent()
        {
            ItemChangedEventHandler handler;
            ItemChangedEventArgs info;
            info = new ItemChangedEventArgs(this);
            handler = m_itemChangedHandler;
            if (handler != null)
            {
                handler(this, info);
            }
        }
        public event ItemSelectEventHandler ItemSelectEvent
        {
            add
            {
                lock (this)
                {
                    m_itemSelectHandler = (ItemSelectEventHandler)Delegate.Combine(m_itemSelectHandler, value);
                    GC.KeepAlive(this);
                }
            }

            remove
            {
                lock (this)
                {
                    m_itemSelectHandler = (ItemSelectEventHandler)Delegate.Remove(m_itemSelectHandler, value);
                    GC.KeepAlive(this);
                }
            }
        }
        protected void raise_ItemSelectEvent(GalleryItemGroup value0, GalleryItemReference value1)
        {
            ItemSelectEventHandler handler = m_itemSelectHandler;
            if (handler != null)
            {
                handler(value0, value1);
            }

        }
        /// <summary>
        /// Selection hands the reference straight to handlers, with no args object.
        /// </summary>
        public void fireItemSelectEvent(GalleryItemReference iref)
        {
            ItemSelectEventHandler handler = m_itemSelectHandler;
            if (handler != null)
            {
                handler(this, iref);
            }

        }
        public event VisibleChangedEventHandler VisibleChangedEvent
        {
            add
            {
                lock (this)
                {
                    m_visibleChangedHandler = (VisibleChangedEventHandler)Delegate.Combine(m_visibleChangedHandler, value);
                    GC.KeepAlive(this);
                }
            }

            remove
            {
                lock (this)
                {
                    m_visibleChangedHandler = (VisibleChangedEventHandler)Delegate.Remove(m_visibleChangedHandler, value);
                    GC.KeepAlive(this);
                }
            }
        }
        protected void raise_VisibleChangedEvent(GalleryItemGroup value0)
        {
            VisibleChangedEventHandler handler = m_visibleChangedHandler;
            if (handler != null)
            {
                handler(value0);
            }

        }
        /// <summary>
        /// This raises unconditionally, unlike the Visible setter, which raises only on a real
        /// change.
        /// </summary>
        public void fireVisibleChangedEvent()
        {
            VisibleChangedEventHandler handler = m_visibleChangedHandler;
            if (handler != null)
            {
                handler(this);
            }

        }

        //***********************************************
        #endregion
        //***********************************************


        //***********************************************
        #region --- private support for enumeration ---
        //***********************************************

        private int m_current;
        /// <summary>
        /// Groups start hidden until Visible is set.
        /// </summary>
        private bool m_visible = false;

        /// <summary>
        /// Only indices from 0 to count-1 yield a reference. With a count of 3, indices 0, 1 and 2
        /// succeed, while 3 or -1 return null; an empty group always returns null.
        /// </summary>
        public GalleryItemReference createReference(int idx)
        {
            if (idx >= 0 && idx <= getItemCount() - 1)
            {
                return new GalleryItemReference(this, idx);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Returns null when the group is empty. The second check also returns null if a subclass
        /// reports a negative count; otherwise the result refers to index 0.
        /// </summary>
        public override GalleryItemReference getFirstItem()
        {
            if (getItemCount() == 0)
            {
                return null;
            }
            else
            {
                GalleryItemReference result;
                if (0 > getItemCount() - 1)
                {
                    result = null;
                }
                else
                {
                    result = new GalleryItemReference(this, 0);
                }
                return result;
            }
        }


        /// <summary>
        /// The last index is count-1; with a count of 5 this refers to index 4.
        /// </summary>
        public override GalleryItemReference getLastItem()
        {
            if (getItemCount() == 0)
            {
                return null;
            }
            else
            {
                int idx = getItemCount() - 1;

                GalleryItemReference result;
                if (idx >= 0 && idx <= getItemCount() - 1)
                {
                    result = new GalleryItemReference(this, idx);
                }
                else
                {
                    result = null;
                }
                return result;
            }
        }


        /// <summary>
        /// A cursor of -1 means nothing is selected yet, either before the first moveNext or right
        /// after reset. A cursor past the current count also yields null, for example at 4 after
        /// the count has dropped to 2.
        /// </summary>
        protected override GalleryItemReference getCurrent()
        {
            int current = m_current;
            if (current == -1)
            {
                return null;
            }
            else
            {
                int idx = current;
                GalleryItemReference result;
                if (idx >= 0 && idx <= getItemCount() - 1)
                {
                    result = new GalleryItemReference(this, idx);
                }
                else
                {
                    result = null;
                }
                return result;
            }
        }


        /// <summary>
        /// The count is read on every call, so items added during enumeration are reached. With a
        /// count of 3 and the cursor at -1, the calls move to 0, 1 and 2 and return true, then
        /// return false and leave the cursor at 2. An empty group returns false and leaves the
        /// cursor unchanged.
        /// </summary>
        protected override bool moveNext()
        {
            if (getItemCount() > 0)
            {
                int max = getItemCount();
                int newIdx = m_current;

                if (newIdx < max - 1)
                {
                    newIdx += 1;
                    m_current = newIdx;
                    return true;
                }
            }
            return false;
        }

        protected override void reset()
        {
            // Setting -1 makes the next moveNext land on index 0.
            m_current = -1;
        }

        //***********************************************
        #endregion
        //***********************************************


        //***********************************************
        #endregion
        //***********************************************
    }
}
