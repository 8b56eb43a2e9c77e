using System;
using System.Drawing;
using calnera.browser.gradients;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    public partial class LegendsManager
    {
        /// <summary>
        /// The legend of the track colourings: the gradient time-based track colours run along,
        /// early time points blue, late ones red (as <c>ObjectColorSettings.TrackGradientImage</c>).
        /// </summary>
        public Legend TrackLegend { get; } = new Legend
        {
            Gradient = new GradientDescriptor(Guid.Empty)
            {
                Name = "Track",
                Gradient = new ColorGradient
                {
                    ControlPoints = new[]
                    {
                        new GradientPoint(Color.Blue, 0f), new GradientPoint(Color.Cyan, 0.25f), new GradientPoint(Color.Lime, 0.5f),
                        new GradientPoint(Color.Yellow, 0.75f), new GradientPoint(Color.Red, 1f)
                    }
                }
            }
        };

        /// <summary>A colour legend: the gradient whose colours it shows.</summary>
        public partial class Legend
        {
            public GradientDescriptor Gradient { get; set; }
        }
    }
}
