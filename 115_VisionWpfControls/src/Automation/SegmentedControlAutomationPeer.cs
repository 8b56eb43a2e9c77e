/*
 * Presents a Selector-based segmented control to UI Automation. Each of its items gets a
 * SegmentItemAutomationPeer, so items appear as list items.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;

namespace Vision.Wpf.Controls.Automation
{
	internal class SegmentedControlAutomationPeer : SelectorAutomationPeer
	{
		public SegmentedControlAutomationPeer(Selector owner)
			: base(owner)
		{
		}

		protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
		{
			return new SegmentItemAutomationPeer(item, this);
		}
	}
}
