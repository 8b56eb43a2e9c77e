/*
 * Models an operation's output port, which carries a storage, an extent, and either channel or
 * object-tag descriptors, and adds extension helpers over those descriptors. StorageType decides
 * which array is in play: Voxel ports use Channels and every other type uses ObjectTags.
 * ClearOutputs, HasOutput and GetOutputs all branch on that choice. Renaming and clearing change
 * the descriptor arrays in place, while GetSettings packs both arrays into a plain settings
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.core
{
  public class OutputPort : Port
  {
    public OutputPort(string name, StorageType storageType, Operation owner)
      : base(name, storageType, owner)
    {
    }

    public override string Identifier
    {
      // Builds a dotted path from the owner's identifier; for example, owner "Seg1" and port
      // "Mask" give "Seg1.Outputs.Mask".
      get { return Owner.Identifier + ".Outputs." + Name; }
    }

    public override int Index
    {
      get
      {
        // A linear search on every call; the result is -1 if the port is not in its owner's list.
        return Owner.OutputPorts.IndexOf(this);
      }
    }

    public virtual Storage Storage { get; set; }

    public Extent Extent { get; set; }

    public ChannelOutputIdentifier[] Channels { get; internal set; }

    public ObjectTagOutputIdentifier[] ObjectTags { get; internal set; }
  }

  public static class OutputPortExtensions
  {
    /// <summary>
    /// Renames object-tag descriptors in place by looking up each current Name in renamedOutputs,
    /// and returns true if at least one was renamed. Channel descriptors are not touched.
    /// </summary>
    public static bool UpdateOutputs(this OutputPort port, Dictionary<string, string> renamedOutputs)
    {
      if (port == null)
        return false;

      if (port.ObjectTags == null || port.ObjectTags.Length == 0)
        return false;

      bool hasChanged = false;
      foreach (var item in port.ObjectTags)
      {
        if (renamedOutputs.TryGetValue(item.Name, out string newName))
        {
          item.Name = newName;
          hasChanged = true;
        }
      }
      return hasChanged;
    }


    public static void ClearOutputs(this OutputPort port, bool secondaryOnly = false)
    {
      if (port == null)
        return;
      // Voxel ports hold their descriptors in Channels, and every other storage type uses
      // ObjectTags.
      if (port.StorageType == StorageType.Voxel)
        port.Channels = ClearOutputs(port.Channels, secondaryOnly);
      else
        port.ObjectTags = ClearOutputs(port.ObjectTags, secondaryOnly);
    }

    static Identifier[] ClearOutputs<Identifier>(Identifier[] outputs, bool secondaryOnly)
      where Identifier : OutputIdentifier
    {
      // Without secondaryOnly everything is cleared; with it, only the first descriptor is kept.
      // For example, [A, B, C] gives [A] with secondaryOnly and [] without it. A null or empty
      // input gives an empty array, never null.
      if (outputs == null || outputs.Length == 0 || !secondaryOnly)
        return new Identifier[] { };

      // return 1st 
      var r = outputs.First();

      // convert
      return new Identifier[] { r };
    }

    public static OutputPortSettings GetSettings(this OutputPort port)
    {
      // Assigns the port's arrays by reference rather than copying them, so the settings and the
      // port share the same descriptor objects.
      return new OutputPortSettings() { Channels = port.Channels, ObjectTags = port.ObjectTags };
    }

    public static bool HasOutput(this IEnumerable<OutputPort> ports)
    {
      if (ports == null)
        return false;

      return ports.Any(port => port.HasOutput());
    }

    public static bool HasOutput(this OutputPort port)
    {
      if (port == null)
        return false;

      // The array is chosen by storage type, so a voxel port that has only ObjectTags counts as
      // having no output.
      var outputs = port.StorageType == StorageType.Voxel ?
        (OutputIdentifier[])port.Channels :
        (OutputIdentifier[])port.ObjectTags;
      if (outputs == null)
        return false;

      return outputs.Any();
    }

    public static OutputIdentifier[] GetOutputs(this OutputPort port, bool onlyActive)
    {
      if (port == null)
        return new OutputIdentifier[] { };

      var outputs = port.StorageType == StorageType.Voxel ?
        (OutputIdentifier[])port.Channels :
        (OutputIdentifier[])port.ObjectTags;
      if (outputs == null)
        return new OutputIdentifier[] { };

      if (onlyActive)
        return outputs.Where(output => !output.IsOptional || output.IsActive).ToArray();

      // Returns the port's own array, not a copy.
      return outputs;
    }

    public static ObjectTagOutputIdentifier[] GetObjectOutputs(this OutputPort port, bool onlyActive)
    {
      // Unlike GetOutputs, this ignores StorageType and always reads ObjectTags.
      if (port?.ObjectTags == null)
        return new ObjectTagOutputIdentifier[] { };

      if (onlyActive)
        return port.ObjectTags.Where(output => !output.IsOptional || output.IsActive).ToArray();

      return port.ObjectTags;
    }
  }

  public class OutputPortSettings
  {
    public ChannelOutputIdentifier[] Channels;

    public ObjectTagOutputIdentifier[] ObjectTags;
  }
}
