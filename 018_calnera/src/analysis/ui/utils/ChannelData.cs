using calnera.analysis.core;
// using calnera.analysis.types; (no such namespace; nothing of it is used here)
// using calnera.ClrRuntime; (no such namespace; nothing of it is used here)
// using calnera.Common; (no such namespace; nothing of it is used here)
using calnera.ImageAbstraction;
// using calnera.ObjectStore; (no such namespace; nothing of it is used here)
// using calnera.visionUI.viewmodels.documentview; (no such namespace; nothing of it is used here)
using System.Runtime.CompilerServices;
// using Vision.Workbench.ImageCore.Interop; (no such namespace; nothing of it is used here)
// using Image = calnera.ImageAbstraction.Image; (calnera.ImageAbstraction has no Image; the alias is not used)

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
