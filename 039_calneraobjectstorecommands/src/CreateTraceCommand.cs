/*
 * Creates a trace object from a layout, or from an empty layout when none is given, pinned to one
 * frame. The layout and the object point at each other. The bounding-box geometry comes from the
 * layout measured with the pixel size of the scope's image, or the default pixel size when there
 * is no scope or image. Every id the layout's trace references becomes a child that carries only
 * that id.
 */
using calnera.browser;
using calnera.ImageAbstraction;
using System.Collections.Generic;
using System.Linq;

using calnera.objectstore.geometry;
using calnera.objectstore.features;

namespace calnera.objectstore.commands
{
    public class CreateTraceCommand : AbstractCreateObjectCommand
    {
        private TraceLayout m_layout;
        private int m_frame;

        public CreateTraceCommand(Document document, TraceLayout layout, int frame)
            : base(document)
        {
            m_layout = layout ?? new TraceLayout();
            m_frame = frame;
        }

        public string Name { get; set; }

        override public string getDescription()
        {
            return "New track object";
        }

        protected override StorageObject CreateObject(IObjectStoreCommands commands)
        {
            var objTrace = new TraceObject();

            // The link goes both ways: the layout points to the object and the object to the
            // layout.
            m_layout.TraceObject = objTrace;
            objTrace.Layout = m_layout;
            objTrace.Name = string.IsNullOrEmpty(Name) ? "Trace" : Name;
            objTrace.Bounds.T1 = m_frame;
            objTrace.Bounds.T2 = m_frame;

            //simple approach: ask image via image container
            PixelSize pixelSize = PixelSize.Default;
            // With no scope or no image, the default pixel size is used.
            if (m_scopeId.HasValue) 
            {
                var image = commands.GetImage(m_document.ImageContainer, m_scopeId.Value);
                if (image != null)
                    pixelSize = image.PixelSize;
            }
            objTrace.Geometries = new List<Geometry> { new BoundingBoxGeometry(m_layout?.GetBounds(pixelSize.X, pixelSize.Y, pixelSize.Z)) };
            // The bounds are refreshed after the geometry has been set.
            objTrace.UpdateBounds();
            // subordinated
            objTrace.Children = new List<StorageObject>(m_layout.Trace.GetReferenceObjectIds().Select(id => new SegmentObject() { Id=id}));

           return objTrace;
        }

    }
}
