/*
 * Groups per-channel light field settings under the Lightfield4d schema element. Channels are
 * written only when at least one of them is complete. They are read back through LoadSingleElement
 * once the base class passes on an element, and AddClonedItems deep-copies them into clones.
 */
using System.Linq;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging.Metadata;

public class Lightfield4dProcessingMetadata : MetadataStore
{
    private const string Lightfield4dProcessingSchemaName = "Lightfield4d";
    private const string ChannelsIdentifier = "Channels";

    public Lightfield4dProcessingMetadata() : base()
    {
    }

    /// <summary>
    /// Get-only and created with the instance, so loading and cloning fill this one collection
    /// instead of swapping it.
    /// </summary>
    public Lightfield4dChannelMetadataCollection Channels { get; } = new Lightfield4dChannelMetadataCollection();

    public bool HasLightfield4dProcessingMetadata()
    {
        return Channels.Any(c => c.HasLightfield4dChannelMetadata());
    }

    public new Lightfield4dProcessingMetadata Clone()
    {
        return (Lightfield4dProcessingMetadata)base.Clone();
    }

    protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage storage)
    {
        base.SaveToXmlCore(storage);

        // If no channel is complete the Channels element is skipped entirely, so partial channel
        // settings are not persisted.
        if (this.HasLightfield4dProcessingMetadata())
        {
            storage.SaveElementData(ChannelsIdentifier, this.Channels);
        }
    }

    protected override bool LoadSingleElement(Zenlelio.Micro.IXStorage storage)
    {
        // Base elements are tried first; any name other than Channels returns false so the caller
        // can treat the element as unhandled.
        if (base.LoadSingleElement(storage))
        {
            return true;
        }
        bool flag = true;
        string name = storage.Name;
        if (name == ChannelsIdentifier)
        {
            storage.LoadElementData(this.Channels);
        }
        else
        {
            flag = false;
        }
        return flag;
    }

    protected override void AddClonedItems(Zenlelio.Micro.Metadata.MetadataStore store)
    {
        base.AddClonedItems(store);
        Lightfield4dProcessingMetadata? lfProcessingMetadataStore = store as Lightfield4dProcessingMetadata;
        if (lfProcessingMetadataStore != null)
        {
            // Items are appended, not replaced, so a target that already held channels would keep
            // them alongside the copies.
            foreach (var item in Channels)
            {
                lfProcessingMetadataStore.Channels.Add((Lightfield4dChannelMetadata)item.Clone());
            }
        }
    }

    protected override string[] GetSchemaPath()
    {
        return new string[] { Lightfield4dProcessingSchemaName };
    }
}
