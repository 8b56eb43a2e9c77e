/*
 * Keeps microscope metadata items that callers can find or create by id, copy, and persist as
 * child elements named Names.Microscope. Open delegates to Find, so it shares Find's exact match
 * and its fallback for an empty id. Load and save each replace the previous contents.
 */
namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System.Collections.ObjectModel;

    #endregion

    public class MicroscopeMetadataCollection : Collection<InstrumentMicroscopeMetadata>, IXPersistable
    {
        public InstrumentMicroscopeMetadata Open(string id)
        {
            // When Find returns an item, nothing is added. With an empty or null id and a
            // non-empty collection, that item is the first one.
            InstrumentMicroscopeMetadata obj = Find(id);
            if (obj != null)
            {
                return obj;
            }

            obj = new InstrumentMicroscopeMetadata();
            // A new item is created only when Find returned null.
            obj.Id = id;
            Add(obj);
            return obj;
        }

        public InstrumentMicroscopeMetadata Find(string id)
        {
            foreach (InstrumentMicroscopeMetadata lightSource in this)
            {
                if (lightSource.Id == id)
                {
                    return lightSource;
                }
            }
            // Reached only when no Id matched exactly. A null or empty id then yields the first
            // item, while any other id, or an empty collection, results in null.
            foreach (InstrumentMicroscopeMetadata lightSource in this)
            {
                if (string.IsNullOrEmpty(id))
                {
                    return lightSource;
                }
            }
            return null;
        }

        public MicroscopeMetadataCollection Clone()
        {
            MicroscopeMetadataCollection collection = new MicroscopeMetadataCollection();
            foreach (InstrumentMicroscopeMetadata item in this)
            {
                // The new collection receives each item's own Clone, in the same order.
                collection.Add(item.Clone());
            }
            return collection;
        }

        public void LoadFromXml(IXStorage st)
        {
            // Clearing first makes a reload replace the items.
            Clear();

            foreach (IXStorage subStorage in st.GetElements(Names.Microscope))
            {
                var meta = new InstrumentMicroscopeMetadata();
                meta.LoadFromXml(subStorage);
                Add(meta);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Existing child nodes are removed so the storage mirrors the current list exactly.
            st.RemoveNodes();

            foreach (InstrumentMicroscopeMetadata item in this)
            {
                st.SaveAddElementData(Names.Microscope, item);
            }
        }
    }
}
