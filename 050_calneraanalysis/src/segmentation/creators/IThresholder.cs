/*
 * Internal interface: Init gives the implementation a processing block, and Valid gives a true or
 * false answer for a single index.
 */
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.processing.execution;

namespace calnera.analysis.segmentation.creators
{
    interface IThresholder
    {
        void Init(calnera.processing.data.ProcessingBlock block);
        bool Valid(int index);
    }
}
