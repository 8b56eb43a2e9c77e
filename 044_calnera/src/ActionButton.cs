/*
 * Wraps an ItemAction in a small image button. The action's descriptor supplies the four state
 * images, and the button keeps the action in Tag. It follows the action's enablement events until
 * it is disposed, when it unsubscribes so the action no longer holds a reference to the button.
 */
using System.Windows.Forms;
using calnera.browser;
using BrowserControls;


internal class ActionButton : ImageButton
{

	public ActionButton(ItemAction action)
	{
	    try
	    {
	        this.ImageNormal = action.Descriptor.Icon.Normal;
	        this.ImageHot = action.Descriptor.Icon.Hot;
	        this.ImagePushed = action.Descriptor.Icon.Pushed;
	        this.ImageDisabled = action.Descriptor.Icon.Disabled;

	        // The base size is 16 by 16 pixels, scaled by the screen DPI factor, and each margin
	        // side is 3 scaled pixels.
	        this.Size = ScreenInfo.ScaleSizeByDpiScale(new System.Drawing.Size(16, 16));
	        this.Anchor = AnchorStyles.None;
	        this.Margin = new Padding(ScreenInfo.ScaleValueByDpiScale(3));
	        this.Enabled = true;
	        this.Tag = action;

	        action.ItemActionEnablementChanged += updateEnablement;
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
        Tag = null;
    }

    protected void updateEnablement(ItemAction action, bool enabled)
	{
		this.Enabled = enabled;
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
