using calnera.analysis.core;
using calnera.analysis.types;
using calnera.ClrRuntime;
using calnera.Common;
using calnera.ImageAbstraction;
using calnera.ObjectStore;
using calnera.visionUI.viewmodels.documentview;
using System.Runtime.CompilerServices;
using Vision.Workbench.ImageCore.Interop;
using Image = calnera.ImageAbstraction.Image;

namespace calnera.analysis.ui.utils
{
    /// <summary>
    /// Pixel statistics for one image channel: the value picked, with the minimum and maximum for
    /// its pixel type.
    /// </summary>
    public class ChannelData
    {
        public InputId Channel;
        public string ChannelName;
        public PixelType PixelType;
        public double Value;
        public double Min;
        public double Max;
    }
}
