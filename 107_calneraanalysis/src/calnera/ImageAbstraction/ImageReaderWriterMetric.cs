/*
 * Reader/writer metric that also records a required Source string, set at initialization.
 */
#nullable disable
using calnera.ImageAbstraction;

namespace calnera.ImageAbstraction
{
    public class ImageReaderWriterMetric : ReaderWriterMetric
    {
        public required string Source { init; get; }
    }
}
