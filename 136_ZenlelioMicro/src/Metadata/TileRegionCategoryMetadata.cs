using System.Windows.Media;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Contains metadata about a tile region category.
    /// </summary>
    public class TileRegionCategoryMetadata : MetadataStore
    {
        /// <summary>
        /// The default color
        /// </summary>
        private static readonly Color DefaultColor = Colors.Yellow;

        /// <summary>
        /// The category name.
        /// </summary>
        private string name = string.Empty;

        /// <summary>
        /// Contains information about the category.
        /// </summary>
        private string description = string.Empty;

        /// <summary>
        /// The category color.
        /// </summary>
        private Color color = DefaultColor;

        /// <summary>
        /// Gets or sets the category name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Gets or sets a string that contains information about the category.
        /// </summary>
        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;
            }
        }

        /// <summary>
        /// Gets or sets the category color.
        /// </summary>
        public Color Color
        {
            get
            {
                return this.color;
            }

            set
            {
                this.color = value; 
            }
        }

        /// <summary>
        /// Creates a deep copy of this instance with the same content.
        /// </summary>
        /// <returns>A deep copy of the current <see cref="Zenlelio.Micro.Metadata.TileRegionCategoryMetadata"/> instance.</returns>
        public TileRegionCategoryMetadata Clone()
        {
            TileRegionCategoryMetadata copy = new TileRegionCategoryMetadata();
            this.AddClonedItems(copy);
            return copy;
        }

        /// <summary>
        /// Overrides the base <see cref="M:Zenlelio.Micro.Metadata.MetadataStore.AddClonedItems(Zenlelio.Micro.Metadata.MetadataStore)"/>-method in order to clone additional parameters.
        /// </summary>
        /// <param name="store">The copy destination.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            // Only the fields of this type are copied here; the base call has already copied the
            // shared ones.
            TileRegionCategoryMetadata clone = store as TileRegionCategoryMetadata;
            if (clone != null)
            {
                clone.name = this.name;
                clone.description = this.description;
                clone.color = this.color;
            }
        }

        /// <summary>
        /// Overrides the base <see cref="M:Zenlelio.Micro.Metadata.MetadataStore.LoadFromXmlCore(Zenlelio.Micro.IXStorage)"/>-method in order to load additional parameters.
        /// </summary>
        /// <param name="st">The storage from which the metadata should be read.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // A missing Name attribute loads as an empty string.
            this.name = st.GetAttributeValue("Name", string.Empty);
        }

        /// <summary>
        /// Loads all elements of a single XML node.
        /// </summary>
        /// <param name="st1">An <see cref="T:Zenlelio.Micro.IXStorage"/> that is predefined with one element available for reading.</param>
        /// <returns><c>true</c> if the element is supported, false otherwise.
        /// </returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool retval = true;

            switch (st1.Name)
            {
                case "Description":
                    {
                        // Description and Color keep their current values unless their elements
                        // appear in the node.
                        this.description = st1.Value;
                        break;
                    }

                case "Color":
                    {
                        // Text that cannot be read as a colour falls back to yellow.
                        this.color = PropertyConverter.GetColorFromString(st1.Value, DefaultColor);
                        break;
                    }

                default:
                    {
                        retval = false;
                        break;
                    }
            }

            return retval;
        }

        /// <summary>
        /// Overrides the base <see cref="M:Zenlelio.Micro.Metadata.MetadataStore.SaveToXmlCore(Zenlelio.Micro.IXStorage)"/>-method in order to save additional parameters.
        /// </summary>
        /// <param name="st">The XML storage into which the metadata should be written.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SetAttributeValue("Name", this.name);

            // An empty description is not written and loads back as an empty string.
            if (!string.IsNullOrEmpty(this.description))
            {
                st.SetElementValue("Description", this.description);
            }

            // The colour is always written, even when it is still the default yellow.
            st.SetElementValue("Color", PropertyConverter.GetInvariantStringFromColor(this.color));
        }
    }
}
