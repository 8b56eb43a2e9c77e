/*
 * An operation input connected either to channels, for voxel storage, or to object tags, for any
 * other storage type. Only the array matching the storage type decides whether the port counts as
 * connected; an empty array counts as unconnected.
 */
namespace calnera.analysis.core;

using calnera.analysis.impl;
using calnera.objectstore;

public class InputPort : Port
{
    public int[] SupportedObjectTypes { get; set; } = ObjectTypes.GetAll();
    public bool MustBeConnected { get; set; } = true;

    public InputPort(string name, StorageType storageType, Operation owner)
        : base(name, storageType, owner)
    { }

    /// <summary>
    /// Path is the owner's identifier, then "Inputs", then the port name.
    /// </summary>
    public override string Identifier => Owner.Identifier + ".Inputs." + Name;
    public override int Index => Owner.InputPorts.IndexOf(this);

    public InputId[]? Channels { get; internal set; }
    public InputId[]? ObjectTags { get; internal set; }

    public bool IsConnected
    {
        get
        {
            if (StorageType == StorageType.Voxel)
                return Channels != null && Channels.Any();
            else
                return ObjectTags != null && ObjectTags.Any();
        }
    }

    public bool SupportsMultiComponentChannels { get; set; }

    [Obsolete]
    public virtual Storage? Storage => this.GetConnectedPorts()?.FirstOrDefault()?.Storage;

    /// <summary>
    /// With nothing connected, falls back to the output of the pipeline's selection operation that
    /// has the same storage type.
    /// </summary>
    [Obsolete]
    public Extent? Extent => this.GetConnectedPorts()?.FirstOrDefault()?.Extent
                              ?? Owner?.Pipeline?.GetSelectionOperation()?.OutputPorts?.FirstOrDefault(port => port.StorageType == this.StorageType)?.Extent;
}
