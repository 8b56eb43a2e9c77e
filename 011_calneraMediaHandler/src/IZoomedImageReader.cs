/*
 * Declares pyramid access: listing a scope's zoom layers and reading from one layer with a byte
 * mask, whose support IsMaskingSupported reports.
 */
using System.Collections.Generic;

namespace calnera.MediaHandler
{
    public interface IZoomedImageReader
    {
        IEnumerable<PyramidLayer> GetPyramidLayers(int scopeIndex);

        void ReadFromPyramidLayer(PyramidLayer pyramidLayer, ImageReaderRequest request, ImageBuffer imageBuffer, byte[] mask);

        bool IsMaskingSupported { get; }
    }
}
