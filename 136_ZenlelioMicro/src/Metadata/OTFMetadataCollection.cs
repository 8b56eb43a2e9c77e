/*
 * Keeps OTF metadata items keyed by id, with Open to get or create one, Clone to copy the list,
 * and load/save through child elements named Names.OTF. There is no lookup that avoids creating an
 * item.
 */
namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System.Collections.ObjectModel;

    #endregion

    public class OTFMetadataCollection : Collection<InstrumentOTFMetadata>, IXPersistable
    {
        public InstrumentOTFMetadata Open(string id)
        {
            // Returns the first item whose Id equals id exactly, using ordinary string comparison.
            foreach (InstrumentOTFMetadata det in this)
            {
                if (det.Id == id)
                {
                    return det;
                }
            }
            // Reached when no id matched; the new item is appended, so every unused id adds one
            // entry.
            InstrumentOTFMetadata item = new InstrumentOTFMetadata();
            item.Id = id;
            Add(item);
            return item;
        }

        public OTFMetadataCollection Clone()
        {
            OTFMetadataCollection collection = new OTFMetadataCollection();
            foreach (InstrumentOTFMetadata objective in this)
            {
                // Copies come from each item's Clone, in the same order.
                collection.Add(objective.Clone());
            }
            return collection;
        }

        public void LoadFromXml(IXStorage st)
        {
            // Clearing first makes loading replace the current items.
            Clear();

            foreach (IXStorage subStorage in st.GetElements(Names.OTF))
            {
                InstrumentOTFMetadata meta = new InstrumentOTFMetadata();
                meta.LoadFromXml(subStorage);

                Add(meta);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Removing existing nodes first keeps the saved list identical to the in-memory one.
            st.RemoveNodes();
            foreach (InstrumentOTFMetadata item in this)
            {
                st.SaveAddElementData(Names.OTF, item);
            }
        }
    }
}
