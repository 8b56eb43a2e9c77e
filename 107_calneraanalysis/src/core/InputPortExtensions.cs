/*
 * Resolves an input port's connections through StorageFactory and changes them. Changes go through
 * InternalSetConnection, which stores new ids only when they differ and then raises notifications
 * on the owning operation and pipeline.
 */
using calnera.objectstore;

namespace calnera.analysis.core;

public static class InputPortExtensions
{
    /// <summary>
    /// Voxel ports resolve their channel ids, other ports their object tag ids; the values of the
    /// resolved map are returned.
    /// </summary>
    public static IEnumerable<OutputPort>? GetConnectedPorts(this InputPort inputPort)
    {
        if (inputPort.StorageType == StorageType.Voxel)
            return StorageFactory.ResolveChannelOutputPorts(inputPort, inputPort.Channels).Values;
        else
            return StorageFactory.ResolveObjectOutputPorts(inputPort, inputPort.ObjectTags).Values;
    }

    public static IEnumerable<ObjectTagIdentifier> GetObjectTagIdentifiers(this InputPort inputPort)
    {
        if (inputPort.ObjectTags == null)
            return Array.Empty<ObjectTagIdentifier>();

        return StorageFactory.GetObjectTagIdentifiers(inputPort, inputPort.ObjectTags);
    }

    public static string[]? GetObjectTags(this InputPort inputPort)
    {
        if (inputPort.ObjectTags == null)
            return null;

        return StorageFactory.GetObjectTagIdentifiers(inputPort, inputPort.ObjectTags).Select(tag => tag.Name).ToArray();
    }

    public static InputPortSettings GetSettings(this InputPort port)
    {
        return new InputPortSettings()
        {
            Channels = port.Channels,
            ObjectTags = port.ObjectTags,
        };
    }

    /// <summary>
    /// With no tags on the port's extent every object type is allowed; otherwise the types of all
    /// tags are concatenated, duplicates included.
    /// </summary>
    public static int[] GetInputObjectTypes(this InputPort port)
    {
        if (port.Extent == null || port.Extent.ObjectTags == null || port.Extent.ObjectTags.Length == 0)
            return ObjectTypes.GetAll();
        return port.Extent.ObjectTags.SelectMany(tag => tag.ObjectTypes).ToArray();
    }

    public static void SetConnection(this InputPort inputPort, InputId? inputId, bool notify = true)
    {
        // A null id clears the connection by storing an empty array.
        InternalSetConnection(inputPort, inputId == null ? [] : [inputId], notify);
    }

    public static void SetConnection(this InputPort inputPort, InputId[]? inputIds, bool notify = true)
    {
        InternalSetConnection(inputPort, inputIds ?? [], notify);
    }

    internal static void InternalSetConnection(InputPort inputPort, InputId[] inputIds, bool notify = true)
    {
        bool changed = false;

        if (inputPort.StorageType == StorageType.Voxel)
        {
            // Order-sensitive: the same ids reordered count as a change, and an empty array
            // differs from null.
            if (!InputId.AreEqual(inputPort.Channels, inputIds))
            {
                inputPort.Channels = inputIds;
                changed = true;
            }
        }
        else
        {
            if (!InputId.AreEqual(inputPort.ObjectTags, inputIds))
            {
                inputPort.ObjectTags = inputIds;
                changed = true;
            }
        }

        var pipe = inputPort.Owner?.Pipeline;
        // Without a pipeline the new ids are still stored, but nothing is notified.
        if (changed && pipe != null)
        {
            inputPort.Owner!.NotifyPropertyChanged(nameof(Operation.InputPorts));

            // notify gates only the pipeline steps; the owner's property change is raised whenever
            // the ids changed. ConfigureAll starts from the owner adapter's index.
            if (notify)
            {
                pipe.NotifyConnectionChanged(inputPort.Owner.Adapter);
                pipe.ConfigureAll(inputPort.Owner.Adapter.Index);
            }
        }
    }
}
