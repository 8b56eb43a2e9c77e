using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BrowserControls;
using Xunit;

namespace Controls.Tests
{
    public class MultiIconControlTests
    {
        private class Provider : IItemProvider
        {
            private readonly List<Item> m_items;
            private List<int> m_selected = new List<int>();

            public Provider(int count)
            {
                m_items = Enumerable.Range(0, count).Select(i => new Item { Label = "C" + i }).ToList();
            }

            public Item this[int index] => m_items[index];
            public int Count => m_items.Count;

            public IEnumerable<int> SelectedIndices
            {
                get => m_selected;
                set
                {
                    m_selected = value.ToList();
                    SelectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }

            public event EventHandler ItemsChanged;
            public event EventHandler SelectionChanged;

            public void FillItemContextMenu(Item targetItem, ToolStripItemCollection items) { }
        }

        [Fact]
        public void ToolbarClickSelectsOneItemAndManyItemsMoveToTheComboBox()
        {
            using (var form = new Form())
            {
                var control = new MultiIconControl();
                form.Controls.Add(control);
                form.Show();

                var provider = new Provider(3) { SelectedIndices = new[] { 1 } };
                control.ItemProvider = provider;
                var strip = control.Controls.OfType<PlainColorToolStrip>().Single();
                var buttons = strip.Items.OfType<ToolStripButton>().ToArray();
                Assert.Equal(new[] { "C0", "C1", "C2" }, buttons.Select(b => b.ToolTipText));
                Assert.True(buttons[1].Checked);

                // A plain click selects the clicked item only.
                buttons[2].PerformClick();
                Assert.Equal(new[] { 2 }, provider.SelectedIndices);
                Assert.False(buttons[1].Checked);

                // The last selected entry of the combo box cannot be cleared.
                var combo = control.Controls.OfType<MultiSelectComboBox>().Single();
                combo.ToggleItem(2);
                Assert.Equal(new[] { 2 }, provider.SelectedIndices);
                combo.ToggleItem(0);
                Assert.Equal(new[] { 0, 2 }, provider.SelectedIndices);

                control.ItemProvider = new Provider(control.ToolbarMaxIconCount + 1);
                Assert.False(strip.Visible);
                Assert.True(combo.Visible);
            }
        }
    }
}
