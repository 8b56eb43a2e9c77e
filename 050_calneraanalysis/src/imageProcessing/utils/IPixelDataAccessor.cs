using calnera.analysis.core;
using System;

namespace calnera.analysis.imageProcessing.utils
{
    /// <summary>
    /// Interface for accessing pixel data of an image.
    /// </summary>
    public interface IPixelDataAccessor : IDisposable
    {
        /// <summary>
        /// The index is a long, so pixel counts may exceed int range.
        /// </summary>
        double GetValue(long index);
        void SetValue(long index, double value);
    }
}
