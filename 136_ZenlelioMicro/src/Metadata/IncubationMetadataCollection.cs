/*
 * Keeps a list of incubation metadata items that callers can look up or create by id, copy, and
 * read from or write to a storage as repeated child elements named by Names.Incubation. Open goes
 * through Find, so both share the same lookup rules, including the fallback for an empty id.
 * Loading and saving each replace what was there before instead of merging with it.
 */
namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System.Collections.ObjectModel;

    #endregion

    public class IncubationMetadataCollection : Collection<InstrumentIncubationMetadata>, IXPersistable
    {
        /// <summary>
        /// Returns whatever Find yields and otherwise appends a new item carrying this id. Because
        /// of Find's fallback, Open("") on a non-empty collection returns the first item and adds
        /// nothing.
        /// </summary>
        public InstrumentIncubationMetadata Open(string id)
        {
            InstrumentIncubationMetadata obj = Find(id);
            if (obj != null)
            {
                return obj;
            }

            obj = new InstrumentIncubationMetadata();
            obj.Id = id;
            Add(obj);
            return obj;
        }

        public InstrumentIncubationMetadata Find(string id)
        {
            // Ids are compared with ordinary string equality, so a match must be exact and
            // case-sensitive.
            foreach (InstrumentIncubationMetadata lightSource in this)
            {
                if (lightSource.Id == id)
                {
                    return lightSource;
                }
            }
            // This loop runs only when no item's Id equals id. For a null or empty id it returns
            // the first item. For any other id, or for an empty collection, control falls through
            // to null.
            foreach (InstrumentIncubationMetadata lightSource in this)
            {
                if (string.IsNullOrEmpty(id))
                {
                    return lightSource;
                }
            }
            return null;
        }

        public IncubationMetadataCollection Clone()
        {
            IncubationMetadataCollection collection = new IncubationMetadataCollection();
            foreach (InstrumentIncubationMetadata detector in this)
            {
                // Each item's own Clone fills the new collection, in the same order as the source.
                collection.Add(detector.Clone());
            }
            return collection;
        }

        public void LoadFromXml(IXStorage st)
        {
            // Clearing first makes a reload replace the items rather than append to them.
            Clear();

            foreach (IXStorage subStorage in st.GetElements(Names.Incubation))
            {
                var meta = new InstrumentIncubationMetadata();
                meta.LoadFromXml(subStorage);
                Add(meta);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Removing the child nodes first keeps entries from an earlier save from remaining
            // next to the ones written below.
            st.RemoveNodes();

            foreach (InstrumentIncubationMetadata item in this)
            {
                st.SaveAddElementData(Names.Incubation, item);
            }
        }
    }
}
