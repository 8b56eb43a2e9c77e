using calnera.eveviewer.viewer;
using Xunit;

namespace Eve.Tests
{
    public class ViewerStatusTests
    {
        [Fact]
        public void StatusOfAViewerNotYetStartedReportsItsObjectsAndMeshesLoaded()
        {
            var status = ViewerStatus.Empty;

            // What waiting for the objects and meshes of the current time point reads.
            Assert.True(status.IsObjectLoadingCurrentTimepointFinished && !status.IsLoadingObjects
                && !status.MeshLoadingStatus.IsLoading);
        }
    }
}
