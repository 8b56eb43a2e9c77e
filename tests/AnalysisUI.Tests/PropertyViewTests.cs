using System.Linq;
using System.Windows.Forms;
using calnera.analysis.ui.wpf;
using calnera.vision.ui.wpf.deprecated;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// Editing an operation parameter in its WinForms property view (the views the analysis
    /// panel's operation editors are built of).
    /// </summary>
    public class PropertyViewTests
    {
        [Fact]
        public void AValueEnteredInTheViewReachesTheParameterAndIsChecked()
        {
            var property = new IntegerPropertyModel { Id = "iterations", Name = "Iterations", Minimum = 1, Maximum = 10, Value = 3 };
            using (var form = new Form())
            {
                var view = new IntegerPropertyView(property) { Dock = DockStyle.Fill };
                form.Controls.Add(view);
                view.Initialize(new ToolTip(), () => { });
                form.Show();

                var box = AllControls(view).OfType<NumericUpDown>().Single();
                Assert.Equal(3, box.Value);

                box.Value = 7;
                Assert.Equal(7, property.Value);
                Assert.False(property.HasErrors);

                // The box offers the parameter's range; a value above it set on the parameter is
                // marked as an error.
                Assert.Equal(new decimal[] { 1, 10 }, new[] { box.Minimum, box.Maximum });
                property.Value = 12;
                Assert.True(property.HasErrors);
            }
        }

        [Fact]
        public void AParameterWithoutBoundsOffersOnlyWhatAnIntHolds()
        {
            var property = new IntegerPropertyModel { Id = "count", Name = "Count", Value = 3 };
            using (var form = new Form())
            {
                var view = new IntegerPropertyView(property) { Dock = DockStyle.Fill };
                form.Controls.Add(view);
                view.Initialize(new ToolTip(), () => { });
                form.Show();

                var box = AllControls(view).OfType<NumericUpDown>().Single();
                Assert.Equal(new decimal[] { int.MinValue, int.MaxValue }, new[] { box.Minimum, box.Maximum });
                box.Value = box.Maximum;
                Assert.Equal(int.MaxValue, property.Value);
            }
        }

        [Fact]
        public void AnOptionsParameterWithoutOptionsOpensItsView()
        {
            var property = new OptionsPropertyModel<string> { Id = "mode", Name = "Mode" };
            using (var form = new Form())
            {
                var view = new OptionsPropertyView<string>(property) { Dock = DockStyle.Fill };
                form.Controls.Add(view);
                view.Initialize(new ToolTip(), () => { });
                form.Show();

                Assert.Empty(AllControls(view).OfType<ComboBox>().Single().Items);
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
