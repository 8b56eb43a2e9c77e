using System.Buffers;
// using calnera.ImageAbstraction.file; (not in this code base; nothing of it is used here)
// using calnera.ImageAbstraction.imageProcessing; (not in this code base; nothing of it is used here)
// using calnera.Common; (not in this code base; nothing of it is used here)
using calnera.ImageAbstraction;

namespace calnera.analysis.binaryImageToImage.operations
{
    /// <summary>
    /// Undefined is -1, so Correct is 0 and default(ChannelAction) is Correct, not Undefined.
    /// </summary>
    public enum ChannelAction { Undefined = -1, Correct, Keep, Skip }

    /// <summary>
    /// Undefined is explicitly 0, which makes it the default value.
    /// </summary>
    public enum BackgroundSubtractionOutputMode { Undefined = 0, NewFile, NewScope, ExistingScope, NewChannel, Inplace }
}
