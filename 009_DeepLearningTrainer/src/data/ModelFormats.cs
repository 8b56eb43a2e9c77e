/*
 * Model formats, with ONNX fixed at 0 and CZANN implicitly 1.
 */
using Vision.Wpf.Controls;

namespace DeepLearningTrainer.data
{
    public enum ModelFormats
    {
        ONNX = 0,
        CZANN,
    }
}
