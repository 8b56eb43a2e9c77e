/*
 * Registers the camera panel under the id "camerapanel.ui" with its label, category and icon, and
 * creates a CameraPanelAdapter with that id on request.
 */
namespace calnera.browser.CameraPanel;

using BrowserControls;

using calnera.browser.CameraPanel.Properties;

internal class CameraPanelDescriptor : PanelDescriptor
{
    public CameraPanelDescriptor()
        : base()
    {
        label = "4D View Control";
        Category = "4D Viewer";
        image = new MultiresolutionImage(Resources.view_control_color_16);
        id = "camerapanel.ui";
    }

    public override PanelAdapter CreatePanelAdapter()
    {
        return new CameraPanelAdapter(id);
    }
}
