using System.Windows.Forms;

namespace BrowserControls;

/// <summary>
/// A tab of a tab strip; SelectedTabChangedEventArgs carries the one that became selected.
/// </summary>
public class TabStripButton : ToolStripButton
{
}
