/*
 * Models the data behind a browser column: items carrying a label, extra text lines, a tooltip and
 * a tag; action descriptors carrying a label, tooltip, shortcut and an icon set with four
 * button-state images; and an abstract adapter that subclasses complete by supplying the item
 * count and item creation. The adapter holds no view of its own; its methods only raise events, so
 * setSelection, clearSelection, refresh and the On methods do nothing until something subscribes.
 * Disposal cascades downward: disposing a descriptor disposes its icon set, which disposes
 * whichever images it holds at that moment.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace calnera.browser
{
    /// <summary>
    /// An attachable icon set which can be used for actions in the column.
    /// </summary>
    public class ItemActionIconSet : IDisposable
    {
        /// <summary>
        /// One image per button state; any may be null, and Dispose releases only the non-null
        /// ones.
        /// </summary>
        private System.Drawing.Image normal;
        private System.Drawing.Image hot;
        private System.Drawing.Image pushed;
        private System.Drawing.Image disabled;


        /// <summary>
        /// The fields are not cleared after disposal, so a getter called later returns the disposed
        /// image.
        /// </summary>
        private void DisposeImages()
        {
            normal?.Dispose();
            hot?.Dispose();
            pushed?.Dispose();
            disabled?.Dispose();
            // Keeps this instance reachable until the disposals above have finished.
            GC.KeepAlive(this);
        }


        public System.Drawing.Image Normal
        {
            get
            {
                return normal;
            }
            // Assigning a new image does not dispose the previous one; the set releases only what
            // it holds when Dispose runs, so a replaced image must be disposed by the caller.
            set
            {
                normal = value;
            }
        }


        public System.Drawing.Image Hot
        {
            get
            {
                return hot;
            }
            set
            {
                hot = value;
            }
        }


        public System.Drawing.Image Pushed
        {
            get
            {
                return pushed;
            }
            set
            {
                pushed = value;
            }
        }


        public System.Drawing.Image Disabled
        {
            get
            {
                return disabled;
            }
            set
            {
                disabled = value;
            }
        }


        /// <summary>
        /// Images are released only on the disposing path; with disposing false this method does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeImages();
            }
        }


        /// <summary>
        /// Runs the disposing path, then tells the garbage collector not to finalize this object,
        /// so a finalizer added in a derived class is skipped after explicit disposal.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }


    /// <summary>
    /// Describes an item action. This type is suitable for action (buttons) only.
    /// It cannot be used for other types of ItemActions like CheckBoxAction.
    /// </summary>
    public class ItemActionDescriptor : IDisposable
    {
        private string label;
        private string toolTip;
        /// <summary>
        /// The descriptor owns this set and disposes it together with itself.
        /// </summary>
        private ItemActionIconSet icon;
        private bool visibleAsButton;
        private bool isModifying;
        private ItemActionStyle style;
        private Keys shortcut;

        public string Label
        {
            get
            {
                return label;
            }
            set
            {
                label = value;
            }
        }

        public string ToolTip
        {
            get
            {
                return toolTip;
            }
            set
            {
                toolTip = value;
            }
        }

        public ItemActionIconSet Icon
        {
            get
            {
                return icon;
            }
            // Replacing the set does not dispose the one created by the constructor; only the set
            // held when Dispose runs is released.
            set
            {
                icon = value;
            }
        }

        public bool VisibleAsButton
        {
            get
            {
                return visibleAsButton;
            }
            set
            {
                visibleAsButton = value;
            }
        }

        public bool IsModifying
        {
            get
            {
                return isModifying;
            }
            set
            {
                isModifying = value;
            }
        }

        public ItemActionStyle Style
        {
            get
            {
                return style;
            }
            set
            {
                style = value;
            }
        }

        /// <summary>
        /// Keys.None from the constructor until an action sets its shortcut.
        /// </summary>
        public Keys Shortcut
        {
            get
            {
                return shortcut;
            }
            set
            {
                shortcut = value;
            }
        }


        /// <summary>
        /// A new descriptor starts with an empty icon set holding no images, the Action style, no
        /// button, the modifying flag set, and no shortcut; Label and ToolTip stay null until
        /// assigned.
        /// </summary>
        public ItemActionDescriptor()
        {
            icon = new ItemActionIconSet();
            style = ItemActionStyle.Action;
            visibleAsButton = false;
            isModifying = true;
            shortcut = Keys.None;
        }


        private void DisposeIcon()
        {
            // Icon can be null if the setter was given null, hence the null-conditional call.
            icon?.Dispose();
            GC.KeepAlive(this);
        }


        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeIcon();
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }


    /// <summary>
    /// A column item.
    /// You can subclass ColumnItem to get custom behavior.
    /// </summary>
    public class ColumnItem
    {
        private string label;
        /// <summary>
        /// Created empty by the constructor; if the setter assigns null, addAdditionalContent then
        /// throws a NullReferenceException.
        /// </summary>
        private List<String> additionalContent;
        private string toolTip;
        private System.Object tag;


        public ColumnItem(string label)
        {
            this.label = label;
            additionalContent = new List<String>();
        }


        /// <summary>
        /// The name of this item, as displayed in the column.
        /// </summary>
        public string Label
        {
            get
            {
                return label;
            }
            set
            {
                label = value;
            }
        }


        /// <summary>
        /// Returns the live list rather than a copy, so adding through it changes the item
        /// directly.
        /// </summary>
        public List<String> AdditionalContent
        {
            get
            {
                return additionalContent;
            }
            set
            {
                additionalContent = value;
            }
        }


        /// <summary>
        /// Tool tip shown when hovering over the item
        /// </summary>
        public string ToolTip
        {
            get
            {
                return toolTip;
            }
            set
            {
                toolTip = value;
            }
        }


        public System.Object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }


        /// <summary>
        /// Appends to whatever list is current, including one assigned through the setter.
        /// </summary>
        public void addAdditionalContent(string content)
        {
            additionalContent.Add(content);
            GC.KeepAlive(this);
        }
    }


    /// <summary>
    /// An adapter to implement your own data model in the column.
    /// </summary>
    public abstract class ColumnAdapter
    {
        private bool m_readOnly;

        public event SelectionChangedListener SelectionChanged;
        /// <summary>
        /// Lets a subclass choose the sender, whereas OnSelectionChanged always passes this; the
        /// delegate is copied to a local first so an unsubscribe between the null check and the
        /// call cannot leave it null.
        /// </summary>
        protected void raise_SelectionChanged(System.Object value0, ListView.SelectedIndexCollection value1)
        {
            SelectionChangedListener handler = SelectionChanged;
            if (handler != null)
            {
                handler(value0, value1);
            }
        }


        public event SelectionDoubleClickedListener SelectionDoubleClicked;
        protected void raise_SelectionDoubleClicked(System.Object value0, ListView.SelectedIndexCollection value1)
        {
            SelectionDoubleClickedListener handler = SelectionDoubleClicked;
            if (handler != null)
            {
                handler(value0, value1);
            }
        }


        /// <summary>
        /// Carries the indices to select, or null when clearSelection asks for the selection to be
        /// reset.
        /// </summary>
        public event SetSelectionEventListener SetSelectionEvent;
        protected void raise_SetSelectionEvent(System.Object value0, uint[] value1)
        {
            SetSelectionEventListener handler = SetSelectionEvent;
            if (handler != null)
            {
                handler(value0, value1);
            }
        }


        /// <summary>
        /// Nothing in this class raises this event on its own; a subclass or caller must call
        /// OnItemCountChanged or raise_ItemCountChanged when the count changes.
        /// </summary>
        public event ItemCountChangedListener ItemCountChanged;
        protected void raise_ItemCountChanged(System.Object value0, int value1)
        {
            ItemCountChangedListener handler = ItemCountChanged;
            if (handler != null)
            {
                handler(value0, value1);
            }
        }


        public event ReadOnlyChangedListener ReadOnlyChanged;
        protected void raise_ReadOnlyChanged(System.Object value0, bool value1)
        {
            ReadOnlyChangedListener handler = ReadOnlyChanged;
            if (handler != null)
            {
                handler(value0, value1);
            }
        }


        public event RefreshListener RefreshEvent;
        protected void raise_RefreshEvent(System.Object value0)
        {
            RefreshListener handler = RefreshEvent;
            if (handler != null)
            {
                handler(value0);
            }
        }

        /// <summary>
        /// Name starts null; AdditionalFields and Actions start as empty lists created by the
        /// constructor.
        /// </summary>
        public string Name { get; set; }
        public List<String> AdditionalFields { get; set; }
        public List<ItemAction> Actions { get; set; } 

        /// <summary>
        /// Creates an item in the column.
        /// </summary>
        public abstract ColumnItem createItem(int idx);


        public abstract int ItemCount
        {
            get;
        }


        /// <summary>
        /// The event fires only on a real change: going from false to true calls
        /// OnReadOnlyChanged(true), while setting true again does nothing.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return m_readOnly;
            }
            set
            {
                if (value != m_readOnly)
                {
                    m_readOnly = value;
                    // The field is updated first, so handlers that read ReadOnly already see the
                    // new value.
                    OnReadOnlyChanged(value);
                }
            }
        }


        /// <summary>
        /// Overrides that do not call the base method stop the event from reaching subscribers.
        /// </summary>
        public virtual void OnSelectionChanged(ListView.SelectedIndexCollection selection)
        {
            var handler__delegate = SelectionChanged;
            if ((handler__delegate != null))
            {
                handler__delegate(this, selection);
            }
        }


        public virtual void OnSelectionDoubleClicked(ListView.SelectedIndexCollection selection)
        {
            var handler__delegate = SelectionDoubleClicked;
            if ((handler__delegate != null))
            {
                handler__delegate(this, selection);
            }
        }


        /// <summary>
        /// Passes the new count as given; it is not compared against ItemCount.
        /// </summary>
        public virtual void OnItemCountChanged(int itemCount)
        {
            var handler__delegate = ItemCountChanged;
            if ((handler__delegate != null))
            {
                handler__delegate(this, itemCount);
            }
        }


        public virtual void OnReadOnlyChanged(bool readOnly)
        {
            var handler__delegate = ReadOnlyChanged;
            if ((handler__delegate != null))
            {
                handler__delegate(this, readOnly);
            }
        }


        /// <summary>
        /// Simulates a selection in the column. Can be called from C#.
        /// </summary>
        public virtual void setSelection(uint[] indices)
        {
            // The indices are handed on unchecked, so values at or above ItemCount reach the
            // handlers unchanged.
            var handler__delegate = SetSelectionEvent;
            if ((handler__delegate != null))
            {
                handler__delegate(this, indices);
            }
        }


        /// <summary>
        /// Simulates a selection in the column. Can be called from C#.
        /// </summary>
        public virtual void setSelection(uint idx)
        {
            // Wraps one index in an array, so setSelection(5) becomes setSelection(new uint[] { 5
            // }); overriding the array overload therefore also changes this one.
            uint[] tmp__idx = new uint[1];
            tmp__idx[0] = idx;
            setSelection(tmp__idx);
        }


        /// <summary>
        /// Resets any simulated selection. 
        /// </summary>
        public virtual void clearSelection()
        {
            // Signals the reset with a null array rather than an empty one, so handlers must treat
            // null as clearing the selection.
            var handler__delegate = SetSelectionEvent;
            if ((handler__delegate != null))
            {
                handler__delegate(this, null);
            }
        }


        /// <summary>
        /// Sends only the sender and no data, so handlers must read anything they need back from
        /// the adapter.
        /// </summary>
        public virtual void refresh()
        {
            var handler__delegate = RefreshEvent;
            if ((handler__delegate != null))
            {
                handler__delegate(this);
            }
        }


        /// <summary>
        /// Protected because the class is abstract; the lists are created here so Actions and
        /// AdditionalFields are non-null unless a caller later assigns null.
        /// </summary>
        protected ColumnAdapter()
        {
            m_readOnly = false;
            AdditionalFields = new List<String>();
            Actions = new List<ItemAction>();
        }
    }
}
