using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.browser.commands
{
    public partial class ColorCommand
    {
        /// <summary>Whether the channel maps its intensities through the gradation curve; null leaves it as it is.</summary>
        public bool? UseGradationCurve { get; set; }

        /// <summary>The points (0..1) of the gradation curve; null leaves the curve as it is.</summary>
        public PointF[] GradationCurvePoints { get; set; }

        private void ApplyGradation(ChannelSettings next)
        {
            if (UseGradationCurve.HasValue)
            {
                next.UseGradationCurve = UseGradationCurve.Value;
            }
            if (GradationCurvePoints != null)
            {
                next.GradationCurvePoints = (PointF[])GradationCurvePoints.Clone();
            }
        }
    }
}
