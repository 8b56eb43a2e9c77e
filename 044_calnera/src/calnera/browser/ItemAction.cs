/*
 * Defines the command model behind the browser's buttons and menu items. ItemAction bundles a
 * descriptor (label, icon, shortcut, style), an enabler that decides from the list selection
 * whether the action is usable, a handler that performs it, and an enablement-changed event that
 * UI elements subscribe to. BaseAction stores these and raises the event, and BaseItemAction
 * installs a default enabler that requires a non-empty selection. The Add, Remove, Rename and Move
 * actions fill in their descriptors with fixed labels, icons and shortcuts built from the item
 * name.
 */
using System;
using System.Runtime.CompilerServices;

using calnera.browser.columncontrol;
using System.Windows.Forms;

namespace calnera.browser
{
    /// <summary>
    /// An object implementing this interface is invoked when the user chooses the menu item
    /// or button that is associated with it.
    /// </summary>
    public interface ItemAction
    {
        ItemActionDescriptor Descriptor { get; set; }
        ItemActionEnabler Enabler { get; set; }
        ItemActionHandler Handler { get; set; }

        event ItemActionEnablementChangedListener ItemActionEnablementChanged;
        /// <summary>
        /// Notifies enablement subscribers; in BaseAction the action itself is passed as the
        /// sender.
        /// </summary>
        void fireItemActionEnablementChanged(bool enabled);
    }

    /// <summary>
    /// Each constructor creates a fresh empty descriptor, so Descriptor is non-null until Dispose
    /// clears it; Handler and Enabler stay null when the chosen overload omits them.
    /// </summary>
    public abstract class BaseAction : ItemAction, IDisposable
    {
        public BaseAction(string itemName, ItemActionHandler handler, ItemActionEnabler enabler)
        {
            m_itemName = itemName;
            Descriptor = new ItemActionDescriptor();
            Handler = handler;
            Enabler = enabler;
        }

        public BaseAction(string itemName, ItemActionEnabler enabler)
        {
            m_itemName = itemName;
            Descriptor = new ItemActionDescriptor();
            Enabler = enabler;
        }

        public BaseAction(string itemName, ItemActionHandler handler)
        {
            m_itemName = itemName;
            Descriptor = new ItemActionDescriptor();
            Handler = handler;
        }

        public BaseAction(string itemName)
        {
            m_itemName = itemName;
            Descriptor = new ItemActionDescriptor();
        }

        public string ItemName
        {
            get { return m_itemName; }
        }

        public virtual ItemActionDescriptor Descriptor
        {
            get { return m_descriptor; }
            set { m_descriptor = value; }
        }

        public virtual ItemActionEnabler Enabler
        {
            get { return m_enabler; }
            set { m_enabler = value; }
        }

        public virtual ItemActionHandler Handler
        {
            get { return m_handler; }
            set { m_handler = value; }
        }

        public virtual event ItemActionEnablementChangedListener ItemActionEnablementChanged
        {
            // Synchronized locks on the instance for add and remove, so concurrent subscriptions
            // do not overwrite each other while the delegate chain is rebuilt.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_itemActionEnablementChanged = (ItemActionEnablementChangedListener)Delegate.Combine(m_itemActionEnablementChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_itemActionEnablementChanged = (ItemActionEnablementChangedListener)Delegate.Remove(m_itemActionEnablementChanged, value);
            }
        }

        protected virtual void raise_ItemActionEnablementChanged(ItemAction action, bool enabled)
        {
            // Copying the field first means a listener removed on another thread between the null
            // check and the call cannot cause a null invocation.
            ItemActionEnablementChangedListener listener = m_itemActionEnablementChanged;
            if (listener != null)
            {
                listener(action, enabled);
            }
        }

        public virtual void fireItemActionEnablementChanged(bool enabled)
        {
            raise_ItemActionEnablementChanged(this, enabled);
        }
        
        /// <summary>
        /// Dropping the descriptor, enabler and handler releases the objects they reference.
        /// </summary>
        private void clearMembers()
        {
            Descriptor = null;
            Enabler = null;
            Handler = null;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                clearMembers();
            }
        }
        
        /// <summary>
        /// Calls Dispose(true) so overrides in derived classes also run, then suppresses
        /// finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        private ItemActionDescriptor m_descriptor;
        private ItemActionEnabler m_enabler;
        private ItemActionHandler m_handler;
        private ItemActionEnablementChangedListener m_itemActionEnablementChanged;
        private string m_itemName;
    }


    /// <summary>
    /// Actions that work on selected list items: both constructors replace any enabler with
    /// checkForSelectedItems and, on failure, clear members before rethrowing.
    /// </summary>
    public class BaseItemAction : BaseAction
	{
        public BaseItemAction(string itemName, ItemActionHandler handler) : base(itemName, handler)
        {
            try
            {
                Enabler = checkForSelectedItems;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        public BaseItemAction(string itemName) : base(itemName)
        {
            try
            {
                Enabler = checkForSelectedItems;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Returns true only when at least one list item is selected, and a null selection counts
        /// as none; for example, Count 0 gives false and Count 2 gives true.
        /// </summary>
        protected bool checkForSelectedItems(ItemAction action, ListView.SelectedIndexCollection selection)
        {
            bool flag = false;
            if (selection != null && selection.Count > 0)
            {
                flag = true;
            }
            GC.KeepAlive(this);
            return flag;
        }
	}


	/// <summary>
	/// Actions that add a new item; unlike BaseItemAction, it keeps the caller's enabler, or none
	/// when the overload omits it.
	/// </summary>
	public class AddItemAction : BaseAction
	{
        public AddItemAction(string addLabel, string itemName, ItemActionHandler handler, ItemActionEnabler enabler) : base(itemName, handler, enabler)
        {
            try
            {
                initialize(addLabel);
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }

        public AddItemAction(string addLabel, string itemName, ItemActionHandler handler) : base(itemName, handler)
        {
            try
            {
                initialize(addLabel);
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }

        private void initialize(string addLabel)
        {
            Descriptor.Icon = ItemActionsResources.Add;
            // With addLabel "Add" and item name "column", the label becomes "Add column...", which
            // is also used as the tooltip.
            Descriptor.Label = addLabel + " " + ItemName + "...";
            Descriptor.ToolTip = Descriptor.Label;
            Descriptor.VisibleAsButton = true;

            GC.KeepAlive(this);
        }
	}


	public partial class RemoveItemAction : BaseItemAction
	{
		/// <summary>
		/// Remove uses the round remove icon, shows as a button and binds the Delete key, which
		/// ActionMenuItem appends to the menu text.
		/// </summary>
		private void initialize()
		{
			Descriptor.Icon = ItemActionsResources.Remove;
			Descriptor.Label = "Remove " + ItemName;
			Descriptor.ToolTip = Descriptor.Label;
			Descriptor.VisibleAsButton = true;
			Descriptor.Shortcut = Keys.Delete;

            GC.KeepAlive(this);
		}
	}

    public partial class RenameItemAction : BaseItemAction
    {
		private void initialize()
		{
			Descriptor.Label = "Rename " + ItemName + "...";
			Descriptor.ToolTip = Descriptor.Label;
			// Rename sets no icon and is not shown as a button; its Rename style and F2 shortcut
			// set it apart.
			Descriptor.Style = ItemActionStyle.Rename;
			Descriptor.VisibleAsButton = false;
			Descriptor.Shortcut = Keys.F2;

            GC.KeepAlive(this);
		}
    }

    public partial class MoveUpItemAction : BaseItemAction
    {
		private void initialize()
		{
			// Move up and Move down differ only in icon and label text, and neither binds a
			// shortcut.
			Descriptor.Icon = ItemActionsResources.Up;
			Descriptor.Label = "Move up " + ItemName;
			Descriptor.ToolTip = Descriptor.Label;
			Descriptor.VisibleAsButton = true;

            GC.KeepAlive(this);
		}
    }

    public partial class MoveDownItemAction : BaseItemAction
    {
        private void initialize()
        {
            Descriptor.Icon = ItemActionsResources.Down;
            Descriptor.Label = "Move down " + ItemName;
            Descriptor.ToolTip = Descriptor.Label;
            Descriptor.VisibleAsButton = true;

            GC.KeepAlive(this);
        }
    }
}
