/*
 * Describes the opacity palette: its id, category and label depend on whether the product is the
 * VR edition, and it carries an icon with one larger alternative image.
 */
using static calnera.Browser;
using ShareUI.Contributions.Action;
using System.Drawing;

namespace calnera.browser.opacity.ui
{
    class OpacityPanelDescriptor : PanelDescriptor
    {
        public OpacityPanelDescriptor()
        {
            if(Product.IsVR)
            {
                id = "calnera.browser.opacity.OpacityPalette";
                Category = "Virtual Reality";
                label = "VR Opacity Settings";
            }
            else
            {
                id = "eveviewer.palette.channels";
                Category = "4D Viewer";
                label = "4D Opacity Settings";
            }

            this.image = new BrowserControls.MultiresolutionImage(
                                    Properties.Resources.palette_opacity_16, 
                                    new Image[] {
                                        Properties.Resources.palette_opacity_32, 
                                    });

            CanResize = true;

        }

        /// <summary>
        /// The adapter gets the id chosen in the constructor, so the VR and standard products
        /// register the panel under different ids.
        /// </summary>
        public override PanelAdapter CreatePanelAdapter()
        {
            return new OpacityPanelAdapter(id);
        }
    }
}
