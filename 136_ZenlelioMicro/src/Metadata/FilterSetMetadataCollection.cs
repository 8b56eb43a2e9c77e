namespace Zenlelio.Micro.Metadata;

/// <summary>
/// A collection of InstrumentFilterSetMetadata objects.
/// </summary>
public class FilterSetMetadataCollection : System.Collections.ObjectModel.Collection<InstrumentFilterSetMetadata>, Zenlelio.Micro.IXPersistable
{
    /// <summary>
    /// Retrieves an InstrumentFilterSetMetadata object.
    /// If it does not exist, a new one is created.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public InstrumentFilterSetMetadata Open(string id)
    {
        // Returns the first set whose Id equals the given one exactly.
        foreach (InstrumentFilterSetMetadata off in this)
        {
            if (off.Id == id)
            {
                return off;
            }
        }

        // No match adds a new set, so Open changes the collection unlike Find.
        var result = new InstrumentFilterSetMetadata { Id = id };
        Add(result);
        return result;
    }

    /// <summary>
    /// Retrieves an InstrumentFilterSetMetadata object.
    /// </summary>
    /// <param name="id"></param>
    /// <returns>Null when collection does not contain an object with the specified id.</returns>
    public InstrumentFilterSetMetadata? Find(string id)
    {
        foreach (InstrumentFilterSetMetadata off in this)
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
    public FilterSetMetadataCollection Clone()
    {
        // Sets are cloned one by one into a new list in the same order.
        FilterSetMetadataCollection result = new FilterSetMetadataCollection();
        foreach (InstrumentFilterSetMetadata item in this)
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
        // Old sets are dropped; only FilterSet elements are loaded.
        Clear();
        foreach (Zenlelio.Micro.IXStorage e in st.GetElements("FilterSet"))
        {
            var token = new InstrumentFilterSetMetadata();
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
        // All child nodes are removed first so removed sets vanish from the saved file.
        st.RemoveNodes();
        foreach (InstrumentFilterSetMetadata item in this)
        {
            st.SaveAddElementData("FilterSet", item);
        }
    }
}
