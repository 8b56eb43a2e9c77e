using System.Collections.Generic;
using System.Drawing;
using calnera.browser.drawing;
using calnera.browser.filter;
using Xunit;

namespace Image.Tests
{
    public class LayerRepaintTests
    {
        [Fact]
        public void Layer_RepaintsTheUnionOfWhatItsFiguresInvalidated_OncePerUpdate()
        {
            var layer = new Layer();
            var repaints = new List<Rectangle>();
            layer.Repaint += (s, e) => repaints.Add(e.Region);
            var progress = new ProgressFigure { Bounds = new Rectangle(10, 10, 100, 20) };
            var info = new InfoFigure();
            layer.add(progress);
            layer.add(info);
            layer.update();
            Assert.Single(repaints);
            Assert.True(repaints[0].Contains(new Rectangle(10, 10, 100, 20)));

            // Nothing invalid: no repaint.
            repaints.Clear();
            layer.update();
            Assert.Empty(repaints);

            // A new percentage repaints the progress bar's area alone.
            progress.PercentComplete = 45;
            Assert.Single(repaints);
            Assert.True(repaints[0].Contains(new Rectangle(10, 10, 100, 20)));
            Assert.False(repaints[0].Contains(info.Bounds));

            // A hidden figure's area is repainted once more, then it paints nothing.
            repaints.Clear();
            progress.Hide();
            Assert.Single(repaints);
            using (var bitmap = new Bitmap(120, 40))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                layer.paint(graphics, new Rectangle(0, 0, 120, 40));
                Assert.Equal(0, bitmap.GetPixel(50, 20).A);
            }

            // A removed figure no longer reaches the layer.
            layer.remove(progress);
            layer.update();
            repaints.Clear();
            progress.PercentComplete = 80;
            Assert.Empty(repaints);
        }

        [Fact]
        public void RectangleFigure_GripsCornersAndEdgesWithinThreePixels_InsideMoves_FurtherOutDoesNothing()
        {
            var figure = new RectangleAnnotationFigure(0L) { RectangleRegion = new Rectangle(100, 100, 50, 40) };

            Assert.Equal(ObjectMouseCursor.OMC_TOP_LEFT, figure.getMouseCursor(new Point(98, 102)));
            Assert.Equal(ObjectMouseCursor.OMC_RIGHT_BOTTOM, figure.getMouseCursor(new Point(153, 140)));
            Assert.Equal(ObjectMouseCursor.OMC_RIGHT, figure.getMouseCursor(new Point(150, 120)));
            Assert.Equal(ObjectMouseCursor.OMC_DOWN, figure.getMouseCursor(new Point(125, 138)));
            Assert.Equal(ObjectMouseCursor.OMC_INSIDE, figure.getMouseCursor(new Point(125, 120)));
            Assert.Equal(ObjectMouseCursor.OMC_OUTSIDE, figure.getMouseCursor(new Point(96, 120)));

            figure.RectangleRegion = Rectangle.Empty;
            Assert.Equal(ObjectMouseCursor.OMC_OUTSIDE, figure.getMouseCursor(new Point(0, 0)));
        }
    }
}
