using System.Collections.Generic;
using System.Linq;
using AITrainings;
using calnera.objectstore;
using calnera.objectstore.geometry;
using Xunit;

namespace MachineLearning.Tests
{
    // The planes the AI trainings (006) copy of a data set: cropped to the labelled objects, grown
    // to the cloud's minimum input size inside the image, and without empty planes.
    public class TrainingExportBoundsTests
    {
        [Fact]
        public void CropIsGrownToTheMinimumInsideTheImageAndEmptyPlanesAreSkipped()
        {
            var image = new ObjectBounds { X1 = 0, Y1 = 0, X2 = 511, Y2 = 511, Z1 = 0, Z2 = 2, T1 = 0, T2 = 9 };
            var objects = new SortedDictionary<int, SortedDictionary<int, Bounds2D>>();
            ExportBoundsHelper.GetObjectBounds(objects, new[]
            {
                new ObjectBounds { X1 = 500, Y1 = 10, X2 = 509, Y2 = 19, Z1 = 1, Z2 = 1, T1 = 3, T2 = 3 },
                new ObjectBounds { X1 = 490, Y1 = 30, X2 = 499, Y2 = 39, Z1 = 0, Z2 = 1, T1 = 7, T2 = 7 },
            });

            var mappings = ExportBoundsHelper.GetSimpleMappings(image, objects, true, true, true).ToList();

            // The 20x30 union near the right and top edges becomes 128x128, shifted back inside.
            Assert.All(mappings, m => Assert.Equal(new Bounds2D(384, 0, 511, 127), m.Source.XY));
            Assert.All(mappings, m => Assert.Equal(new Bounds2D(0, 0, 127, 127), m.Target.XY));
            Assert.Equal(new[] { "3/1>0/0", "7/0>1/0", "7/1>1/1" },
                mappings.Select(m => $"{m.Source.T}/{m.Source.Z}>{m.Target.T}/{m.Target.Z}"));

            // Keeping empty Z planes copies every plane of the time points that have objects.
            Assert.Equal(6, ExportBoundsHelper.GetSimpleMappings(image, objects, false, false, true).Count());
        }
    }
}
