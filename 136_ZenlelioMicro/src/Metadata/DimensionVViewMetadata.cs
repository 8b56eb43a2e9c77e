using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Information on V-dimension (view) metadata.
    /// </summary>
    public class DimensionVViewMetadata : MetadataStore
    {
        /// <summary>
        /// Used as the "V" attribute on save and load; zero when the attribute is missing.
        /// </summary>
        private int index;

        public DimensionVViewMetadata()
        {
        }

        public DimensionVViewMetadata(int indexV)
        {
            index = indexV;
        }

        /// <summary>
        /// Zero-based index of the V plane.
        /// </summary>
        public int Index
        {
            get => index;
            set => index = value;
        }

        /// <summary>
        /// A stored NaN counts as absent, just like a missing value.
        /// </summary>
        public bool HasOffset => HasValue("Offset") && !double.IsNaN(Offset);
        /// <summary>
        /// Shift in z given in µm.
        /// </summary>
        public double Offset
        {
            get => GetValue("Offset", double.NaN);
            set => SetValue("Offset", value);
        }

        public bool HasPositionZ => HasValue("PositionZ") && !double.IsNaN(PositionZ);

        /// <summary>
        /// Coverground Z-position in µm.
        /// </summary>
        public double PositionZ
        {
            get => GetValue("PositionZ", double.NaN);
            set => SetValue("PositionZ", value);
        }

        public bool HasIncrementZ => HasValue("IncrementZ") && !double.IsNaN(IncrementZ);

        /// <summary>
        /// Z-increment in µm to use.
        /// </summary>
        public double IncrementZ
        {
            get => GetValue("IncrementZ", double.NaN);
            set => SetValue("IncrementZ", value);
        }

        /// <summary>
        /// A negative stored size counts as absent; the getter returns -1 when the value is
        /// missing.
        /// </summary>
        public bool HasSizeZ => HasValue("SizeZ") && !(SizeZ < 0);

        /// <summary>
        /// Size of z to use.
        /// </summary>
        public int SizeZ
        {
            get => GetValue("SizeZ", -1);
            set => SetValue("SizeZ", value);
        }

        public bool HasPositionX => HasValue("PositionX") && !double.IsNaN(PositionX);
        /// <summary>
        /// Starting position in x in µm.
        /// </summary>
        public double PositionX
        {
            get => GetValue("PositionX", double.NaN);
            set => SetValue("PositionX", value);
        }

        public bool HasPositionY => HasValue("PositionY") && !double.IsNaN(PositionY);

        /// <summary>
        /// Starting position in y in µm.
        /// </summary>
        public double PositionY
        {
            get => GetValue("PositionY", double.NaN);
            set => SetValue("PositionY", value);
        }

        /// <summary>
        /// Copies the index and all stored values into the new view.
        /// </summary>
        public DimensionVViewMetadata Clone()
        {
            var v = new DimensionVViewMetadata(Index);
            AddClonedItems(v);
            return v;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // A missing "V" attribute loads as view 0.
            Index = st.GetAttributeValue("V", 0);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetAttributeValue("V", Index);
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "PositionDefinitionV" };
        }
    }
}
