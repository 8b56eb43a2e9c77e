using System.Drawing;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Display settings of one channel: name, intensity range, gamma/brightness/contrast or a
	/// gradation curve, and the colour gradient.
	/// </summary>
	public class ChannelSettings
	{
		public string Name { get; set; }

		public float Gamma { get; set; } = 1f;

		public float Brightness { get; set; }

		public float Contrast { get; set; }

		public double RangeMin { get; private set; }

		public double RangeMax { get; private set; }

		public bool UseGradationCurve { get; set; }

		public PointF[] GradationCurvePoints { get; set; }

		public ColorGradient Gradient { get; set; }

		public void SetRange(double rangeMin, double rangeMax)
		{
			RangeMin = rangeMin;
			RangeMax = rangeMax;
		}

		public ChannelSettings Clone()
		{
			var clone = (ChannelSettings)MemberwiseClone();
			clone.GradationCurvePoints = (PointF[])GradationCurvePoints?.Clone();
			clone.Gradient = Gradient?.Clone();
			return clone;
		}
	}
}
