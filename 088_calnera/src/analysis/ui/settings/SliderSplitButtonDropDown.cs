/*
 * Takes keyboard focus and mouse capture whenever it is shown or clicked, so mouse messages keep
 * reaching the drop-down even while the pointer is outside it.
 */
using System.Windows.Forms;

namespace calnera.analysis.ui.settings
{
    internal class SliderSplitButtonDropDown : ToolStripDropDown
    {

        protected override void SetVisibleCore(bool visible)
        {
            base.SetVisibleCore(visible);
            
            if (visible)
            {
                Focus();
                Capture = true;
            }
        }

        protected override void OnMouseDown(MouseEventArgs mea)
        {
            base.OnMouseDown(mea);
            Focus();
            Capture = true;
        }
    }
}
