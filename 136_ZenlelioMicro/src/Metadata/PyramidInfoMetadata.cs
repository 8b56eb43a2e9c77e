namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Contains metadata for the diemension PyramidInfo.
    /// </summary>
    public class PyramidInfoMetadata : MetadataStore
    {
        /// <summary>
        /// Indicates whether the pyramid is sane or insane.
        /// </summary>
        private bool? isSane;

        /// <summary>
        /// Indicates how may layers are in the pyramid.
        /// </summary>
        private int? pyramidLayersCount;

        /// <summary>
        /// Indicates whether the pyramid has minimal coverage.
        /// </summary>
        private bool? isMinimalCoverage;

        /// <summary>
        /// The minification factor of the pyramid.
        /// </summary>
        private int? minificationFactor;

        /// <summary>
        /// The minification method
        /// </summary>
        private string minificationMethod;

        /// <summary>
        /// The minification parameters
        /// </summary>
        private string minificationParameters;

        /// <summary>
        /// Indicates whether the pyramid is sane or insane.
        /// </summary>
        public bool? IsSane
        {
            get
            {
                return isSane;
            }

            set
            {
                isSane = value;
            }
        }

        /// <summary>
        /// Indicates how may layers are in the pyramid.
        /// </summary>
        public int? PyramidLayersCount
        {
            get
            {
                return pyramidLayersCount;
            }

            set
            {
                pyramidLayersCount = value;
            }
        }

        /// <summary>
        /// The minification factor of the pyramid.
        /// </summary>
        public int? MinificationFactor
        {
            get
            {
                return minificationFactor;
            }

            set
            {
                minificationFactor = value;
            }
        }

        /// <summary>
        /// Indicates whether the pyramid has minimal coverage.
        /// </summary>
        public bool? IsMinimalCoverage
        {
            get
            {
                return isMinimalCoverage;
            }

            set
            {
                isMinimalCoverage = value;
            }
        }

        /// <summary>
        /// The minification method
        /// </summary>
        public string MinificationMethod
        {
            get
            {
                return minificationMethod;
            }

            set
            {
                minificationMethod = value;
            }
        }

        /// <summary>
        /// The minification parameters
        /// </summary>
        public string MinificationParameters
        {
            get
            {
                return minificationParameters;
            }

            set
            {
                minificationParameters = value;
            }
        }

        /// <summary>
        /// Creates a deep copy of this instance with the same content.
        /// </summary>
        /// <returns>A deep copy of the current <see cref="Zenlelio.Micro.Metadata.PyramidInfoMetadata"/> instance.</returns>
        public PyramidInfoMetadata Clone()
        {
            // The copy starts empty and every field, including those of the base store, is filled
            // by the override chain, so new fields must be added there too.
            PyramidInfoMetadata copy = new PyramidInfoMetadata();
            this.AddClonedItems(copy);
            return copy;
        }

        /// <summary>
        /// Overrides the base <see cref="M:Zenlelio.Micro.Metadata.MetadataStore.AddClonedItems(Zenlelio.Micro.Metadata.MetadataStore)"/>-method in order to clone additional parameters.
        /// </summary>
        /// <param name="store">The copy destination.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            // The base fields are copied first; the cast below then copies only what this type
            // adds, and does nothing if the destination is another store type.
            base.AddClonedItems(store);

            PyramidInfoMetadata clone = store as PyramidInfoMetadata;
            if (clone != null)
            {
                // All fields are value types or strings, so plain assignment leaves the copy
                // independent of this instance.
                clone.isSane = this.isSane;
                clone.pyramidLayersCount = this.pyramidLayersCount;
                clone.isMinimalCoverage = this.isMinimalCoverage;
                clone.minificationFactor = this.minificationFactor;
                clone.minificationMethod = this.minificationMethod;
                clone.minificationParameters = this.minificationParameters;
            }
        }

        /// <summary>
        /// Overrides the base <see cref="M:Zenlelio.Micro.Metadata.MetadataStore.LoadFromXmlCore(Zenlelio.Micro.IXStorage)"/>-method in order to load additional parameters.
        /// </summary>
        /// <param name="st">The storage into which the image's metadata should be set.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // The base part of the node is read first; each field here is only overwritten when
            // its element is present, so a missing element keeps the current value.
            base.LoadFromXmlCore(st);

            if (st.HasElement(XmlNodesNames.IsSane))
            {
                this.isSane = st.GetElementValue(XmlNodesNames.IsSane, false);
            }

            if (st.HasElement(XmlNodesNames.PyramidLayersCount))
            {
                // The -1 default marks an unreadable count; only positive counts are kept, so zero
                // or a negative count leaves the previous value, for example a stored 0 keeps a
                // count of 5.
                int layersCount = st.GetElementValue(XmlNodesNames.PyramidLayersCount, -1);

                if (layersCount > 0)
                {
                    this.pyramidLayersCount = layersCount;
                }
            }

            if (st.HasElement(XmlNodesNames.IsMinimalCoverage))
            {
                this.isMinimalCoverage = st.GetElementValue(XmlNodesNames.IsMinimalCoverage, false);
            }

            if (st.HasElement(XmlNodesNames.MinificationFactor))
            {
                // Same rule as the layer count: only a factor above zero replaces the current
                // value, so 0 or -3 is ignored.
                int factor = st.GetElementValue(XmlNodesNames.MinificationFactor, -1);

                if (factor > 0)
                {
                    this.minificationFactor = factor;
                }
            }

            // Unlike the other fields, the two strings are always reset and become null when their
            // element is absent.
            this.minificationParameters = st.GetElementValue(XmlNodesNames.MinificationParameters, (string)null);
            this.minificationMethod = st.GetElementValue(XmlNodesNames.MinificationMethod, (string)null);
        }

        /// <summary>
        /// Overrides the base <see cref="M:Zenlelio.Micro.Metadata.MetadataStore.SaveToXmlCore(Zenlelio.Micro.IXStorage)"/>-method in order to save additional parameters.
        /// </summary>
        /// <param name="st">The XML storage.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Each value is written only when set, so a null field yields no element and loads
            // back unchanged rather than as a default.
            base.SaveToXmlCore(st);

            if (this.IsSane.HasValue)
            {
                st.SetElementValue(XmlNodesNames.IsSane, this.IsSane.Value);
            }

            if (this.PyramidLayersCount.HasValue)
            {
                st.SetElementValue(XmlNodesNames.PyramidLayersCount, this.PyramidLayersCount.Value);
            }

            if (this.isMinimalCoverage.HasValue)
            {
                st.SetElementValue(XmlNodesNames.IsMinimalCoverage, this.isMinimalCoverage.Value);
            }

            if (this.minificationFactor.HasValue)
            {
                st.SetElementValue(XmlNodesNames.MinificationFactor, this.minificationFactor.Value);
            }

            // An empty string is written as nothing and therefore loads back as null, not as an
            // empty string.
            if (!string.IsNullOrEmpty(this.minificationMethod))
            {
                st.SetElementValue(XmlNodesNames.MinificationMethod, this.minificationMethod);
            }

            if (!string.IsNullOrEmpty(this.minificationParameters))
            {
                st.SetElementValue(XmlNodesNames.MinificationParameters, this.minificationParameters);
            }
        }

        /// <summary>
        /// Xml string names.
        /// </summary>
        private class XmlNodesNames
        {
            /// <summary>
            /// Name of the 'IsSane' xml node.
            /// </summary>
            public static string IsSane = "IsSane";

            /// <summary>
            /// Name of PyramidLayersCount xml node.
            /// </summary>
            public static string PyramidLayersCount = "PyramidLayersCount";

            /// <summary>
            /// Name of IsMinimalCoverage xml node
            /// </summary>
            public static string IsMinimalCoverage = "IsMinimalCoverage";

            /// <summary>
            /// Name of MinificationFactor xml node
            /// </summary>
            public static string MinificationFactor = "MinificationFactor";

            /// <summary>
            /// Name of MinificationMethod xml node
            /// </summary>
            public static string MinificationMethod = "MinificationMethod";

            /// <summary>
            /// Name of MinificationParameters xml node
            /// </summary>
            public static string MinificationParameters = "MinificationParameters";
        }
    }
}
