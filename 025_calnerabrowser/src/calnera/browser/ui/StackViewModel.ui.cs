using System;
using calnera.visionui;

namespace calnera.browser
{
    public partial class StackViewModel
    {
        private ObjectViewSettings m_objectSettings = new ObjectViewSettings { ShowObjects = true };

        /// <summary>
        /// The objects the view shows (store, filters, visibility). A value: a changed copy set
        /// back is told to the viewer context (<see cref="ViewerContext.ObjectSettingsChanged"/>)
        /// when it differs.
        /// </summary>
        public ObjectViewSettings ObjectSettings
        {
            get => m_objectSettings;
            set
            {
                if (m_objectSettings == value)
                    return;
                m_objectSettings = value;
                (ViewModelEventHandler as ViewerContext)?.fireObjectSettingsChanged();
            }
        }
    }

    public partial class ViewerContext
    {
        /// <summary>The object settings of the context's stack view changed.</summary>
        public event EventHandler ObjectSettingsChanged;

        internal void fireObjectSettingsChanged()
        {
            ObjectSettingsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
