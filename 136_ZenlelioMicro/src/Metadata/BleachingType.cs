namespace Zenlelio.Micro.Metadata;

using System.Xml.Serialization;
using Zenlelio.Micro.Reflection;

/// <summary>
/// Replacement for Image2dScalableConstants
/// </summary>
[LocalizedEnum]
public enum BleachingType
{
    /// <summary>
    /// Continuously bleaches using the specified dwell times.
    /// </summary>
    TimedBleaching,

    /// <summary>
    /// Use the scanning with interactive mode
    /// </summary>
    InteractiveBleaching,
}
