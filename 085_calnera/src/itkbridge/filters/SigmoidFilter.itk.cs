using System;
using calnera.itkadapter;
using calnera.processing;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.itkbridge.filters
{
    partial class SigmoidFilter
    {
        /// <summary>
        /// The sigmoid (max - min) / (1 + exp(-(x - Beta) / Alpha)) + min, over the range of the
        /// pixel type.
        /// </summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            double maximum = pixelType == calnera.ImageAbstraction.PixelType.UInt8 ? byte.MaxValue : ushort.MaxValue;
            return ItkFilterReference.Create(ImageToImageIdentifiers.SigmoidFilterID, new SigmoidSettings { Mean = Beta, Difference = Alpha, Minimum = 0, Maximum = maximum });
        }
    }
}
