using System.Linq;
using System.Xml.Linq;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// The descriptions of the attachments of an image (element <c>AttachmentInfos</c>, one child element per
    /// attachment). The entries are kept as the XML elements they were loaded from and written back unchanged.
    /// </summary>
    public class AttachmentInfoMetadataCollection : MetadataStore
    {
        /// <summary>The number of attachment entries.</summary>
        public int Count => ((XElement)this.Storage.StorageElement).Elements().Count();

        public new AttachmentInfoMetadataCollection Clone()
        {
            var clone = new AttachmentInfoMetadataCollection();
            AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "AttachmentInfos" };
        }
    }
}
