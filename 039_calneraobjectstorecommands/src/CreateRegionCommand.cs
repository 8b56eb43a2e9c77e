/*
 * Creates a region object whose bounds come straight from a rectangle plus a plane range and a
 * frame range. CreateObject copies Name, m_color and these bounds onto a new object and does not
 * query the store.
 */
using calnera.browser;
using System.Drawing;

namespace calnera.objectstore.commands
{
    /// <summary>
    /// Creates a new <see cref="RegionObject"/> for the specified range of planes/frames
    /// </summary>
    public class CreateRegionCommand : AbstractCreateObjectCommand
    {
        private ObjectBounds m_region;
        private int m_color;


        public CreateRegionCommand(Document document, Rectangle region, int plane, int frame)
            : base(document)
        {
            // Left/Right become the X range and Top/Bottom the Y range; Rectangle.Right is Left +
            // Width, so Left 10, Width 20 gives X 10..30. The single plane and frame are used as
            // both ends of their ranges.
            m_region = new ObjectBounds(region.Left, region.Right, region.Top, region.Bottom, plane, plane, frame, frame);
        }

        public CreateRegionCommand(Document document, Rectangle region, int planeStart, int planeStop, int frameStart, int frameStop) : base(document)
        {
            // frameStop and planeStop can also be equal to frameStart and planeStart
            m_region = new ObjectBounds(region.Left, region.Right, region.Top, region.Bottom, planeStart, planeStop, frameStart, frameStop);
        }


        public string Name { get; set; } = "Region";

        override public string getDescription()
        {
            return "New region object";
        }

        protected override StorageObject CreateObject(IObjectStoreCommands commands)
        {
            var obj = new RegionObject
            {
                Name = Name,
                Color = m_color,
                Bounds = m_region
            };

            return obj;
        }
    }
}
