/*
 * Registers the clipping palette under the "4D Viewer" category, with its id, label and 16 and 32
 * pixel icons, and creates the matching adapter when the host asks for the panel.
 */
using System.Windows;

using calnera.browser;

using BrowserControls;

namespace calnera.eveviewer.Palettes;

using Properties;

class ClippingPanelDescriptor : PanelDescriptor
{
    public ClippingPanelDescriptor()
    {
        ((UIContributionInfo)this).id = "eveviewer.palette.clipping";
        ((UIContributionInfo)this).label = "4D Clipping";
        base.Category = "4D Viewer";
        ((UIContributionInfo)this).image = new MultiresolutionImage(Resources.clipping_icon_16, Resources.clipping_icon_32);
    }

    public override PanelAdapter CreatePanelAdapter()
    {
        // The adapter is given the same id the descriptor registered.
        return new ClippingPanelAdapter(((UIContributionInfo)this).id);
    }
}
