/*
 * Defines the menu entry that opens the intensity profiler, taking its id, label, menu path and
 * icon from resources; running it shows the profiler window for the given viewer context.
 */
using System;

using calnera.browser;
using BrowserControls;

namespace calnera.IntensityProfiler
{
    class IntensityProfilerAction : UIContributionInfo
    {
        public IntensityProfilerAction()
            : base()
        {
            id = "intensityProfiler";
            label = Resources.IntensityProfiler_action_label;
            menubarPath = Resources.IntensityProfiler_MenubarPath;
            image = Resources.intensity_profile_icon;
        }

        public override void Run(ViewerContext viewerContext, Object userData)
        {
            IntensityProfilerWindow.ShowInstance(viewerContext);
        }
    }
}
