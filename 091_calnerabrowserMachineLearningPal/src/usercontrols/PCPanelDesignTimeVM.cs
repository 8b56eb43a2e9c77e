/*
 * Builds a panel view model preset with three named channels and fixed smoothing, threshold,
 * training and preview-mode values, using a design-time command site.
 */
using System.Collections.Generic;
using System.Windows.Media;
using calnera.browser.MachineLearningPalette.viewmodels;
using Vision.Wpf.Controls;

namespace calnera.browser.MachineLearningPalette.usercontrols {
    public class PCPanelDesignTimeVM : PCPanelViewModel
    {
        public PCPanelDesignTimeVM() : base(new DesignTimeCommandSite())
        {
            var defChannel1 = new Channel(0);
            // Each brush runs from black to the channel colour at a 90-degree angle; the channel
            // numbers 0, 1 and 2 match their position in the list.
            defChannel1.ChannelColor = new LinearGradientBrush(Colors.Black, Colors.Blue, 90);
            defChannel1.Name = "Channel 1";

            var defChannel2 = new Channel(1);
            defChannel2.ChannelColor = new LinearGradientBrush(Colors.Black, Colors.Red, 90);
            defChannel2.Name = "Channel 2";
            
            var defChannel3 = new Channel(2);
            defChannel3.ChannelColor = new LinearGradientBrush(Colors.Black, Colors.Yellow, 90);
            defChannel3.Name = "Channel 3";
            
            // The list is assigned only after all three channels are configured, so the property
            // receives fully set channels.
            Channels = new List<Channel>{defChannel1, defChannel2, defChannel3};
            Smoothing = 1.6;
            Threshold = 0.7;
            CanTrain = true;
            SelectedPreviewMode = PreviewModeOff;
        }
    }
}
