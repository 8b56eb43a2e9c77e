using calnera.browser;
using calnera.visionui;
using Xunit;

namespace Host.Tests
{
    public class ObjectViewSettingsTests
    {
        [Fact]
        public void ChangedObjectSettingsAreToldToTheViewerContextOnlyWhenTheyDiffer()
        {
            var viewer = new ViewerContext();
            int told = 0;
            viewer.ObjectSettingsChanged += (s, e) => told++;
            StackViewModel model = viewer.getStackViewModel();

            ObjectViewSettings settings = model.ObjectSettings;
            ObjectFilterSettings primary = ObjectFilterSettings.CopyOrDefault(settings.Primary);
            primary.Tags = new[] { "nuclei" };
            settings.Primary = primary;
            model.ObjectSettings = settings;
            Assert.Equal(1, told);

            // An equal copy (same tags in a new array) changes nothing.
            ObjectViewSettings same = model.ObjectSettings;
            same.Primary = ObjectFilterSettings.CopyOrNull(same.Primary);
            model.ObjectSettings = same;
            Assert.Equal(1, told);

            // Null and empty tags are different filters.
            ObjectViewSettings empty = model.ObjectSettings;
            empty.Primary = new ObjectFilterSettings { Tags = new string[0] };
            Assert.NotEqual(new ObjectFilterSettings(), empty.Primary);
            model.ObjectSettings = empty;
            Assert.Equal(2, told);
        }
    }
}
