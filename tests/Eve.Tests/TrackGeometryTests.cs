using System.Collections.Generic;
using System.Threading;
using calnera.eve.model;
using calnera.eveviewer.core;
using calnera.eveviewer.geometry.Objects.Geometry;
using calnera.eveviewer.geometry.Objects.Jobs;
using calnera.objectstore;
using Xunit;

namespace Eve.Tests
{
    public class TrackGeometryTests
    {
        [Fact]
        public void TrackWithoutLayoutIsDrawnThroughItsSegmentsInTimeOrder()
        {
            var props = new ObjectLoadingProperties(new EveModel(), null, new ClippingRegion(), 0, null);
            var track = new TrackObject
            {
                Id = 5,
                Children = new List<StorageObject>
                {
                    new SegmentObject { Id = 2, Bounds = new ObjectBounds(4, 6, 4, 6, 0, 0, 1, 1) },
                    new SegmentObject { Id = 1, Bounds = new ObjectBounds(0, 2, 0, 2, 0, 0, 0, 0) },
                },
            };

            var track3D = ObjectGeometryBuilder.BuildTrackGeometry(props, null, track, CancellationToken.None);

            // No stored layout: one section joins the segments' centres, the earlier one first.
            var section = Assert.Single(track3D.TrackSections);
            Assert.Equal(1L, section.StartPoint.SegmentId);
            Assert.Equal(2L, section.EndPoint.SegmentId);
            Assert.Equal("track_5", track3D.Name);
        }
    }
}
