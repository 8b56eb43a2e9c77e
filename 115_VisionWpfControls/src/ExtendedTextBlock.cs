namespace Vision.Wpf.Controls;

using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Vision.Wpf.Controls.Automation;

/// <summary>
/// This control extends the <seealso cref="TextBlock"/>.
/// </summary>
public class ExtendedTextBlock : TextBlock
{
    /// <summary>
    /// Creates the <seealso cref="AutomationPeer"/> for the current <seealso cref="ExtendedTextBlock"/>.
    /// </summary>
    /// <returns>An <seealso cref="ExtendedTextBlockAutomationPeer"/>.</returns>
    protected override AutomationPeer OnCreateAutomationPeer() => new ExtendedTextBlockAutomationPeer(this);
}
