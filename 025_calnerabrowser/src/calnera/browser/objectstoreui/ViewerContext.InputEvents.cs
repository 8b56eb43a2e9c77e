using System;
using System.Windows.Forms;

namespace calnera.browser
{
    public partial class ViewerContext
    {
        // The mouse and key input of the viewer showing this context (the control its viewer takes
        // the mouse with); mouse tools listen here while they are active. A handler added while no
        // viewer shows the context receives nothing.
        public event MouseEventHandler MouseMove { add { MouseControl(c => c.MouseMove += value); } remove { MouseControl(c => c.MouseMove -= value); } }
        public event MouseEventHandler MouseUp { add { MouseControl(c => c.MouseUp += value); } remove { MouseControl(c => c.MouseUp -= value); } }
        public event MouseEventHandler MouseDown { add { MouseControl(c => c.MouseDown += value); } remove { MouseControl(c => c.MouseDown -= value); } }
        public event MouseEventHandler MouseWheel { add { MouseControl(c => c.MouseWheel += value); } remove { MouseControl(c => c.MouseWheel -= value); } }
        public event EventHandler MouseLeave { add { MouseControl(c => c.MouseLeave += value); } remove { MouseControl(c => c.MouseLeave -= value); } }
        public event EventHandler MouseEnter { add { MouseControl(c => c.MouseEnter += value); } remove { MouseControl(c => c.MouseEnter -= value); } }
        public event KeyEventHandler KeyDown { add { MouseControl(c => c.KeyDown += value); } remove { MouseControl(c => c.KeyDown -= value); } }
        public event KeyEventHandler KeyUp { add { MouseControl(c => c.KeyUp += value); } remove { MouseControl(c => c.KeyUp -= value); } }

        private void MouseControl(Action<Control> hook)
        {
            Control control = calnera.BrowserUI.ViewerManager?.getViewer(this)?.getMouseControl();
            if (control != null)
                hook(control);
        }
    }
}
