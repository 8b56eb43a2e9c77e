using System.IO;
using System.Linq;
using calnera;
using calnera.browser.preferences;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstoreui.tools;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>Draw tool: the figures shown on a plane while an object is edited over several planes.</summary>
    public class DrawToolPlaneFiguresTests
    {
        private static GeometryEditHelper SquaresOnPlanes0And2()
        {
            var helper = new GeometryEditHelper();
            helper.Add(5, 0, new RegionMaskGeometry(RegionMask.Full(new Bounds2D(2, 2, 9, 9)), 0));
            helper.Add(5, 2, new RegionMaskGeometry(RegionMask.Full(new Bounds2D(2, 2, 9, 9)), 2));
            return helper;
        }

        [Fact]
        public void PlaneBetweenDrawnPlanesShowsTheInterpolatedOutlineForTheNewObject()
        {
            var figures = SquaresOnPlanes0And2().CreatePlaneFigures(1, includeInterpolation: true).ToList();

            Assert.NotEmpty(figures);
            Assert.All(figures, f => Assert.Equal(FigureType.Calculated, f.Type));
            Assert.All(figures, f => Assert.Equal(DrawToolModel.NewObjectId, f.Origin));
        }

        [Fact]
        public void DrawnPlaneShowsItsOwnFiguresAndAPlaneBeyondTheLastProposesTheLast()
        {
            var helper = SquaresOnPlanes0And2();
            helper.Add(5, 2, new RegionMaskGeometry(RegionMask.Full(new Bounds2D(20, 20, 23, 23)), 2));

            var own = helper.CreatePlaneFigures(0, includeInterpolation: true, includeProposals: true).ToList();
            Assert.Equal(FigureType.Normal, Assert.Single(own).Type);

            var proposed = helper.CreatePlaneFigures(9, includeProposals: true).ToList();
            Assert.Equal(2, proposed.Count); // both outlines of plane 2, not the one of plane 0
            Assert.All(proposed, f => Assert.Equal(FigureType.Proposal, f.Type));
            Assert.All(proposed, f => Assert.Equal(5L, f.Origin));

            Assert.Empty(helper.CreatePlaneFigures(9).ToList()); // without proposals an undrawn plane stays empty
        }

        [Fact]
        public void ChangeMarkedOnTheWorkingPlaneStaysPendingWhenThePlaneFiguresAreFirstRead()
        {
            if (Browser.PreferencesService == null)
                Browser.PreferencesService = new FilePreferencesService(Path.Combine(Path.GetTempPath(), "drawtool-tests-preferences.xml"));
            var model = new DrawToolModel();
            model.MarkAsDirty(5, model.WorkingPlane);

            Assert.Empty(model.PlaneFigures);
            Assert.True(model.IsPlaneDirty);
        }
    }
}
