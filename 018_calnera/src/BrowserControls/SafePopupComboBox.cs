using System;
using System.Windows.Forms;
using PopupControl;

namespace BrowserControls
{
    /// <summary>
    /// A popup combo box that may be used without a drop-down control, or after it was disposed:
    /// then dropping down shows nothing and the owner's Click handler opens its own menu.
    /// </summary>
    public class SafePopupComboBox : PopupComboBox
    {
        protected override void OnDropDown(EventArgs e)
        {
            if (DropDownControl == null || DropDownControl.IsDisposed)
                return;
            base.OnDropDown(e);
        }
    }
}
