namespace Zenlelio.Micro.Metadata;

/// <summary>
/// A collection of InstrumentEmColumnMetadata objects.
/// </summary>
public class EmColumnMetadataCollection : System.Collections.ObjectModel.Collection<InstrumentEmColumnMetadata>, Zenlelio.Micro.IXPersistable
{
    /// <summary>
    /// Retrieves an InstrumentEmColumnMetadata object.
    /// If it does not exist, a new one is created.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public InstrumentEmColumnMetadata Open(string id)
    {
        // Returns the first column whose Id matches exactly.
        foreach (InstrumentEmColumnMetadata off in this)
        {
            if (off.Id == id)
            {
                return off;
            }
        }

        // Adds a new column when none matches, so callers always get an instance.
        var result = new InstrumentEmColumnMetadata { Id = id };
        Add(result);
        return result;
    }

    /// <summary>
    /// Retrieves an InstrumentEmColumnMetadata object.
    /// </summary>
    /// <param name="id"></param>
    /// <returns>Null when collection does not contain an object with the specified id.</returns>
    public InstrumentEmColumnMetadata? Find(string id)
    {
        foreach (InstrumentEmColumnMetadata off in this)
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
    public EmColumnMetadataCollection Clone()
    {
        // Items are cloned so changes to the copy do not reach this collection.
        EmColumnMetadataCollection result = new EmColumnMetadataCollection();
        foreach (InstrumentEmColumnMetadata item in this)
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
        // Loading replaces contents; only EmColumn elements are read, others are ignored.
        Clear();
        foreach (Zenlelio.Micro.IXStorage e in st.GetElements("EmColumn"))
        {
            var token = new InstrumentEmColumnMetadata();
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
        // Existing nodes are removed so the file holds only current columns.
        st.RemoveNodes();
        foreach (InstrumentEmColumnMetadata item in this)
        {
            st.SaveAddElementData("EmColumn", item);
        }
    }
}
