/*
 * Menu and toolbar contribution under Analysis and the basic actions toolbar. Running it hands off
 * entirely to AggregationWindowController.ShowInstance and ignores the viewer context and user
 * data.
 */
using calnera.analysisui.aggregation;
using calnera.analysisui.Properties;
using calnera.analysisui.Resources;
using calnera.browser;
using calnera.browser.menus;
using BrowserControls;

namespace calnera.analysisui.actions;

class AggregationWindowAction : UIContributionInfo
{
    public AggregationWindowAction()
    {
        id = AnalysisActions.ShowAggregationWindow;
        label = ResourceStrings.AggregationWindowAction_Label;
        menubarPath = MenuEntryIds.Combine("Analysis", "_start");
        toolbarPath = "Actions:Basic";
        tooltip = ResourceStrings.AggregationWindowAction_Tooltip;
        // One SVG source plus raster icons at 16, 24, 32 and 48 pixels.
        image = new MultiresolutionImage(Properties.Resources.aggregation_icon_svg, [
            Properties.Resources.aggregation_icon_16, Properties.Resources.aggregation_icon_24, Properties.Resources.aggregation_icon_32, Properties.Resources.aggregation_icon_48
        ]);
        sortLabel = "B2";
    }

    public override void Run(ViewerContext viewerContext, object? userData)
    {
        // No document or experiment check happens here.
        AggregationWindowController.ShowInstance();
    }
}
