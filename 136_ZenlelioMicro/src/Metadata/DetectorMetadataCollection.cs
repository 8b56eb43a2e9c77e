namespace Zenlelio.Micro.Metadata;

/// <summary>
/// A collection of InstrumentDetectorMetadata objects.
/// </summary>
public class DetectorMetadataCollection : System.Collections.ObjectModel.Collection<InstrumentDetectorMetadata>, Zenlelio.Micro.IXPersistable
{
    /// <summary>
    /// Retrieves an InstrumentDetectorMetadata object.
    /// If it does not exist, a new one is created.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public InstrumentDetectorMetadata Open(string id)
    {
        // First matching Id wins; ids are not checked for uniqueness.
        foreach (InstrumentDetectorMetadata off in this)
        {
            if (off.Id == id)
            {
                return off;
            }
        }

        // Not found means a new detector is appended and returned, never null.
        var result = new InstrumentDetectorMetadata { Id = id };
        Add(result);
        return result;
    }

    /// <summary>
    /// Retrieves an InstrumentDetectorMetadata object.
    /// </summary>
    /// <param name="id"></param>
    /// <returns>Null when collection does not contain an object with the specified id.</returns>
    public InstrumentDetectorMetadata? Find(string id)
    {
        foreach (InstrumentDetectorMetadata off in this)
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
    public DetectorMetadataCollection Clone()
    {
        // Items are cloned one by one, giving independent copies in the same order.
        DetectorMetadataCollection result = new DetectorMetadataCollection();
        foreach (InstrumentDetectorMetadata item in this)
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
        // Clearing first makes loading replace, not append to, the current detectors.
        Clear();
        foreach (Zenlelio.Micro.IXStorage e in st.GetElements("Detector"))
        {
            var token = new InstrumentDetectorMetadata();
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
        // Old nodes go first so the saved list matches the collection exactly.
        st.RemoveNodes();
        foreach (InstrumentDetectorMetadata item in this)
        {
            st.SaveAddElementData("Detector", item);
        }
    }
}
