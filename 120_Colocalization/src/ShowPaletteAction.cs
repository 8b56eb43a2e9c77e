/*
 * Adds a menu entry labelled "Colocalization..." under Analysis/Visualization. Its Run opens the
 * colocalization palette by its string id.
 */
using calnera.browser;
using static calnera.BrowserUI;
using BrowserControls;
using Colocalization.Properties;

namespace Colocalization
{
    class ShowPaletteAction : UIContributionInfo
    {
        private const string SHOW_COLOC_PALETTE_ACTION_ID = "colocalization.showColocPalette";

        public ShowPaletteAction() 
        {
            id = SHOW_COLOC_PALETTE_ACTION_ID;
            label = "Colocalization...";
            menubarPath = "Analysis/Visualization";
            image = Resources.coloc_icon;
        }

        public override void Run(ViewerContext context, object userData)
        {
            // This id has to equal the one ColocalizationPlugin passes to RegisterPanel, so that
            // this palette is the one shown.
            PaletteManager.showPalette("colocalization.palette.coloc");
        }
    }
}
