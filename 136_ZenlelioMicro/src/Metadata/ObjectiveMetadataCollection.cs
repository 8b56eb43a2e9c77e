/*
 * Keeps objective metadata items keyed by id and persisted as child elements named
 * Names.Objective. Open delegates to Find, which only accepts exact id matches. So, unlike the
 * microscope and incubation lists, an empty id does not fall back to the first item.
 */
namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System.Collections.ObjectModel;

    #endregion

    public class ObjectiveMetadataCollection : Collection<InstrumentObjectiveMetadata>, IXPersistable
    {
        public InstrumentObjectiveMetadata Open(string id)
        {
            // A new item is added only when Find returns null, for example Open("") when no item
            // has an empty Id.
            InstrumentObjectiveMetadata obj = Find(id);
            if (obj != null)
            {
                return obj;
            }

            obj = new InstrumentObjectiveMetadata();
            obj.Id = id;
            Add(obj);
            return obj;
        }

        public InstrumentObjectiveMetadata Find(string id)
        {
            foreach (InstrumentObjectiveMetadata objective in this)
            {
                if (objective.Id == id)
                {
                    return objective;
                }
            }
            // Returns null on no match; this method never adds an item.
            return null;
        }

        public ObjectiveMetadataCollection Clone()
        {
            ObjectiveMetadataCollection collection = new ObjectiveMetadataCollection();
            foreach (InstrumentObjectiveMetadata objective in this)
            {
                // Each objective is copied through its own Clone.
                collection.Add(objective.Clone());
            }
            return collection;
        }

        public void LoadFromXml(IXStorage st)
        {
            // Clearing first makes loading replace the list.
            Clear();

            foreach (IXStorage subStorage in st.GetElements(Names.Objective))
            {
                InstrumentObjectiveMetadata meta = new InstrumentObjectiveMetadata();
                meta.LoadFromXml(subStorage);

                Add(meta);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Dropping old children keeps removed objectives out of the saved data.
            st.RemoveNodes();
            foreach (InstrumentObjectiveMetadata item in this)
            {
                st.SaveAddElementData(Names.Objective, item);
            }
        }
    }
}
