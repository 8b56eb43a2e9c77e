using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Provides the metadata for specimen info image data.
    /// </summary>
    public class ImageSpecimenInfoMetadata : MetadataStore
    {
        /// <summary>
        /// Enumeration to specify the coverglass material.
        /// </summary>
        public enum CoverglassMaterialType
        {
            /// <summary>
            /// The coverglass is from glass material.
            /// </summary>
            Glass,
            /// <summary>
            /// The coverglass is from polystyrene material.
            /// </summary>
            Polystyrene
        }

        /// <summary>
        /// Gets or sets the coverglass refractive index.
        /// </summary>
        /// <value>The default value is NaN.</value>
        public double CoverglassRefractiveIndex
        {
            // NaN means the value was not recorded. Test it with double.IsNaN, because NaN never
            // compares equal to itself.
            get => GetValue("CoverglassRefractiveIndex", double.NaN);
            set => SetValue("CoverglassRefractiveIndex", value);
        }

        /// <summary>
        /// Gets or sets the coverglass thickness.
        /// </summary>
        /// <value>The default value is NaN.</value>
        public double CoverglassThickness
        {
            get => GetValue("CoverglassThickness", double.NaN);
            set => SetValue("CoverglassThickness", value);
        }

        /// <summary>
        /// Gets or sets the distance between coverglass and objective front lens.
        /// </summary>
        /// <value>The default value is NaN.</value>
        public double CoverglassOffset
        {
            get => GetValue("CoverglassOffset", double.NaN);
            set => SetValue("CoverglassOffset", value);
        }

        /// <summary>
        /// Gets or sets the coverglass material.
        /// </summary>
        /// <value>The default value is <c>null</c>.</value>
        public CoverglassMaterialType? CoverglassMaterial
        {
            get
            {
                // The material is stored as invariant enum text, and empty text means not set.
                var strValue = GetValue("CoverglassMaterial", string.Empty);
                if (!string.IsNullOrEmpty(strValue))
                {
                    // Text that does not name a known material reads as Glass.
                    return PropertyConverter.GetEnumFromString(strValue, CoverglassMaterialType.Glass);
                }

                return null;
            }
            set
            {
                // Assigning null stores null, so the getter then returns null.
                object objectValue = null;
                if (value.HasValue)
                {
                    objectValue = PropertyConverter.GetInvariantStringFromEnum(value.Value);
                }
                SetValue("CoverglassMaterial", objectValue);
            }
        }

        /// <summary>
        /// Gets or sets the embedding medium refractive index.
        /// </summary>
        /// <value>The default value is NaN.</value>
        public double EmbeddingRefractiveIndex
        {
            get => GetValue("EmbeddingRefractiveIndex", double.NaN);
            set => SetValue("EmbeddingRefractiveIndex", value);
        }

        /// <summary>
        /// Gets or sets the embedding medium thickness.
        /// </summary>
        /// <value>The default value is NaN.</value>
        public double EmbeddingThickness
        {
            get => GetValue("EmbeddingThickness", double.NaN);
            set => SetValue("EmbeddingThickness", value);
        }

        /// <summary>
        /// Gets or sets the TIRF-Slider glass refractive index.
        /// </summary>
        /// <value>The default value is NaN.</value>
        public double TIRFGlassRefractiveIndex
        {
            get => GetValue("TIRFGlassRefractiveIndex", double.NaN);
            set => SetValue("TIRFGlassRefractiveIndex", value);
        }

        /// <summary>
        /// Gets or sets the diameter of an agar cylinder [mm].
        /// </summary>
        /// <value>The default value is NaN.</value>
        public double DiameterAgarCylinder
        {
            // The value is in millimetres. NaN means it was not recorded.
            get => GetValue("DiameterAgarCylinder", double.NaN);
            set => SetValue("DiameterAgarCylinder", value);
        }

        /// <summary>
        /// Clones all items with deep copy.
        /// </summary>
        /// <returns>The deep copy of all items.</returns>
        public ImageSpecimenInfoMetadata Clone()
        {
            var ret = new ImageSpecimenInfoMetadata();
            AddClonedItems(ret);
            return ret;
        }

        /// <summary>
        /// Provides the path to get to the target node.
        /// </summary>
        protected override string[] GetSchemaPath() { return new[] { "SpecimenInfo" }; }
    }
}
