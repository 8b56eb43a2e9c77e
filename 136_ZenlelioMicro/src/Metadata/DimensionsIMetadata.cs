using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// <para>Illumination angles for SPIM acquisition. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/I.</para>
    /// </summary>
    public class DimensionsIMetadata : MetadataStore
    {
        #region Constants
        /// <summary>
        /// Name of the image attachment that SynchronizeFrom reads the angle list from.
        /// </summary>
        private const string AttachmentName = "IlluminationAngles";
        #endregion Constants

        #region Private Fields
        /// <summary>
        /// Defaults to 0, so with no "StartPosition" element absolute angles equal relative ones.
        /// </summary>
        private double startPosition;

        private PositionDefinition? positions;
        #endregion Private Fields

        #region Public Properties / Public Indexers
        /// <summary>
        /// Returns a value indicating whether the illumination angles are available.
        /// </summary>
        public bool HasValidData
        {
            get
            {
                return this.positions != null && this.positions.HasValidData;
            }
        }

        /// <summary>
        /// Gets or sets the illumination angles. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/I/Positions.
        /// </summary>
        /// <value>The position definition.</value>
        public PositionDefinition Positions
        {
            get
            {
                if (this.positions == null)
                {
                    this.positions = new();
                }

                return this.positions;
            }
            set
            {
                this.positions = value;
            }
        }

        /// <summary>
        /// Gets or sets the start illumination angle. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/I/StartPosition.
        /// </summary>
        /// <value>The start position.</value>
        public double StartPosition
        {
            get
            {
                return this.startPosition;
            }
            set
            {
                this.startPosition = value;
            }
        }
        #endregion Public Properties / Public Indexers

        #region Public Methods
        /// <summary>
        /// Gets the absolute illumination angle for the specified index.
        /// </summary>
        /// <param name="index">The zero-based index.</param>
        /// <returns>The illumination angle, or Double.NaN if the value is not available.</returns>
        public double GetAbsolutePosition(int index)
        {
            if (this.HasValidData)
            {
                var relativePosition = this.GetRelativePosition(index);
                // A NaN start or relative angle gives NaN rather than a sum. With start 10 and
                // relative 45, the result is 55.
                if (!double.IsNaN(this.startPosition) && !double.IsNaN(relativePosition))
                {
                    return this.startPosition + relativePosition;
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Gets the relative illumination angle for the specified index.
        /// </summary>
        /// <param name="index">The zero-based index.</param>
        /// <returns>The illumination angle, or Double.NaN if the value is not available.</returns>
        public double GetRelativePosition(int index)
        {
            if (!this.HasValidData)
            {
                return double.NaN;
            }

            return this.positions!.GetValue(index);
        }

        /// <summary>
        /// Synchronizes values.
        /// </summary>
        /// <param name="imageContainer">The image container.</param>
        public void SynchronizeFrom(IImageContainer imageContainer)
        {
            // Reading Positions creates the definition if needed, so it always exists after this
            // call, whether or not the attachment was found.
            this.Positions.SynchronizeFrom(imageContainer.Attachments, AttachmentName);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>The clone.</returns>
        public DimensionsIMetadata Clone()
        {
            DimensionsIMetadata store = new();
            this.AddClonedItems(store);

            return store;
        }
        #endregion Public Methods

        #region Protected Methods
        /// <summary>
        /// Loads single xml element.
        /// </summary>
        /// <param name="st1">The XStorage instance.</param>
        /// <returns>True if the item was loaded.</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            var retValue = true;
            switch (st1.Name)
            {
                case "StartPosition":
                    {
                        // A value that cannot be read keeps the current start angle as the
                        // fallback.
                        this.startPosition = st1.GetValue(this.startPosition);
                        break;
                    }

                case "Positions":
                    {
                        st1.LoadElementData(this.Positions);
                        break;
                    }

                default:
                    {
                        retValue = false;
                        break;
                    }
            }

            return retValue;
        }

        /// <summary>
        /// Adds a clone of the items to the specified store instance.
        /// </summary>
        /// <param name="store">The clone instance.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            if (store is DimensionsIMetadata clone)
            {
                clone.startPosition = this.startPosition;
                if (this.positions != null)
                {
                    clone.positions = this.positions.Clone();
                }
            }
        }

        /// <summary>
        /// Saves as XML.
        /// </summary>
        /// <param name="st">The XStorage instance.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // StartPosition is always written, even when Positions is not.
            st.SetElementValue("StartPosition", this.startPosition);
            st.SaveElementDataOrRemoveElement("Positions", this.positions, this.HasValidData);
        }

        /// <summary>
        /// Clears all member fields.
        /// </summary>
        protected override void ClearCore()
        {
            base.ClearCore();
            this.positions = null;
            this.startPosition = 0;
        }
        #endregion Protected Methods

        #region Protected virtual Methods
        /// <summary>
        /// Gets the schema path.
        /// </summary>
        /// <returns>The schema path.</returns>
        protected override string[] GetSchemaPath()
        {
            return ["Dimensions", "I"];
        }
        #endregion Protected virtual Methods
    }
}
