/*
 * Exposes an ExtendedItemsControl to UI Automation as a list. Its children are peers for those
 * items that are themselves UI elements and currently visible.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;

namespace Vision.Wpf.Controls.Automation
{
	public class ExtendedItemsControlAutomationPeer : FrameworkElementAutomationPeer
	{
		public ExtendedItemsControlAutomationPeer(FrameworkElement owner)
			: base(owner)
		{
		}

		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.List;
		}

		protected override List<AutomationPeer> GetChildrenCore()
		{
			List<AutomationPeer> list = new List<AutomationPeer>();
			// The owner must really be an ExtendedItemsControl, even though the constructor
			// accepts any FrameworkElement; any other owner throws here when children are
			// requested.
			foreach (object item in ((ExtendedItemsControl)Owner).Items)
			{
				UIElement element = item as UIElement;
				// Plain data items and hidden elements are skipped, so they never appear in the
				// automation tree.
				if (element != null && element.IsVisible)
				{
					AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(element);
					list.Add(peer);
				}
			}
			return list;
		}
	}
}
