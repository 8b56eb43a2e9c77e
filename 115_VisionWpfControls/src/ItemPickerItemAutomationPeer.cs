/*
 * Represents one ItemPicker entry to UI Automation as a list item that answers the selection-item
 * pattern. IsSelected mirrors the item. Add and Remove change the flag only when it would differ,
 * and Select asks the parent picker to make this the single selection. The selection container is
 * the parent picker's provider, or null when the item has no parent.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Vision.Wpf.Controls
{
    internal class ItemPickerItemAutomationPeer
        : FrameworkElementAutomationPeer, ISelectionItemProvider
    {        
        public ItemPickerItemAutomationPeer(ItemPickerItem owner) : base(owner)
        {
        }

        /// <summary>
        /// The cast is safe because the constructor only accepts an ItemPickerItem.
        /// </summary>
        private ItemPickerItem OwnerItem => (ItemPickerItem)base.Owner;

        public bool IsSelected => OwnerItem.IsSelected;

        public IRawElementProviderSimple SelectionContainer
        {
            get
            {
                if (OwnerItem.ParentItemPicker == null)
                {
                    return null;
                }

                var parentPeer = CreatePeerForElement(OwnerItem.ParentItemPicker);
                return ProviderFromPeer(parentPeer);
            }
        }

        public override object GetPattern(PatternInterface patternInterface)
        {

            if (patternInterface == PatternInterface.SelectionItem)
            {
                return this;
            }


            return base.GetPattern(patternInterface);
        }

        public void AddToSelection()
        {
            if (!IsSelected)
            {
                OwnerItem.IsSelected = true;
            }
        }

        public void RemoveFromSelection()
        {
            if (IsSelected)
            {
                OwnerItem.IsSelected = false;
            }
        }

        public void Select()
        {
            // Needs a ParentItemPicker, which is used with no null check.
            OwnerItem.ParentItemPicker.MakeSingleSelection(OwnerItem);
        }

        protected override string GetClassNameCore()
        {
            return "ItemPickerItem";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.ListItem;
        }
    }
}
