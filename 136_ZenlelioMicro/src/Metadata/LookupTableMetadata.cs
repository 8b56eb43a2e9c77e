using System.Collections.ObjectModel;
using System.Linq;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Metadata based information about a look-up table.
    /// </summary>
    public class LookupTableMetadata : MetadataStore
    {
        /// <summary>
        /// Gets or sets the look-up table ID.
        /// </summary>
        /// <value>The look-up table ID.</value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the target values of the look-up table.
        /// </summary>
        /// <value>The target values of the look-up table.</value>
        public string TargetValues
        {
            // Returns an empty string when no target values are stored.
            get => GetValue("TargetValues", string.Empty);
            set => SetValue("TargetValues", value);
        }

        /// <summary>
        /// Gets or sets the bits per sample in the source image grid.
        /// </summary>
        /// <value>The bits per sample in the source image grid.</value>
        public int SourceBits
        {
            // Returns 0 when no value is stored.
            get => GetValue("SourceBits", 0);
            set => SetValue("SourceBits", value);
        }

        /// <summary>
        /// Gets or sets the sample bits per LUT table entry.
        /// </summary>
        /// <value>The sample bits per LUT table entry.</value>
        public int TargetBits
        {
            // Returns 0 when no value is stored.
            get => GetValue("TargetBits", 0);
            set => SetValue("TargetBits", value);
        }

        /// <summary>
        /// Clones all items with deep copy.
        /// </summary>
        /// <returns>The deep copy of all items.</returns>
        public LookupTableMetadata Clone()
        {
            // Id is a plain property outside the value store, so it is copied here explicitly.
            // AddClonedItems copies only the stored values.
            var ret = new LookupTableMetadata {Id = Id};
            AddClonedItems(ret);
            return ret;
        }

        /// <summary>
        /// Keys for XML persistence.
        /// </summary>
        private static class Keys
        {
            /// <summary>
            /// The look-up table ID.
            /// </summary>
            public const string Id = "Id";
        }

        /// <summary>
        /// Persists this look-up table information to a XML element.
        /// </summary>
        /// <param name="storage">The <see cref="IXStorage"/> that contains the element.</param>
        protected override void SaveToXmlCore(IXStorage storage)
        {
            // NEVER EVER CHANGE THIS METHOD TO PASS NULL AS AN OBJECT!
            base.SaveToXmlCore(storage);
            // Id is written as an attribute because it is not part of the base value store.
            storage.SetAttributeValue(Keys.Id, Id);
        }

        /// <summary>
        /// Populates this look-up table information from a XML element.
        /// </summary>
        /// <param name="storage">The <see cref="IXStorage"/> that will be populated.</param>
        protected override void LoadFromXmlCore(IXStorage storage)
        {
            base.LoadFromXmlCore(storage);
            // A missing attribute yields an empty string, not null.
            Id = storage.GetAttributeValue(Keys.Id, string.Empty);
        }
    }

    /// <summary>
    /// Metadata collection for look-up table information.
    /// </summary>
    public class LookupTableMetadataCollection : Collection<LookupTableMetadata>, IXPersistable
    {
        /// <summary>
        /// Name of the XML element containing a single look-up table.
        /// </summary>
        private const string XmlElementName = "LookupTable";

        /// <summary>
        /// Clears this collection and fills it with new items that are filled with information found in the specified <paramref name="storage"/>.
        /// </summary>
        public void LoadFromXml(IXStorage storage)
        {
            // The collection is cleared first, so loading replaces its contents instead of
            // appending to them.
            Clear();
            // Each LookupTable element becomes one item, in document order.
            foreach (IXStorage st1 in storage.GetElements(XmlElementName))
            {
                var metadata = new LookupTableMetadata();
                metadata.LoadFromXml(st1);
                Add(metadata);
            }
        }

        /// <summary>
        /// Saves information present in this collection to a specified xml tag. The method creates the node hierarchy if necessary.
        /// The specified node is emptied before writing information to the storage.
        /// </summary>
        public void SaveToXml(IXStorage storage)
        {
            // Emptying the node first keeps tables removed from the collection from surviving in
            // the stored XML.
            storage.RemoveNodes(); // Remove all nodes

            foreach (var el in this)
            {
                storage.SaveAddElementData(XmlElementName, el);
            }
        }

        /// <summary>
        /// Finds the look-up table with the specified ID.
        /// If no look-up table with the specified ID was found, <see langword="null" /> is returned.
        /// </summary>
        /// <param name="id">The look-up table ID.</param>
        /// <returns>The look-up table metadata with the specified ID, or <see langword="null" />, if it was not found.</returns>
        public LookupTableMetadata Find(string id)
        {
            // Ids are compared with ordinal string equality, and the first match wins when Ids
            // repeat. A null id matches items whose Id is null.
            return this.FirstOrDefault(lookupTable => lookupTable.Id == id);
        }

        /// <summary>
        /// Clones all items with deep copy.
        /// </summary>
        /// <returns>The deep copy of all items.</returns>
        public LookupTableMetadataCollection Clone()
        {
            var ret = new LookupTableMetadataCollection();
            foreach (var lookupTableMetadata in this)
            {
                // Each item is cloned, so the copy shares no item objects with this collection.
                ret.Add(lookupTableMetadata.Clone());
            }
            return ret;
        }
    }
}
