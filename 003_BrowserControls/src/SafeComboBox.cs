using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// Combo box that keeps its selection while the mouse wheel turns over it closed: the wheel
    /// only moves through the list while it is dropped down, so scrolling over a settings panel
    /// does not change its values.
    /// </summary>
    public class SafeComboBox : ComboBox
    {
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (DroppedDown)
            {
                base.OnMouseWheel(e);
                return;
            }

            // Marked handled so the native control does not act on the wheel either.
            if (e is HandledMouseEventArgs handled)
                handled.Handled = true;
        }
    }
}
