using calnera.eveviewer.bookmarks;
using calnera.eveviewer.storyboard;
using Newtonsoft.Json;
using SharpDX;
using Xunit;

namespace Eve.Tests
{
    public class BookmarkStoryboardTests
    {
        private class SavedCamera
        {
            public MatrixWrapper ModelTransform;
        }

        [Fact]
        public void CameraMatrixOfABookmarkIsSavedAsJsonAndLoadedBack()
        {
            var m = Matrix.RotationY(0.5f) * Matrix.Translation(5.25f, -6f, 7f);
            var json = JsonConvert.SerializeObject(new SavedCamera { ModelTransform = new MatrixWrapper(m) });

            Assert.Contains("\"ModelTransform\":\"", json);
            var loaded = JsonConvert.DeserializeObject<SavedCamera>(json).ModelTransform.ToSharpDx();
            Assert.Equal(m, loaded);
        }

        [Fact]
        public void IdentityAndMalformedMatricesLoad()
        {
            Assert.Equal(Matrix.Identity, new MatrixWrapper("Identity").ToSharpDx());
            var partial = new MatrixWrapper("2,3,x").ToSharpDx();
            Assert.Equal(2f, partial.M11);
            Assert.Equal(3f, partial.M12);
            Assert.Equal(0f, partial.M44);
        }

        [Fact]
        public void KeyframeCameraKeepsItsModelPlacementOnTheFourPointPath()
        {
            // Stored with the translation in the fourth column, as FromEve reads it.
            var model = Matrix.Transpose(Matrix.RotationY(0.5f) * Matrix.Translation(5.25f, -6f, 7f));
            var camera = new CameraProperties0301 { Position = new Vector3(1, 2, -30), Front = Vector3.UnitZ, Up = Vector3.UnitY, Right = Vector3.UnitX, ModelTransformation = model };

            Matrix played = CameraInterpolation.InterpolateCRS(camera, camera, camera, camera, 0.5f).ModelTransformation;

            for (int i = 0; i < 16; i++)
                Assert.Equal(model[i], played[i], 4);
        }

        [Theory]
        [InlineData(0, 1, 0.01)]
        [InlineData(450, 3, 0.03)]
        [InlineData(-360, 3, 0.03)]
        public void RotationSequenceGetsAKeyFramePerHalfTurn(int angle, int keyFrames, double minDuration)
        {
            Assert.Equal(keyFrames, KeyFrameSequence.GetRotationKeyFrameCount(angle));
            Assert.Equal(minDuration, KeyFrameSequence.GetMinimumRotationDuration(angle), 10);
        }
    }
}
