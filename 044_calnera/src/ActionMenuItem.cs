/*
 * Menu-item counterpart of ActionButton: it takes its text from the action label and appends the
 * shortcut key name in parentheses when one is set. It keeps the action in Tag and tracks its
 * enablement events until Dispose unsubscribes.
 */
using System;
using System.Windows.Forms;

using calnera.browser;

internal class ActionMenuItem : ToolStripMenuItem
{
	public ActionMenuItem(ItemAction action) : base(action.Descriptor.Label)
	{
	    try
	    {
	        if (action.Descriptor.Shortcut != Keys.None)
	        {
	            // For example, a label "Remove item" with Keys.Delete becomes "Remove item
	            // (Delete)".
	            Text += "  (" + Convert.ToString(action.Descriptor.Shortcut) + ")";
	        }

	        Tag = action;
	        Enabled = true;

	        action.ItemActionEnablementChanged += updateEnablement;
	        GC.KeepAlive(this);
	    }
		catch
		{
            base.Dispose(true);
            throw;
			
		}
	}

    private void detachAction()
    {
        ItemAction action = (Tag as ItemAction);
        if (action != null)
        {
            action.ItemActionEnablementChanged -= updateEnablement;
        }
        GC.KeepAlive(this);
    }

	protected void updateEnablement(ItemAction action, bool enabled)
	{
		Enabled = enabled;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				detachAction();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			base.Dispose(false);
		}
	}
}
