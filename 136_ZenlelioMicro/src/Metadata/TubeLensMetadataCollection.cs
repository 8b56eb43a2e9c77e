namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System.Collections.ObjectModel;

    #endregion

    /// <summary>
    /// Ordered list of tube lenses, keyed by Id and saved as TubeLens elements.
    /// </summary>
    public class TubeLensMetadataCollection : Collection<InstrumentTubeLensMetadata>, IXPersistable
    {
        /// <summary>
        /// Get-or-create: an unknown id appends a new entry, while Find returns null.
        /// </summary>
        public InstrumentTubeLensMetadata Open(string id)
        {
            foreach (InstrumentTubeLensMetadata lightSource in this)
            {
                if (lightSource.Id == id)
                {
                    return lightSource;
                }
            }
            InstrumentTubeLensMetadata item = new InstrumentTubeLensMetadata();
            item.Id = id;
            Add(item);
            return item;
        }

        /// <summary>
        /// Exact Id match; the first of any duplicates wins.
        /// </summary>
        public InstrumentTubeLensMetadata Find(string id)
        {
            foreach (InstrumentTubeLensMetadata objective in this)
            {
                if (objective.Id == id)
                {
                    return objective;
                }
            }
            return null;
        }

        public TubeLensMetadataCollection Clone()
        {
            TubeLensMetadataCollection collection = new TubeLensMetadataCollection();
            foreach (InstrumentTubeLensMetadata objective in this)
            {
                collection.Add(objective.Clone());
            }
            return collection;
        }

        public void LoadFromXml(IXStorage st)
        {
            // Loading replaces the current contents.
            Clear();

            foreach (IXStorage subStorage in st.GetElements(Names.TubeLens))
            {
                InstrumentTubeLensMetadata meta = new InstrumentTubeLensMetadata();
                meta.LoadFromXml(subStorage);

                Add(meta);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Clears old nodes so that repeated saves do not duplicate entries.
            st.RemoveNodes();
            foreach (InstrumentTubeLensMetadata item in this)
            {
                st.SaveAddElementData(Names.TubeLens, item);
            }
        }
    }
}
