/*
 * Keeps light source metadata items addressed by id. Open gets or creates an item, Find only looks
 * one up, Clone copies each item, and load/save use child elements named Names.LightSource. Ids
 * are compared with ordinary string equality, so matching is exact and case-sensitive.
 */
namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System.Collections.ObjectModel;

    #endregion

    public class LightSourceMetadataCollection : Collection<InstrumentLightSourceMetadata>, IXPersistable
    {
        public InstrumentLightSourceMetadata Open(string id)
        {
            // Open scans on its own instead of calling Find, so there is no special case for an
            // empty id.
            foreach (InstrumentLightSourceMetadata lightSource in this)
            {
                if (lightSource.Id == id)
                {
                    return lightSource;
                }
            }
            // When no id matches exactly, a new item is appended. Any unused id, null or empty
            // included, grows the collection by one.
            InstrumentLightSourceMetadata item = new InstrumentLightSourceMetadata();
            item.Id = id;
            Add(item);
            return item;
        }

        public InstrumentLightSourceMetadata Find(string id)
        {
            foreach (InstrumentLightSourceMetadata objective in this)
            {
                if (objective.Id == id)
                {
                    return objective;
                }
            }
            // Returns null when nothing matches and never adds an item.
            return null;
        }

        public LightSourceMetadataCollection Clone()
        {
            LightSourceMetadataCollection collection = new LightSourceMetadataCollection();
            foreach (InstrumentLightSourceMetadata objective in this)
            {
                // Copies come from each item's own Clone, in the same order.
                collection.Add(objective.Clone());
            }
            return collection;
        }

        public void LoadFromXml(IXStorage st)
        {
            // Clearing first makes loading replace the current items.
            Clear();

            foreach (IXStorage subStorage in st.GetElements(Names.LightSource))
            {
                InstrumentLightSourceMetadata meta = new InstrumentLightSourceMetadata();
                meta.LoadFromXml(subStorage);

                Add(meta);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Existing children are dropped before writing, so the storage ends up holding exactly
            // the current items.
            st.RemoveNodes();
            foreach (InstrumentLightSourceMetadata item in this)
            {
                st.SaveAddElementData(Names.LightSource, item);
            }
        }
    }
}
