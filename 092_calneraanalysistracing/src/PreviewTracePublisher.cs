/*
 * Exposes the preview object publisher through the `ITracePublisher` interface, so traced objects
 * are published into a preview result by `PreviewObjectPublisher`; it adds nothing but
 * constructors.
 */
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.publishers;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
// using calnera.objectstore.StoreEvents; (not in this code base; nothing of it is used here)

namespace calnera.analysis.tracing
{
  public class PreviewTracePublisher : PreviewObjectPublisher, ITracePublisher
  {
    /// <summary>
    /// Equivalent to the other constructor with `meshObjects` false.
    /// </summary>
    public PreviewTracePublisher(IAnalysisMeshing meshing, ObjectStorage sourceStorage,
      Extent targetExtent, PreviewResult result, string outputTag, string layerId)
      : base(meshing, sourceStorage, targetExtent, result, outputTag, layerId, false)
    {

    }

    /// <summary>
    /// Forwards every argument, including `meshObjects`, to the base unchanged.
    /// </summary>
    public PreviewTracePublisher(IAnalysisMeshing meshing, ObjectStorage sourceStorage,
      Extent targetExtent, PreviewResult result, string outputTag, string layerId, bool meshObjects)
      :base(meshing, sourceStorage, targetExtent, result, outputTag, layerId, meshObjects)
    {

    }
  }
}
