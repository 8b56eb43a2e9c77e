namespace Zenlelio.Micro.Metadata;

/// <summary>
/// A collection of InstrumentCylindricalLensMetadata objects.
/// </summary>
public class CylindricalLensMetadataCollection : System.Collections.ObjectModel.Collection<InstrumentCylindricalLensMetadata>, Zenlelio.Micro.IXPersistable
{
    /// <summary>
    /// Retrieves an InstrumentCylindricalLensMetadata object.
    /// If it does not exist, a new one is created.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public InstrumentCylindricalLensMetadata Open(string id)
    {
        // Linear scan by Id; the first match wins if duplicates exist.
        foreach (InstrumentCylindricalLensMetadata off in this)
        {
            if (off.Id == id)
            {
                return off;
            }
        }

        // A missing id is added at once, so Open always changes the collection when it finds
        // nothing.
        var result = new InstrumentCylindricalLensMetadata { Id = id };
        Add(result);
        return result;
    }

    /// <summary>
    /// Retrieves an InstrumentCylindricalLensMetadata object.
    /// </summary>
    /// <param name="id"></param>
    /// <returns>Null when collection does not contain an object with the specified id.</returns>
    public InstrumentCylindricalLensMetadata? Find(string id)
    {
        foreach (InstrumentCylindricalLensMetadata off in this)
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
    public CylindricalLensMetadataCollection Clone()
    {
        // Each item is cloned, so the copies share no metadata objects with this collection.
        CylindricalLensMetadataCollection result = new CylindricalLensMetadataCollection();
        foreach (InstrumentCylindricalLensMetadata item in this)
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
        // Existing items are dropped first; a storage with no CylindricalLens elements leaves the
        // collection empty.
        Clear();
        foreach (Zenlelio.Micro.IXStorage e in st.GetElements("CylindricalLens"))
        {
            var token = new InstrumentCylindricalLensMetadata();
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
        // All child nodes are removed before writing, so items removed from the collection
        // disappear from the file.
        st.RemoveNodes();
        foreach (InstrumentCylindricalLensMetadata item in this)
        {
            st.SaveAddElementData("CylindricalLens", item);
        }
    }
}
