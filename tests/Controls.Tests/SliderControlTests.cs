using System.Drawing;
using System.Windows.Forms;
using BrowserControls;
using Xunit;

namespace Controls.Tests
{
    public class SliderControlTests
    {
        private class ClickableSlider : SliderControl
        {
            public void Click(int x, int y)
            {
                var args = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
                OnMouseDown(args);
                OnMouseUp(args);
            }

            public void Key(Keys key) => OnKeyDown(new KeyEventArgs(key));
        }

        [Fact]
        public void ClickOnTheTrackMovesTheKnobThere_AndArrowKeysStepBySmallChange()
        {
            using (var form = new Form { Size = new Size(320, 120) })
            {
                var slider = new ClickableSlider { Minimum = 0, Maximum = 100, Value = 10, SmallChange = 1, Size = new Size(300, 40) };
                form.Controls.Add(slider);
                form.Show();
                Application.DoEvents();
                // The slider draws its track and knob from the embedded slider images.
                using (var bitmap = new Bitmap(slider.Width, slider.Height))
                    slider.DrawToBitmap(bitmap, new Rectangle(Point.Empty, slider.Size));

                int changes = 0;
                slider.ValueChanged += (s, e) => changes++;
                slider.Click(slider.Width - 2, slider.Height / 2);
                Assert.True(slider.Value > 90, "value after a click near the right end: " + slider.Value);
                Assert.Equal(1, changes);

                int before = slider.Value;
                slider.Key(Keys.Left);
                Assert.Equal(before - 1, slider.Value);
                slider.Value = 100;
                slider.Key(Keys.Right);
                Assert.Equal(100, slider.Value);
                form.Close();
            }
        }
    }
}
