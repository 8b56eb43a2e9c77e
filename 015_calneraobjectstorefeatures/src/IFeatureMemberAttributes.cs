using calnera.units;

namespace calnera.objectstore.features;

#region Acceleration

/// <summary>
/// Feature member accessor for acceleration features.
/// </summary>
public class AccelerationFeatureMemberAttribute : FeatureMemberAttribute
{
    /// <summary>
    /// Initialize a new instance of <see cref="AccelerationFeatureMemberAttribute"/>.
    /// </summary>
    public AccelerationFeatureMemberAttribute(string description, int index) : base(description, index, ValueDataType.Double, KnownMeasureInfos.Acceleration)
    {
    }
}

#endregion

#region Area

/// <summary>
/// Feature member accessor for area features.
/// </summary>
public class AreaFeatureMemberAttribute : FeatureMemberAttribute
{
    /// <summary>
    /// Initialize a new instance of <see cref="AreaFeatureMemberAttribute"/>.
    /// </summary>
    public AreaFeatureMemberAttribute(string description, int index) : base(description, index, ValueDataType.Double, KnownMeasureInfos.Area)
    {
    }
}

#endregion

#region Length

/// <summary>
/// Feature member accessor for length features.
/// </summary>
public class LengthFeatureMemberAttribute : FeatureMemberAttribute
{
    /// <summary>
    /// Initialize a new instance of <see cref="LengthFeatureMemberAttribute"/>.
    /// </summary>
    public LengthFeatureMemberAttribute(string description, int index) : base(description, index, ValueDataType.Double, KnownMeasureInfos.Length)
    {
    }
}

#endregion

#region Speed

/// <summary>
/// Feature member accessor for speed features.
/// </summary>
public class SpeedFeatureMemberAttribute : FeatureMemberAttribute
{
    /// <summary>
    /// Initialize a new instance of <see cref="SpeedFeatureMemberAttribute"/>.
    /// </summary>
    public SpeedFeatureMemberAttribute(string description, int index) : base(description, index, ValueDataType.Double, KnownMeasureInfos.Speed)
    {
    }
}

#endregion

#region Time
/// <summary>
/// Feature member accessor for time features.
/// </summary>
public class TimeFeatureMemberAttribute : FeatureMemberAttribute
{
    /// <summary>
    /// Initialize a new instance of <see cref="TimeFeatureMemberAttribute"/>.
    /// </summary>
    public TimeFeatureMemberAttribute(string description, int index) : base(description, index, ValueDataType.Double, KnownMeasureInfos.Time)
    {
    }
}

#endregion

#region Unitless

/// <summary>
/// Feature member accessor for unitless features.
/// </summary>
public class UnitlessFeatureMemberAttribute : FeatureMemberAttribute
{
    /// <summary>
    /// Initialize a new instance of <see cref="UnitlessFeatureMemberAttribute"/>.
    /// </summary>
    public UnitlessFeatureMemberAttribute(string description, int index, ValueDataType valueDataType) : base(description, index, valueDataType, KnownMeasureInfos.Unitless)
    {
    }

    /// <summary>
    /// A unitless double value.
    /// </summary>
    public UnitlessFeatureMemberAttribute(string description, int index) : this(description, index, ValueDataType.Double)
    {
    }

    /// <summary>
    /// A value described by the name of its property.
    /// </summary>
    public UnitlessFeatureMemberAttribute(int index, ValueDataType valueDataType, [System.Runtime.CompilerServices.CallerMemberName] string description = null) : this(description, index, valueDataType)
    {
    }

    /// <summary>
    /// A value with the flag the neuron structure members pass; the flag is not kept.
    /// </summary>
    public UnitlessFeatureMemberAttribute(string description, int index, ValueDataType valueDataType, bool flag) : this(description, index, valueDataType)
    {
    }
}
#endregion

#region Volume

/// <summary>
/// Feature member accessor for volume features.
/// </summary>
public class VolumeFeatureMemberAttribute : FeatureMemberAttribute
{
    /// <summary>
    /// Initialize a new instance of <see cref="VolumeFeatureMemberAttribute"/>.
    /// </summary>
    public VolumeFeatureMemberAttribute(string description, int index) : base(description, index, ValueDataType.Double, KnownMeasureInfos.Volume)
    {
    }
}
#endregion
