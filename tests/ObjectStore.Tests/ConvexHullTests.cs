using System.Collections.Generic;
using System.Drawing;
using calnera.objectstoreui.statistics;
using Xunit;

namespace ObjectStore.Tests
{
    public class ConvexHullTests
    {
        [Fact]
        public void AGroupWithoutPointsHasAnEmptyClosedHull()
        {
            // The scatter plot passes no points for a group whose values are all NaN.
            Assert.Empty(ConvexHull.CalculateHull(new List<PointF>(), true));
        }
    }
}
