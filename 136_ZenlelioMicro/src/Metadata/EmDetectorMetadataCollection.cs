namespace Zenlelio.Micro.Metadata;

/// <summary>
/// A collection of InstrumentEmDetectorMetadata objects.
/// </summary>
public class EmDetectorMetadataCollection : System.Collections.ObjectModel.Collection<InstrumentEmDetectorMetadata>, Zenlelio.Micro.IXPersistable
{
    /// <summary>
    /// Retrieves an InstrumentEmDetectorMetadata object.
    /// If it does not exist, a new one is created.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public InstrumentEmDetectorMetadata Open(string id)
    {
        // First exact Id match is returned; duplicates later in the list are unreachable here.
        foreach (InstrumentEmDetectorMetadata off in this)
        {
            if (off.Id == id)
            {
                return off;
            }
        }

        // No match creates and appends a detector, so Open has a side effect Find does not.
        var result = new InstrumentEmDetectorMetadata { Id = id };
        Add(result);
        return result;
    }

    /// <summary>
    /// Retrieves an InstrumentEmDetectorMetadata object.
    /// </summary>
    /// <param name="id"></param>
    /// <returns>Null when collection does not contain an object with the specified id.</returns>
    public InstrumentEmDetectorMetadata? Find(string id)
    {
        foreach (InstrumentEmDetectorMetadata off in this)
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
    public EmDetectorMetadataCollection Clone()
    {
        // Every detector is cloned; the new list shares no objects with this one.
        EmDetectorMetadataCollection result = new EmDetectorMetadataCollection();
        foreach (InstrumentEmDetectorMetadata item in this)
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
        // Clearing first means a failed element load leaves a partial list, not the old one.
        Clear();
        foreach (Zenlelio.Micro.IXStorage e in st.GetElements("EmDetector"))
        {
            var token = new InstrumentEmDetectorMetadata();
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
        // All child nodes are removed before each EmDetector is written.
        st.RemoveNodes();
        foreach (InstrumentEmDetectorMetadata item in this)
        {
            st.SaveAddElementData("EmDetector", item);
        }
    }
}
