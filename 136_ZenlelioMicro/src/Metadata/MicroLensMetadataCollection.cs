/*
 * Lists the per-lens entries of a micro lens array and persists each one as a child element named
 * by ElementName. There is no lookup by id. Items keep the order in which they were loaded or
 * added.
 */
namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System.Collections.ObjectModel;

    #endregion

    public class MicroLensMetadataCollection : Collection<MicroLensArrayMetadata.MicroLensMetadata>, IXPersistable
    {
        /// <summary>
        /// The same name is used for both reading and writing, so changing it stops earlier saved
        /// data from loading.
        /// </summary>
        private const string ElementName = "MicroLens";

        public void LoadFromXml(IXStorage storage)
        {
            // Clearing first makes loading replace, not extend, the list.
            Clear();

            foreach (IXStorage subStorage in storage.GetElements(ElementName))
            {
                var metadata = new MicroLensArrayMetadata.MicroLensMetadata();
                metadata.LoadFromXml(subStorage);

                Add(metadata);
            }
        }

        public void SaveToXml(IXStorage storage)
        {
            // Dropping existing children first keeps removed lenses out of the saved data.
            storage.RemoveNodes();

            foreach (var metadata in this)
            {
                storage.SaveAddElementData(ElementName, metadata);
            }
        }

        public MicroLensMetadataCollection Clone()
        {
            var clone = new MicroLensMetadataCollection();
            foreach (MicroLensArrayMetadata.MicroLensMetadata item in this)
            {
                // Each lens entry is copied through its own Clone.
                clone.Add(item.Clone());
            }
            return clone;
        }
    }
}
