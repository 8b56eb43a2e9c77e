/*
 * Exposes an ItemPicker to UI Automation with the selection and expand/collapse patterns. The
 * selection always allows several items and never requires one. Selected items are mapped to their
 * generated containers and then to providers. Expand and Collapse open and close the picker's
 * drop-down, and the reported state follows IsDropDownOpen. Children are the peers of generated
 * ItemPickerItem containers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Vision.Wpf.Controls
{
    internal class ItemPickerAutomationPeer
        : FrameworkElementAutomationPeer, ISelectionProvider, IExpandCollapseProvider
    {
        public ItemPickerAutomationPeer(ItemPicker owner) : base(owner)
        {
        }

        /// <summary>
        /// The as-cast yields null only for an owner that is not an ItemPicker, which the
        /// constructor rules out.
        /// </summary>
        private ItemPicker ItemPicker => base.Owner as ItemPicker;

        public bool CanSelectMultiple => true;

        public bool IsSelectionRequired => false;

        /// <summary>
        /// Only two states are reported; this control is never reported as partially expanded or as
        /// a leaf node.
        /// </summary>
        public ExpandCollapseState ExpandCollapseState => ItemPicker.IsDropDownOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;

        public override object GetPattern(PatternInterface patternInterface)
        {

            if (patternInterface == PatternInterface.Selection)
            {
                return this;
            }

            if (patternInterface == PatternInterface.ExpandCollapse)
            {
                return this;
            }


            return base.GetPattern(patternInterface);
        }

        public IRawElementProviderSimple[] GetSelection()
        {
            var owner = (ItemPicker)base.Owner;
            var selectedItems = owner.SelectedItems.Cast<object>();

            if (selectedItems != null && selectedItems.Any())
            {
                // Selected items with no generated container give null and are dropped, so the
                // array can hold fewer entries than SelectedItems.
                return
                    selectedItems.Select(i => owner.ItemContainerGenerator.ContainerFromItem(i) as UIElement)
                    .Where(c => c != null).Select(CreatePeerForElement)
                    .Where(i => i != null).Select(ProviderFromPeer).ToArray();
            }

            return Array.Empty<IRawElementProviderSimple>();
        }

        public void Collapse()
        {
            ItemPicker.CloseDropDown();
        }

        public void Expand()
        {
            ItemPicker.OpenDropDown();
        }

        protected override string GetClassNameCore()
        {
            return "ItemPicker";
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            var owner = (ItemPicker)this.Owner;
            var children = new List<AutomationPeer>();

            // Children are listed only after container generation completes; until then the list
            // is empty.
            if (owner.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {                
                foreach (var item in owner.Items)
                {
                    // Items whose container is missing or is not an ItemPickerItem are skipped.
                    if (owner.ItemContainerGenerator.ContainerFromItem(item) is ItemPickerItem container)
                    {
                        var peer = CreatePeerForElement(container);
                        if (peer != null)
                        {
                            children.Add(peer);
                        }
                    }
                }
            }

            return children;
        }
    }    
}
