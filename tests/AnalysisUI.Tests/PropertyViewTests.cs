using System.Linq;
using System.Windows.Forms;
using calnera.analysis.ui.wpf;
using calnera.analysisui.settings;
using calnera.vision.ui.wpf.deprecated;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// Editing an operation parameter in its WinForms property view: the tag list of a tags
    /// parameter.
    /// </summary>
    public class PropertyViewTests
    {
        [Fact]
        public void AddingTagsProposesTheAvailableTagsNotYetUsed()
        {
            var property = new TagsPropertyModel { Name = "Tags", AvailableTags = new[] { "nuclei", "cells" } };
            using (var form = new Form())
            {
                var view = new TagInputPropertyView(property) { Dock = DockStyle.Fill };
                form.Controls.Add(view);
                view.Initialize(new ToolTip(), () => { });
                form.Show();

                var add = AllControls(view).OfType<AddInputButton>().Single();
                Assert.Equal("Add tag", add.Text);

                add.PerformClick();
                add.PerformClick();
                // Every available tag is used: the next row starts empty.
                add.PerformClick();

                Assert.Equal(new[] { "nuclei", "cells", "" }, property.SelectedTags.Select(t => t.Text).ToArray());
                Assert.Equal(3, AllControls(view).OfType<TagInputItemControl>().Count());
            }
        }

        private static System.Collections.Generic.IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in AllControls(child))
                    yield return grandChild;
            }
        }
    }
}
