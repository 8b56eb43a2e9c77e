using System;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// <para>Rotation phase steps for PolScope acquisition of CZI metadata. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/H.</para>
    /// </summary>
    public class DimensionsHMetadata : MetadataStore
    {
        #region Private Fields
        /// <summary>
        /// Holds the collection of references. It is attached under /ImageDocument/Metadata/Experiment/\*/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/\*/Positions.
        /// </summary>
        private PositionDefinition? positions;
        #endregion Private Fields

        #region Public Properties / Public Indexers
        /// <summary>
        /// Returns a value indicating whether the rotation phases are available.
        /// </summary>
        public bool HasValidData
        {
            get
            {
                // A null field means no phases; the field is read directly so this check does not
                // create an empty definition.
                if (this.positions == null)
                {
                    return false;
                }
                else
                {
                    return this.positions.HasValidData;
                }
            }
        }

        /// <summary>
        /// Gets or sets the rotation phases. It is attached under /ImageDocument/Metadata/Experiment/\*/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/\*/Positions.
        /// </summary>
        /// <value>A <see cref="PositionDefinition" /> instance containing a list of hardware states if polarization is used.</value>
        public PositionDefinition Positions
        {
            get
            {
                // Reading this property creates an empty definition, but HasValidData stays false
                // until it holds data.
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
        #endregion Public Properties / Public Indexers

        #region Public Methods
        /// <summary>
        /// Retrieves the rotation phase given its zero-based index.
        /// </summary>
        /// <param name="index">The zero-based index.</param>
        /// <returns>The rotation phase value, or Double.NaN if the value is not available.</returns>
        public double GetPhase(int index)
        {
            // Returns NaN instead of throwing when there are no phases; what GetValue does with an
            // out-of-range index is left to PositionDefinition.
            if (!this.HasValidData)
            {
                return double.NaN;
            }

            // HasValidData has just confirmed that positions is not null.
            return this.positions!.GetValue(index);
        }

        /// <summary>
        /// Retrieves the rotation phase in x and y direction relative to the specified index.
        /// </summary>
        /// <param name="index">The zero-based index.</param>
        /// <returns>The rotation phase and value, or Double.NaN if the value is not available.</returns>
        public double[] GetPhaseXY(int index)
        {
            if (!this.HasValidData)
            {
                // Always returns a two-element array, so callers can index [0] and [1] without
                // checking the length.
                return new[] { double.NaN, double.NaN };
            }

            // Values are stored as interleaved x,y pairs; index 3 reads entries 6 and 7.
            index *= 2;
            return new[] { this.positions!.GetValue(index), this.positions.GetValue(index + 1) };
        }

        /// <summary>
        /// Gets the rotation phase duration specified by the index (needed by database).
        /// </summary>
        /// <param name="index">The zero-based index.</param>
        /// <returns>The rotation phase value, or Double.NaN if the value is not available.</returns>
        public double GetPhase(string index)
        {
            // Convert.ToInt32 throws on text that is not a number and returns 0 for a null string.
            return this.GetPhase(Convert.ToInt32(index));
        }

        /// <summary>
        /// Retrieves the rotation phase in x and y direction relative to the specified index.
        /// </summary>
        /// <param name="index">The zero-based index.</param>
        /// <returns>The rotation phase duration and value, or Double.NaN if the value is not available.</returns>
        public double[] GetPhaseXY(string index)
        {
            return this.GetPhaseXY(Convert.ToInt32(index));
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A clone of this instance.</returns>
        public DimensionsHMetadata Clone()
        {
            DimensionsHMetadata store = new();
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

            if (store is DimensionsHMetadata clone)
            {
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
            // Passing HasValidData removes the element when the definition holds no data, so an
            // empty lazily created definition is never written.
            st.SaveElementDataOrRemoveElement("Positions", this.positions, this.HasValidData);
        }

        /// <summary>
        /// Clears all member fields.
        /// </summary>
        protected override void ClearCore()
        {
            base.ClearCore();
            this.positions = null;
        }
        #endregion Protected Methods

        #region Protected virtual Methods
        /// <summary>
        /// Gets the schema path.
        /// </summary>
        /// <returns>The schema path.</returns>
        protected override string[] GetSchemaPath()
        {
            return ["Dimensions", "H"];
        }
        #endregion Protected virtual Methods
    }
}
