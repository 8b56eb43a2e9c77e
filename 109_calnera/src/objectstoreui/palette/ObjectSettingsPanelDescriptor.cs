/*
 * Describes the Object Settings panel in the View category, with its id, label and an icon set at
 * four resolutions, and builds the adapter that displays it.
 */
using calnera.browser;
using BrowserControls;

namespace calnera.objectstoreui.palette
{
    class ObjectSettingsPanelDescriptor : PanelDescriptor
    {
        public ObjectSettingsPanelDescriptor()
            : base()
        {
            id = "objectstoreui.palette.objectsettings";
            label = "Object Settings";
            Category = "View";
            image = new MultiresolutionImage(Resources.objects_settings_icon_16,
                new System.Drawing.Image[] { Resources.objects_settings_icon_24,
                Resources.objects_settings_icon_32, Resources.objects_settings_icon_48});
        }

        /// <summary>
        /// Each call makes a new adapter keyed by this descriptor's id.
        /// </summary>
        public override PanelAdapter CreatePanelAdapter()
        {
            return new ObjectSettingsPanelAdapter(this.id);
        }
    }
}
