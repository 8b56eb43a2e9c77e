/*
 * Collection of light field channels persisted as child elements named Channel, loaded in document
 * order and saved in collection order.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Imaging.Metadata;

public class Lightfield4dChannelMetadataCollection : Collection<Lightfield4dChannelMetadata>, Zenlelio.Micro.IXPersistable
{
    /// <see cref="Zenlelio.Micro.IXPersistable.LoadFromXml" />
    public void LoadFromXml(Zenlelio.Micro.IXStorage st)
    {
        // Load replaces the contents, so any channels already present are discarded first.
        this.Clear();
        foreach (Zenlelio.Micro.IXStorage elemStorage in st.GetElements(null))
        {
            Lightfield4dChannelMetadata channel = new Lightfield4dChannelMetadata();
            channel.LoadFromXml(elemStorage);
            this.Add(channel);
        }
    }

    /// <see cref="Zenlelio.Micro.IXPersistable.SaveToXml" />
    public void SaveToXml(Zenlelio.Micro.IXStorage st)
    {
        // Removing existing nodes before writing keeps stale channels from an earlier save out of
        // the element.
        st.RemoveNodes();
        foreach (Lightfield4dChannelMetadata channel in this)
        {
            st.SaveAddElementData("Channel", channel);
        }
    }

    public Lightfield4dChannelMetadataCollection Clone()
    {
        var collection = new Lightfield4dChannelMetadataCollection();
        foreach (Lightfield4dChannelMetadata item in this)
        {
            // Each channel is cloned, so the new collection shares no channel objects with this
            // one.
            collection.Add((Lightfield4dChannelMetadata)item.Clone());
        }
        return collection;
    }
}
