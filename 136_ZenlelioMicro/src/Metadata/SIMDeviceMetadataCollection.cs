/*
 * Keeps SIM device metadata items keyed by id, stored as child elements named Names.SIMDevice.
 * Open returns the first exact match or appends a new item, while Find only searches. Clone copies
 * the list item by item, and load/save each replace earlier contents.
 */
namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System.Collections.ObjectModel;

    #endregion

    public class SIMDeviceMetadataCollection : Collection<InstrumentSIMDeviceMetadata>, IXPersistable
    {
        public InstrumentSIMDeviceMetadata Open(string id)
        {
            // Matches on ordinary string equality, with no special case for a null or empty id.
            foreach (InstrumentSIMDeviceMetadata det in this)
            {
                if (det.Id == id)
                {
                    return det;
                }
            }
            // Reached when no item matched; appends one new item carrying the requested id.
            InstrumentSIMDeviceMetadata item = new InstrumentSIMDeviceMetadata();
            item.Id = id;
            Add(item);
            return item;
        }

        public InstrumentSIMDeviceMetadata Find(string id)
        {
            foreach (InstrumentSIMDeviceMetadata objective in this)
            {
                if (objective.Id == id)
                {
                    return objective;
                }
            }
            // Returns null when nothing matches, without adding an item.
            return null;
        }

        public SIMDeviceMetadataCollection Clone()
        {
            SIMDeviceMetadataCollection collection = new SIMDeviceMetadataCollection();
            foreach (InstrumentSIMDeviceMetadata objective in this)
            {
                // The copy is built from each item's Clone, in the same order.
                collection.Add(objective.Clone());
            }
            return collection;
        }

        public void LoadFromXml(IXStorage st)
        {
            // Clearing first keeps a second load from duplicating devices.
            Clear();

            foreach (IXStorage subStorage in st.GetElements(Names.SIMDevice))
            {
                InstrumentSIMDeviceMetadata meta = new InstrumentSIMDeviceMetadata();
                meta.LoadFromXml(subStorage);

                Add(meta);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Old child nodes are removed before the current items are written.
            st.RemoveNodes();
            foreach (InstrumentSIMDeviceMetadata item in this)
            {
                st.SaveAddElementData(Names.SIMDevice, item);
            }
        }
    }
}
