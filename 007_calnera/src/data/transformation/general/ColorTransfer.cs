using System;
using calnera.ImageAbstraction;

namespace calnera.data.transformation.general
{
  partial class ColorTransfer<TInputPixelType, TOutputPixelType>
  {
    /// <summary>
    /// Maps each source value linearly from sourceMinimum..sourceMaximum (span sourceDifference)
    /// onto targetMinimum..targetMinimum + targetDifference; values outside the source range are
    /// clamped to its ends first. For example, 0..4095 into 0..255 turns 4095 into 255 and 2048
    /// into 127.5 (as the target type converts it).
    /// </summary>
    public unsafe void TransferArray(IntPtr sourceArray, IntPtr targetArray, long pixelCount, double sourceMinimum, double sourceMaximum, double sourceDifference, double targetMinimum, double targetDifference)
    {
      TInputPixelType* source = (TInputPixelType*)sourceArray;
      TOutputPixelType* target = (TOutputPixelType*)targetArray;
      double factor = sourceDifference > 0 ? targetDifference / sourceDifference : 0.0;
      Func<double, TOutputPixelType> toTarget = PixelOperators<TOutputPixelType>.FromDouble;
      for (long i = 0; i < pixelCount; i++)
      {
        double value = Math.Max(sourceMinimum, Math.Min(sourceMaximum, source[i].AverageGrayValue));
        target[i] = toTarget(targetMinimum + (value - sourceMinimum) * factor);
      }
    }
  }
}
