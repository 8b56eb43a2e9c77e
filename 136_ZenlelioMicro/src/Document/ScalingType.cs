/*
 * How a document scaling was obtained, from Theoretic (0) to MeasuredUnused (4).
 */
using global::Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Document
{
	public enum ScalingType
	{
		Theoretic = 0,
		Measured = 1,
		Derived = 2,
		Calibrated = 3,
		MeasuredUnused = 4
	}
}
