/*
 * Keeps SLM device metadata items keyed by id, stored as child elements named Names.SLMDevice.
 * Open finds the first item with an equal Id or appends a new one, while Find only searches.
 * Loading and saving each start by discarding what was there.
 */
namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System.Collections.ObjectModel;

    #endregion

    public class SLMDeviceMetadataCollection : Collection<InstrumentSLMDeviceMetadata>, IXPersistable
    {
        public InstrumentSLMDeviceMetadata Open(string id)
        {
            // Uses an exact, case-sensitive id comparison; an empty id has no special meaning.
            foreach (InstrumentSLMDeviceMetadata det in this)
            {
                if (det.Id == id)
                {
                    return det;
                }
            }
            // A fresh item is appended only when the scan found no match.
            InstrumentSLMDeviceMetadata item = new InstrumentSLMDeviceMetadata();
            item.Id = id;
            Add(item);
            return item;
        }

        public InstrumentSLMDeviceMetadata Find(string id)
        {
            foreach (InstrumentSLMDeviceMetadata objective in this)
            {
                if (objective.Id == id)
                {
                    return objective;
                }
            }
            // Returns null for an unknown id; nothing is created.
            return null;
        }

        public SLMDeviceMetadataCollection Clone()
        {
            SLMDeviceMetadataCollection collection = new SLMDeviceMetadataCollection();
            foreach (InstrumentSLMDeviceMetadata objective in this)
            {
                // Each device is duplicated through its own Clone.
                collection.Add(objective.Clone());
            }
            return collection;
        }

        public void LoadFromXml(IXStorage st)
        {
            // Clearing first makes loading replace the current devices.
            Clear();

            foreach (IXStorage subStorage in st.GetElements(Names.SLMDevice))
            {
                InstrumentSLMDeviceMetadata meta = new InstrumentSLMDeviceMetadata();
                meta.LoadFromXml(subStorage);

                Add(meta);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Existing children are removed, so devices dropped from the list disappear from
            // storage.
            st.RemoveNodes();
            foreach (InstrumentSLMDeviceMetadata item in this)
            {
                st.SaveAddElementData(Names.SLMDevice, item);
            }
        }
    }
}
