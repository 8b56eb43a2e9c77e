/*
 * Keeps lightsheet condenser metadata items keyed by id, stored as child elements named
 * Names.LightsheetCondenser. Open returns the first item whose Id equals the argument or appends a
 * new one. Find only searches. Loading and saving replace the previous contents in full.
 */
namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System.Collections.ObjectModel;

    #endregion

    public class LightsheetCondenserMetadataCollection : Collection<InstrumentLightsheetCondenserMetadata>, IXPersistable
    {
        public InstrumentLightsheetCondenserMetadata Open(string id)
        {
            // Open uses its own exact-match scan, so a null or empty id gets no special case.
            foreach (InstrumentLightsheetCondenserMetadata condenser in this)
            {
                if (condenser.Id == id)
                {
                    return condenser;
                }
            }
            // When no id matches, a fresh item takes this id and is appended. An unused id always
            // adds exactly one item.
            InstrumentLightsheetCondenserMetadata item = new InstrumentLightsheetCondenserMetadata();
            item.Id = id;
            Add(item);
            return item;
        }

        public InstrumentLightsheetCondenserMetadata Find(string id)
        {
            foreach (InstrumentLightsheetCondenserMetadata objective in this)
            {
                if (objective.Id == id)
                {
                    return objective;
                }
            }
            // Returns null when nothing matches; no item is created.
            return null;
        }

        public LightsheetCondenserMetadataCollection Clone()
        {
            LightsheetCondenserMetadataCollection collection = new LightsheetCondenserMetadataCollection();
            foreach (InstrumentLightsheetCondenserMetadata objective in this)
            {
                // Each element is duplicated through its own Clone, in the same order.
                collection.Add(objective.Clone());
            }
            return collection;
        }

        public void LoadFromXml(IXStorage st)
        {
            // Clearing before reading means a second load does not duplicate items.
            Clear();

            foreach (IXStorage subStorage in st.GetElements(Names.LightsheetCondenser))
            {
                InstrumentLightsheetCondenserMetadata meta = new InstrumentLightsheetCondenserMetadata();
                meta.LoadFromXml(subStorage);

                Add(meta);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Old child nodes are removed first, so condensers deleted from the list are not left
            // in storage.
            st.RemoveNodes();
            foreach (InstrumentLightsheetCondenserMetadata item in this)
            {
                st.SaveAddElementData(Names.LightsheetCondenser, item);
            }
        }
    }
}
