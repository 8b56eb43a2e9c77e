using System.Linq;
using System.Windows.Forms;
using calnera.objecttrackeditor.dialog;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>The free spot filter of the track editor dialog: its tag list shows the filter's tags.</summary>
    public class FilterSettingsTests
    {
        [Fact]
        public void TagsOfTheFilterAreTickedInTheTagList()
        {
            var model = new FilterSettingsViewModel();
            model.UpdateSelection(null, new[] { "cells" }, false);

            using (var filter = new FilterSettings { Model = model })
            {
                var list = (ListView)filter.Controls.Find("m_listview", true).Single();
                ListViewItem item = Assert.Single(list.Items.Cast<ListViewItem>());
                Assert.Equal("cells", item.Text);
                // A ticked box is what the user unticks to drop the tag from the filter.
                Assert.True(item.Checked);
            }
        }
    }
}
