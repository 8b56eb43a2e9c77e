/*
 * A window peer for an UndockedWindow that reports the automation ID of its ContentOwner whenever
 * that value is a string, and falls back to the base window ID when there is no owner.
 */
using System.Windows;
using System.Windows.Automation.Peers;

namespace Vision.Wpf.Controls
{
    internal class UndockedWindowAutomationPeer
        : WindowAutomationPeer
    {
        public UndockedWindowAutomationPeer(UndockedWindow owner) : base(owner)
        {
        }

        protected override string GetAutomationIdCore()
        {
            if (base.Owner is UndockedWindow undockedWindow)
            {
                if (undockedWindow.ContentOwner?.GetValue(System.Windows.Automation.AutomationProperties.AutomationIdProperty) is string automationId)
                {
                    return automationId;
                }
            }

            return base.GetAutomationIdCore();
        }
    }
}
