namespace Vision.Wpf.Controls;

using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Vision.Wpf.Controls.Automation;

/// <summary>
/// This control extends <seealso cref="ItemsControl"/>.
/// </summary>
public class ExtendedItemsControl : ItemsControl
{
    /// <summary>
    /// Creates the <seealso cref="AutomationPeer"/> for the current <seealso cref="ExtendedItemsControl"/>.
    /// </summary>
    /// <returns>An <seealso cref="ExtendedItemsControlAutomationPeer"/>.</returns>
    protected override AutomationPeer OnCreateAutomationPeer() => new ExtendedItemsControlAutomationPeer(this);
}
