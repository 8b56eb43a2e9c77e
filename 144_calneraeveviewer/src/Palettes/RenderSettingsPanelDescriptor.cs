/*
 * Describes the render settings panel to the browser with its id, label, category and two icon
 * resolutions, and creates a RenderSettingsPanelAdapter that carries the same id.
 */
using calnera.foundation;
using System.Text;
using calnera.browser;
using BrowserControls;
using calnera.eveviewer.Properties;

namespace calnera.eveviewer.Palettes
{
    class RenderSettingsPanelDescriptor : PanelDescriptor
    {
        public RenderSettingsPanelDescriptor()
        {
            id = "objectstoreui.palette.objectsettings";
            label = "4D Render Settings";
            Category = "4D Viewer";
            image = new MultiresolutionImage(Resources.render_settings_icon_16,
                                  Resources.render_settings_icon_32);
        }

        public override PanelAdapter CreatePanelAdapter()
        {
            return new RenderSettingsPanelAdapter(id);
        }
    }
}
