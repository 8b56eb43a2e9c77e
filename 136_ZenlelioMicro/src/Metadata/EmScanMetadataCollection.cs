namespace Zenlelio.Micro.Metadata;

/// <summary>
/// A collection of InstrumentEmScanMetadata objects.
/// </summary>
public class EmScanMetadataCollection : System.Collections.ObjectModel.Collection<InstrumentEmScanMetadata>, Zenlelio.Micro.IXPersistable
{
    /// <summary>
    /// Retrieves an InstrumentEmScanMetadata object.
    /// If it does not exist, a new one is created.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public InstrumentEmScanMetadata Open(string id)
    {
        // Linear search by exact Id, first match wins.
        foreach (InstrumentEmScanMetadata off in this)
        {
            if (off.Id == id)
            {
                return off;
            }
        }

        // Missing ids are created and added, never returning null.
        var result = new InstrumentEmScanMetadata { Id = id };
        Add(result);
        return result;
    }

    /// <summary>
    /// Retrieves an InstrumentEmScanMetadata object.
    /// </summary>
    /// <param name="id"></param>
    /// <returns>Null when collection does not contain an object with the specified id.</returns>
    public InstrumentEmScanMetadata? Find(string id)
    {
        foreach (InstrumentEmScanMetadata off in this)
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
    public EmScanMetadataCollection Clone()
    {
        // Deep copy: each scan is cloned, keeping order.
        EmScanMetadataCollection result = new EmScanMetadataCollection();
        foreach (InstrumentEmScanMetadata item in this)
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
        // Replaces contents with the EmScan elements found, empty if none.
        Clear();
        foreach (Zenlelio.Micro.IXStorage e in st.GetElements("EmScan"))
        {
            var token = new InstrumentEmScanMetadata();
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
        // Old nodes are removed so deleted scans are not kept in the file.
        st.RemoveNodes();
        foreach (InstrumentEmScanMetadata item in this)
        {
            st.SaveAddElementData("EmScan", item);
        }
    }
}
