using System;
namespace Zenlelio.Micro.Imaging.Diagnostics
{
    /// <summary>
    /// Represents and exponential moving average value
    /// </summary>
    public record EMAValue(TimeSpan TimePoint, double Value);
}
