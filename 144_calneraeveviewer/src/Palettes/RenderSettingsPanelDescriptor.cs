using calnera.foundation;
using System.Text;
using calnera.browser;
using BrowserControls;
using calnera.eveviewer.Properties;

namespace calnera.eveviewer.Palettes
{
    /// <summary>
    /// Registers the 4D render settings panel under the 4D viewer category.
    /// </summary>
    class RenderSettingsPanelDescriptor : PanelDescriptor
    {
        public RenderSettingsPanelDescriptor()
        {
            // The id comes from the ObjectSettings panel entry and is handed to every adapter
            // created here.
            id = UniqueIDs.PanelID.ObjectSettings.value;
            label = "4D Render Settings";
            Category = UIFoundation.GetString(UIStrings.TITLE_Category_4DViewer);
            image = new IconImage(Resources.render_settings_icon_16,
                                  Resources.render_settings_icon_32);
        }

        public override PanelAdapter CreatePanelAdapter()
        {
            return new RenderSettingsPanelAdapter(id);
        }
    }
}
