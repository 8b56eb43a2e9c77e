/*
 * Automation peer for one item of a segmented control. It is reported as a list item with its own
 * class name and linked to the parent selector peer for selection handling.
 */
using System.Windows.Automation.Peers;

namespace Vision.Wpf.Controls.Automation
{
	internal class SegmentItemAutomationPeer : SelectorItemAutomationPeer
	{
		public SegmentItemAutomationPeer(object owner, SegmentedControlAutomationPeer selectorAutomationPeer)
			: base(owner, selectorAutomationPeer)
		{
		}

		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.ListItem;
		}

		protected override string GetClassNameCore()
		{
			return "SegmentItem";
		}
	}
}
