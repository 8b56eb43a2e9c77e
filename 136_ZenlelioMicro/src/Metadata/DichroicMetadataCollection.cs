namespace Zenlelio.Micro.Metadata;

/// <summary>
/// A collection of InstrumentDichroicMetadata objects.
/// </summary>
public class DichroicMetadataCollection : System.Collections.ObjectModel.Collection<InstrumentDichroicMetadata>, Zenlelio.Micro.IXPersistable
{
    /// <summary>
    /// Retrieves an InstrumentDichroicMetadata object.
    /// If it does not exist, a new one is created.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public InstrumentDichroicMetadata Open(string id)
    {
        // Ids compare with ordinal ==, so case differences give separate entries.
        foreach (InstrumentDichroicMetadata off in this)
        {
            if (off.Id == id)
            {
                return off;
            }
        }

        // Absent ids are created and added, so Open never returns null.
        var result = new InstrumentDichroicMetadata { Id = id };
        Add(result);
        return result;
    }

    /// <summary>
    /// Retrieves an InstrumentDichroicMetadata object.
    /// </summary>
    /// <param name="id"></param>
    /// <returns>Null when collection does not contain an object with the specified id.</returns>
    public InstrumentDichroicMetadata? Find(string id)
    {
        foreach (InstrumentDichroicMetadata off in this)
        {
            if (off.Id == id)
            {
                return off;
            }
        }

        return null;
    }

    /// <summary>
    /// Creates a deep copy of this collection.
    /// </summary>
    /// <returns></returns>
    public DichroicMetadataCollection Clone()
    {
        // Each element is deep-copied; order is kept.
        DichroicMetadataCollection result = new DichroicMetadataCollection();
        foreach (InstrumentDichroicMetadata item in this)
        {
            result.Add(item.Clone());
        }
        return result;
    }

    /// <summary>
    /// Loads collection from xml.
    /// </summary>
    public void LoadFromXml(Zenlelio.Micro.IXStorage st)
    {
        // Prior contents are discarded before reading Dichroic elements.
        Clear();
        foreach (Zenlelio.Micro.IXStorage e in st.GetElements("Dichroic"))
        {
            var token = new InstrumentDichroicMetadata();
            token.LoadFromXml(e);
            Add(token);
        }
    }

    /// <summary>
    /// Saves collection to xml.
    /// </summary>
    /// <param name="st"></param>
    public void SaveToXml(Zenlelio.Micro.IXStorage st)
    {
        // Clears existing child nodes so stale entries are not left behind.
        st.RemoveNodes();
        foreach (InstrumentDichroicMetadata item in this)
        {
            st.SaveAddElementData("Dichroic", item);
        }
    }
}
