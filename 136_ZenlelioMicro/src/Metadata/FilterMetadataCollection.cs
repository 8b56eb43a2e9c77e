namespace Zenlelio.Micro.Metadata;

/// <summary>
/// A collection of InstrumentFilterMetadata objects.
/// </summary>
public class FilterMetadataCollection : System.Collections.ObjectModel.Collection<InstrumentFilterMetadata>, Zenlelio.Micro.IXPersistable
{
    /// <summary>
    /// Retrieves an InstrumentFilterMetadata object.
    /// If it does not exist, a new one is created.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public InstrumentFilterMetadata Open(string id)
    {
        // First filter with the exact Id wins; duplicates are not rejected.
        foreach (InstrumentFilterMetadata off in this)
        {
            if (off.Id == id)
            {
                return off;
            }
        }

        // A new filter is added when none matches, so Open never returns null.
        var result = new InstrumentFilterMetadata { Id = id };
        Add(result);
        return result;
    }

    /// <summary>
    /// Retrieves an InstrumentFilterMetadata object.
    /// </summary>
    /// <param name="id"></param>
    /// <returns>Null when collection does not contain an object with the specified id.</returns>
    public InstrumentFilterMetadata? Find(string id)
    {
        foreach (InstrumentFilterMetadata off in this)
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
    public FilterMetadataCollection Clone()
    {
        // Each filter is cloned so the copy is independent.
        FilterMetadataCollection result = new FilterMetadataCollection();
        foreach (InstrumentFilterMetadata item in this)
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
        // Loading replaces the contents; missing Filter elements leave it empty.
        Clear();
        foreach (Zenlelio.Micro.IXStorage e in st.GetElements("Filter"))
        {
            var token = new InstrumentFilterMetadata();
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
        // Existing nodes are removed before writing so the file mirrors the list.
        st.RemoveNodes();
        foreach (InstrumentFilterMetadata item in this)
        {
            st.SaveAddElementData("Filter", item);
        }
    }
}
