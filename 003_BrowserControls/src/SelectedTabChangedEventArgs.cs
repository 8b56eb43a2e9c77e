/*
 * Event data carrying the TabStripButton that became selected, fixed at construction.
 */
using System;

namespace BrowserControls;

public class SelectedTabChangedEventArgs : EventArgs
{
    public readonly TabStripButton SelectedTab;
    public SelectedTabChangedEventArgs(TabStripButton tab)
    {
        SelectedTab = tab;
    }
}
