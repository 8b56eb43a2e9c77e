using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// List of tube lens references, persisted as one TubeLensRef element each.
    /// </summary>
    public class InformationImageTubeLensMetadataCollection : Collection<InformationImageTubeLensMetadata>, IXPersistable
    {
        /// <summary>
        /// Adds a new <see cref="InformationImageTubeLensMetadata"/> with the <see cref="ObjectReference"/> given by the <paramref name="id"/> to the list.
        /// </summary>
        /// <param name="id">ID of the tube lens.</param>
        public void AddReference(string id)
        {
            var tubeLens = new InformationImageTubeLensMetadata();
            // The getter creates the reference on first access, so the Id can be set directly.
            tubeLens.TubeLensRef.Id = id;

            Add(tubeLens);
        }

        /// <summary>
        /// Clones all items with deep copy.
        /// </summary>
        /// <returns>The deep copy of all items.</returns>
        public InformationImageTubeLensMetadataCollection Clone()
        {
            var ret = new InformationImageTubeLensMetadataCollection();
            foreach (var tubeLensMetadata in this)
            {
                ret.Add(tubeLensMetadata.Clone());
            }
            return ret;
        }

        /// <summary>
        /// Loads information from the storage.
        /// </summary>
        /// <param name="st">The structure to load from.</param>
        public void LoadFromXml(IXStorage st)
        {
            // The list is cleared first, so loading replaces its contents.
            Clear();
            foreach (IXStorage st1 in st.GetElements("TubeLensRef"))
            {
                var reference = new InformationImageTubeLensMetadata();
                reference.TubeLensRef.LoadFromXml(st1);
                Add(reference);
            }
        }

        /// <summary>
        /// Saves information to the storage.
        /// </summary>
        /// <param name="st">The structure to save to.</param>
        public void SaveToXml(IXStorage st)
        {
            // Emptying the node first keeps removed references from surviving in the stored XML.
            st.RemoveNodes();
            foreach (var reference in this)
            {
                st.SaveAddElementData("TubeLensRef", reference.TubeLensRef);
            }
        }
    }
}
