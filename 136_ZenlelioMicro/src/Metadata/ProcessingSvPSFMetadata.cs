using System.Windows;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Processing metadata for space variant PSF.
    /// </summary>
    public class ProcessingSvPSFMetadata : MetadataStore
    {
        /// <summary>
        /// The XML schema path of this store.
        /// </summary>
        private static string[] schemaPath = new string[] { "SvPsf" };

        /// <summary>
        /// Gets a value indicating whether PCA coefficients are available.
        /// </summary>
        public bool HasPcaCoefficients
        {
            get
            {
                return Storage.HasElement("PcaCoefficients");
            }
        }

        /// <summary>
        /// Returns the PCA coefficients if available, otherwise <c>null</c>.
        /// </summary>
        public IXPersistable PcaCoefficients
        {
            get
            {
                if (!this.HasPcaCoefficients)
                {
                    return null;
                }

                // Reading deserialises a whole SpaceVariantPSF from the element, which needs the
                // optional processing library.
                return GetObject<SpaceVariantPSF>("PcaCoefficients").PcaCoefficients;
            }

            set
            {
                if (value == null)
                {
                    Storage.RemoveElement("PcaCoefficients");
                    return;
                }

                // The existing element is reused if present, so saving overwrites it in place
                // rather than adding a duplicate.
                var pointsNode = Storage.GetElement("PcaCoefficients");
                if (pointsNode == null)
                {
                    pointsNode = Storage.AddElement("PcaCoefficients");
                }

                // The current PcaBounds value is saved alongside the coefficients in the same
                // element.
                new SpaceVariantPSF(value, this.PcaBounds).SaveToXml(pointsNode);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this image has PCA bounds available.
        /// </summary>
        public bool HasPcaBounds
        {
            get
            {
                return this.Storage.HasElement("PcaBounds");
            }
        }

        /// <summary>
        /// Returns the PCA bounds if available, otherwise <c>null</c>.
        /// </summary>
        public SubsetBounds PcaBounds
        {
            get
            {
                if (!this.HasPcaBounds)
                {
                    return null;
                }

                // Reading the bounds also builds a SpaceVariantPSF, which throws if the processing
                // library is unavailable.
                return this.GetObject<SpaceVariantPSF>("PcaBounds").PcaBounds;
            }

            set
            {
                if (value == null)
                {
                    this.Storage.RemoveElement("PcaBounds");
                    return;
                }

                var pointsNode = this.Storage.GetElement("PcaBounds");
                if (pointsNode == null)
                {
                    pointsNode = this.Storage.AddElement("PcaBounds");
                }

                // The current coefficients are bundled with the new bounds; with none stored, only
                // the bounds are written.
                new SpaceVariantPSF(this.PcaCoefficients, value).SaveToXml(pointsNode);
            }
        }

        /// <summary>
        /// Creats an explicit copy of this store and returns it.
        /// </summary>
        /// <returns>The explicit copy.</returns>
        public new ProcessingSvPSFMetadata Clone()
        {
            ProcessingSvPSFMetadata clone = new ProcessingSvPSFMetadata();
            AddClonedItems(clone);
            return clone;
        }

        /// <summary>
        /// Saves the content of this metadata store to the xml storage it belongs to.
        /// </summary>
        /// <param name="st">The xml storage to save the content of this store to.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Base content is saved first, then this store's elements are merged into the target.
            st.MergeXmlContent(Storage);
        }

        /// <summary>
        /// Returns the xml schema path of this store.
        /// </summary>
        /// <returns>The xml schema path of this store.</returns>
        protected override string[] GetSchemaPath()
        {
            return schemaPath;
        }
    }
}
