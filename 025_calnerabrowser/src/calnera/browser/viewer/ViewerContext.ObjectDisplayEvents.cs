using System;

namespace calnera.browser
{
    public partial class ViewerContext
    {
        /// <summary>The object view settings of the stack view changed (which objects show and how they are filtered).</summary>
        public event EventHandler ObjectSettingsChanged;

        /// <summary>The styles objects are drawn with changed.</summary>
        public event EventHandler ObjectStylesChanged;

        public void fireObjectSettingsChanged()
        {
            ObjectSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void fireObjectStylesChanged()
        {
            ObjectStylesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
