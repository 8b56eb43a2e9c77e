using System.Linq;
using calnera.analysis.classifier;
using calnera.browser.MachineLearningPalette.model;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The pixel classifier palette's per-viewer training state (091 MachineLearningData).
    /// </summary>
    public class MachineLearningDataTests
    {
        [Fact]
        public void DeletingATrainingDropsTheClassTagsOfThatTrainingOnly()
        {
            var data = new MachineLearningData(MachineLearningData.NOTAG, 0, false, null);
            data.AddClassTag(MachineLearningSerializer.CreateTag("Background", "Nuclei"));
            data.AddClassTag(MachineLearningSerializer.CreateTag("Cells", "Nuclei"));
            data.AddClassTag(MachineLearningSerializer.CreateTag("Cells", "Membranes"));

            data.DeleteTrainingFromList("Nuclei");

            Assert.Equal(new[] { "Membranes - Cells" }, data.GetAllExistingClassTags().ToArray());
        }
    }
}
