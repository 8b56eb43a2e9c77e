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

        /// <summary>The description of the label image; null when there is none.</summary>
        public AttachmentLabelInfoMetadata FindLabelInfo()
        {
            return this.Storage.HasElement(AttachmentLabelInfoMetadata.ElementName)
                ? new AttachmentLabelInfoMetadata(this.Storage.GetElement(AttachmentLabelInfoMetadata.ElementName))
                : null;
        }

        /// <summary>The description of the label image, added when there is none.</summary>
        public AttachmentLabelInfoMetadata OpenLabelInfo()
        {
            return new AttachmentLabelInfoMetadata(this.Storage.OpenElement(AttachmentLabelInfoMetadata.ElementName));
        }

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

    /// <summary>
    /// The description of the label image among the attachment infos. It reads and writes the
    /// element of the collection itself, so changes are kept with the collection.
    /// </summary>
    public class AttachmentLabelInfoMetadata : MetadataStore
    {
        public const string ElementName = "Label";

        public AttachmentLabelInfoMetadata()
        {
        }

        internal AttachmentLabelInfoMetadata(IXStorage element)
        {
            this.Storage = element;
        }

        /// <summary>The rotation the label is shown with, relative to east, in radians; NaN when none is stored.</summary>
        public double DisplayRotationAngle
        {
            get => GetValue(nameof(DisplayRotationAngle), double.NaN);
            set => SetValue(nameof(DisplayRotationAngle), value);
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "AttachmentInfos", ElementName };
        }
    }
}
