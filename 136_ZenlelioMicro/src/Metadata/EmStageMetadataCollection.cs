namespace Zenlelio.Micro.Metadata;

/// <summary>
/// A collection of InstrumentEmStageMetadata objects.
/// </summary>
public class EmStageMetadataCollection : System.Collections.ObjectModel.Collection<InstrumentEmStageMetadata>, Zenlelio.Micro.IXPersistable
{
    /// <summary>
    /// Retrieves an InstrumentEmStageMetadata object.
    /// If it does not exist, a new one is created.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public InstrumentEmStageMetadata Open(string id)
    {
        // First stage with an exactly equal Id is returned.
        foreach (InstrumentEmStageMetadata off in this)
        {
            if (off.Id == id)
            {
                return off;
            }
        }

        // If absent, a new stage is added and returned, so Open may grow the list.
        var result = new InstrumentEmStageMetadata { Id = id };
        Add(result);
        return result;
    }

    /// <summary>
    /// Retrieves an InstrumentEmStageMetadata object.
    /// </summary>
    /// <param name="id"></param>
    /// <returns>Null when collection does not contain an object with the specified id.</returns>
    public InstrumentEmStageMetadata? Find(string id)
    {
        foreach (InstrumentEmStageMetadata off in this)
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
    public EmStageMetadataCollection Clone()
    {
        // Stages are cloned individually, giving an independent list.
        EmStageMetadataCollection result = new EmStageMetadataCollection();
        foreach (InstrumentEmStageMetadata item in this)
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
        // Clears first; only EmStage elements become items.
        Clear();
        foreach (Zenlelio.Micro.IXStorage e in st.GetElements("EmStage"))
        {
            var token = new InstrumentEmStageMetadata();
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
        // Removes existing nodes so the saved stages match the collection.
        st.RemoveNodes();
        foreach (InstrumentEmStageMetadata item in this)
        {
            st.SaveAddElementData("EmStage", item);
        }
    }
}
