using System.Diagnostics;
using System.Text;
using System.Windows;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// <para>Pattern info or well information of CZI metadata. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/S/Scene.</para>
    /// </summary>
    [DebuggerDisplay("DimensionSceneMetadata Name={Name}")]
    public class DimensionSceneMetadata : MetadataStore
    {
        #region Enumerations
        /// <summary>
        /// Region scan contour types.
        /// </summary>
        public enum TilesContourType
        {
            /// <summary>
            /// Rectangular contour shape.
            /// </summary>
            Rectangle = 0x0,

            /// <summary>
            /// Ellipse contour shape.
            /// </summary>
            Ellipse = 0x1,

            /// <summary>
            /// Polygonal contour shape.
            /// </summary>
            Polygon = 0x2
        }

        /// <summary>
        /// Region scan modes.
        /// </summary>
        public enum TilesScanMode
        {
            /// <summary>
            /// Row wise fast scan mode.
            /// </summary>
            Comb = 0x0,

            /// <summary>
            /// Snake shape tile scan mode.
            /// </summary>
            Meander = 0x1,

            /// <summary>
            /// Spiral shap tile scan mode.
            /// </summary>
            Spiral = 0x2
        }
        #endregion Enumerations

        #region Private Fields
        /// <summary>
        /// Zero-based scene index, written as the "Index" attribute on every save and reset to 0 by
        /// ClearCore and by a load without the attribute.
        /// </summary>
        private int index;
        private string? name;
        private long? regionId;
        private string? hint;
        /// <summary>
        /// Meander is the default here, on load when the value cannot be converted, and after
        /// ClearCore, so these three places must agree.
        /// </summary>
        private TilesScanMode scanMode = TilesScanMode.Meander;
        private TileRegionCategoryMetadata? category;
        /// <summary>
        /// Null means no "CenterPosition" element is written on save; a loaded element that cannot
        /// be converted becomes default(Point) rather than null.
        /// </summary>
        private Point? centerPosition;
        private Size? contourSize;
        /// <summary>
        /// Rectangle is the default here, on load fallback and in ClearCore; ContourType is always
        /// written on save, even when it is the default.
        /// </summary>
        private TilesContourType contourType = TilesContourType.Rectangle;
        private string? arrayName;
        private SampleHolderShapeMetadata? shape;
        /// <summary>
        /// Created lazily by the Positions getter, so reading Positions alone makes this non-null
        /// even when nothing was loaded.
        /// </summary>
        private ScenePositionDefinitionCollection? positions;
        /// <summary>
        /// Kept null until set or loaded so that HasPyramidInfo can tell a loaded "PyramidInfo"
        /// element from an empty default.
        /// </summary>
        private PyramidInfoMetadata? pyramidInfoMetadata;
        #endregion Private Fields

        #region Constructors / Destructor / Dispose
        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionSceneMetadata"/> class.
        /// </summary>
        public DimensionSceneMetadata()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionSceneMetadata"/> class.
        /// </summary>
        public DimensionSceneMetadata(int indexS)
        {
            this.index = indexS;
        }
        #endregion Constructors / Destructor / Dispose

        #region Public Properties / Public Indexers
        /// <summary>
        /// Index.
        /// </summary>
        /// <value>The index.</value>
        public int Index
        {
            get
            {
                return this.index;
            }
            set
            {
                this.index = value;
            }
        }

        /// <summary>
        /// Name.
        /// </summary>
        /// <value>The scene name.</value>
        public string? Name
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
        /// Returns a value indicating whether pyramid info is available.
        /// </summary>
        public bool HasPyramidInfo
        {
            get
            {
                // Checks the field directly, because reading the PyramidInfoMetadata property
                // would create an instance and make this always true.
                return this.pyramidInfoMetadata != null;
            }
        }

        /// <summary>
        /// Get pyramid info of CZI metadata. It is attached under /ImageDocument/Metadata/Information/Scaling/Pyramid.
        /// </summary>
        /// <value>The PyramidInfoMetadata object.</value>
        public PyramidInfoMetadata PyramidInfoMetadata
        {
            get
            {
                // Lazy creation means a read alone attaches an empty object, which then counts as
                // present for HasPyramidInfo, cloning and saving.
                if (this.pyramidInfoMetadata == null)
                {
                    this.pyramidInfoMetadata = new();
                }

                return this.pyramidInfoMetadata;
            }
            set
            {
                this.pyramidInfoMetadata = value;
            }
        }

        /// <summary>
        /// Gets or sets the my tag of CZI Positions. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/S/Scene/Positions.
        /// </summary>
        /// <value>The MyTag is sequential number of CZI stage position.</value>
        public long? RegionId
        {
            get
            {
                return this.regionId;
            }
            set
            {
                this.regionId = value;
            }
        }

        /// <summary>
        /// Gets or sets the hint of CZI Positions. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/S/Scene/Positions.
        /// </summary>
        /// <value>The hint (well name) of CZI stage position.</value>
        public string? Hint
        {
            get
            {
                return this.hint;
            }
            set
            {
                this.hint = value;
            }
        }

        /// <summary>
        /// Gets or sets the scan mode (in ROW, Meander, ...) of CZI Positions. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/S/Scene/Positions.
        /// </summary>
        /// <value>The scan mode.</value>
        public TilesScanMode ScanMode
        {
            get
            {
                return this.scanMode;
            }
            set
            {
                this.scanMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the center position of the positions of CZI Positions. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/S/Scene/Positions.
        /// </summary>
        /// <value>The center position.</value>
        /// <remarks>
        /// In the Metadata this position is relativ to the top/left position of the Sample Carrier.
        /// </remarks>
        public Point? CenterPosition
        {
            get
            {
                return this.centerPosition;
            }
            set
            {
                this.centerPosition = value;
            }
        }

        /// <summary>
        /// Gets or sets the region size of the contour of CZI Positions. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/S/Scene/Positions.
        /// </summary>
        /// <value>The region size.</value>
        public Size? ContourSize
        {
            get
            {
                return this.contourSize;
            }
            set
            {
                this.contourSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the region contour type of CZI Positions. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/Dimensions/S/Scene/Positions.
        /// </summary>
        /// <value>The region contour type.</value>
        public TilesContourType ContourType
        {
            get
            {
                return this.contourType;
            }
            set
            {
                this.contourType = value;
            }
        }

        /// <summary>
        /// Gets or sets the well array name of the scene relative to the sample carrier defined in metadata in section /Metadata/HardwareSetting/ParameterCollection Id 'TableNames'. The names will be seperated by spaces, e. g.: '0; Table1([5;B] [Dish 29mm])'.
        /// </summary>
        /// <value>The name of the well array.</value>
        public string? ArrayName
        {
            get
            {
                return this.arrayName;
            }
            set
            {
                this.arrayName = value;
            }
        }

        /// <summary>
        /// Return a region category inside a typical hierarchical category structure:<br/>
        /// A1 -> A -> Arrays -> Categories -> SampleCarrier. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/SampleHolder/TileRegions/TileRegion/Category.
        /// </summary>
        /// <value>The Category object.</value>
        public TileRegionCategoryMetadata? Category
        {
            get
            {
                return this.category;
            }
            set
            {
                this.category = value;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the 'Shape' section is available.
        /// </summary>
        public bool HasShape
        {
            get
            {
                // Checks the field so that a missing "Shape" element stays distinguishable from an
                // empty one.
                return this.shape != null;
            }
        }

        /// <summary>
        /// Shape of CZI metadata. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/SampleHolder/TileRegions/TileRegion/Shape.
        /// </summary>
        /// <value>The SampleHolderShapeMetadata object.</value>
        public SampleHolderShapeMetadata? Shape
        {
            get
            {
                return this.shape;
            }
            set
            {
                this.shape = value;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the 'Positions' section is available.
        /// </summary>
        public bool HasPositions
        {
            get
            {
                // An allocated but empty collection counts as absent, unlike HasShape and
                // HasPyramidInfo, which test for null only.
                return this.positions != null && this.positions.Count > 0;
            }
        }

        /// <summary>
        /// Positions of CZI metadata. It is attached under /ImageDocument/Metadata/Experiment/ExperimentBlocks/AcquisitionBlock/SubDimensionSetups/RegionsSetup/SampleHolder/TileRegions/TileRegion/Positions.
        /// </summary>
        /// <value>The ScenePositionDefinitionCollection object.</value>
        public ScenePositionDefinitionCollection Positions
        {
            get
            {
                // Created on first read so that loading can fill the collection in place; there is
                // no setter, so the instance is never replaced from outside.
                if (this.positions == null)
                {
                    this.positions = new();
                }

                return this.positions;
            }
        }
        #endregion Public Properties / Public Indexers

        #region Public Methods
        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A copy of this instance.</returns>
        public DimensionSceneMetadata Clone()
        {
            // Starts from a fresh instance, so any field not copied in AddClonedItems keeps its
            // constructor default in the copy.
            DimensionSceneMetadata store = new();
            this.AddClonedItems(store);
            return store;
        }
        #endregion Public Methods

        #region Public implicitly Overrides
        /// <summary>
        /// Returns a <see cref="String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="String" /> that represents this instance.</returns>
        public override string ToString()
        {
            StringBuilder sb = new();
            // Debug text only; PyramidInfo and Positions are left out.
            sb.Append("Index = " + this.index);
            sb.Append(", Name = '" + this.name + "'");
            sb.Append(", RegionId = " + this.regionId);
            sb.Append(", Hint = " + this.hint);
            sb.Append(", ScanMode = " + this.scanMode);
            sb.Append(", Category = " + (this.category != null ? this.category.Name : "null"));
            sb.Append(", CenterPosition = " + (this.centerPosition.HasValue ? this.centerPosition.Value.ToString() : "null"));
            sb.Append(", ContourSize = " + (this.contourSize.HasValue ? this.contourSize.Value.ToString() : "null"));
            sb.Append(", ContourType = " + this.contourType);
            sb.Append(", ArrayName = '" + this.arrayName + "'");
            sb.Append(", Shape = '" + (this.shape != null ? this.shape.Name : "null") + "'");

            return sb.ToString();
        }
        #endregion Public implicitly Overrides

        /// <summary>
        /// Adds a clone of the items to the specified store instance.
        /// </summary>
        /// <param name="store">The clone instance.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            // The base copies its own state first; the type check below lets a derived store reuse
            // this method and skip fields it does not share.
            base.AddClonedItems(store);

            if (store is DimensionSceneMetadata clone)
            {
                clone.index = this.index;
                clone.name = this.name;
                clone.regionId = this.regionId;
                clone.hint = this.hint;
                clone.scanMode = this.scanMode;
                // Point and Size are value types, so these nullable copies are independent of the
                // source.
                clone.centerPosition = this.centerPosition;
                clone.contourSize = this.contourSize;
                clone.contourType = this.contourType;
                clone.arrayName = this.arrayName;

                // Child objects are cloned rather than shared, so editing the copy never changes
                // the source; a null child stays null in the clone.
                if (this.category != null)
                {
                    clone.category = this.category.Clone();
                }

                if (this.shape != null)
                {
                    clone.shape = this.shape.Clone();
                }

                if (this.positions != null)
                {
                    clone.positions = this.positions.Clone();
                }

                if (this.pyramidInfoMetadata != null)
                {
                    clone.pyramidInfoMetadata = this.pyramidInfoMetadata.Clone();
                }
            }
        }

        /// <summary>
        /// Loads from XML.
        /// </summary>
        /// <param name="st">The XStorage instance.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // Missing attributes give Index 0 and an empty name rather than null.
            this.index = st.GetAttributeValue("Index", 0);
            this.name = st.GetAttributeValue("Name", string.Empty);
        }

        /// <summary>
        /// Loads from single element.
        /// </summary>
        /// <param name="st1">The XStorage instance.</param>
        /// <returns>True if the element was loaded.</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // Elements handled by the base take precedence; only names the base does not consume
            // reach this switch.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            // Returns false for unknown element names so the caller can handle or skip them.
            var retValue = true;
            switch (st1.Name)
            {
                case "RegionId":
                    {
                        // A "RegionId" element that cannot be read as a number becomes 0, not
                        // null.
                        this.regionId = st1.GetValue(0L);
                        break;
                    }

                case "Hint":
                    {
                        // An empty "Hint" element gives whatever Value returns; only a missing
                        // element leaves hint null.
                        this.hint = st1.Value;
                        break;
                    }

                case "ScanMode":
                    {
                        this.scanMode = st1.GetConvertedValue(TilesScanMode.Meander);
                        break;
                    }

                case "CenterPosition":
                    {
                        this.centerPosition = st1.GetConvertedValue(default(Point));
                        break;
                    }

                case "ContourSize":
                    {
                        this.contourSize = st1.GetConvertedValue(default(Size));
                        break;
                    }

                case "ContourType":
                    {
                        this.contourType = st1.GetConvertedValue(TilesContourType.Rectangle);
                        break;
                    }

                case "ArrayName":
                    {
                        this.arrayName = st1.Value;
                        break;
                    }

                case "Category":
                    {
                        // Reuses an existing object, so if the element appears twice both loads go
                        // into the same instance.
                        if (this.category == null)
                        {
                            this.category = new();
                        }

                        st1.LoadElementData(this.category);
                        break;
                    }

                case "PyramidInfo":
                    {
                        if (this.pyramidInfoMetadata == null)
                        {
                            this.pyramidInfoMetadata = new();
                        }

                        st1.LoadElementData(this.pyramidInfoMetadata);
                        break;
                    }

                case "Shape":
                    {
                        if (this.shape == null)
                        {
                            this.shape = new();
                        }

                        st1.LoadElementData(this.shape);
                        break;
                    }

                case "Positions":
                    {
                        // Goes through the property so the collection is created lazily before it
                        // is filled.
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
        /// Saves as XML.
        /// </summary>
        /// <param name="st">The XStorage instance.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Index is always written, even when it is 0.
            st.SetAttributeValue("Index", this.index);

            // An empty name is treated like null and writes no attribute, so an empty name is not
            // kept through a save and reload.
            if (!string.IsNullOrEmpty(this.name))
            {
                st.SetAttributeValue("Name", this.name);
            }

            if (this.regionId.HasValue)
            {
                st.SetElementValue("RegionId", this.regionId);
            }

            // Unlike name and arrayName, an empty hint is still written; only null skips the
            // element.
            if (this.hint != null)
            {
                st.SetElementValue("Hint", this.hint);
            }

            st.SetConvertedElementValue("ScanMode", this.scanMode);

            if (this.centerPosition.HasValue)
            {
                st.SetFormattedElementValue("CenterPosition", this.centerPosition.Value);
            }

            if (this.contourSize.HasValue)
            {
                st.SetFormattedElementValue("ContourSize", this.contourSize.Value);
            }

            st.SetConvertedElementValue("ContourType", this.contourType);

            if (!string.IsNullOrEmpty(this.arrayName))
            {
                st.SetElementValue("ArrayName", this.arrayName);
            }

            // A null child removes any element of that name left over from an earlier save, so the
            // XML matches this object.
            st.SaveElementDataOrRemoveElement("Category", this.category);
            st.SaveElementDataOrRemoveElement("Shape", this.shape);
            // Saves the field, not the property, to avoid creating an empty collection just by
            // saving.
            st.SaveElementDataOrRemoveElement("Positions", this.positions);
            st.SaveElementDataOrRemoveElement("PyramidInfo", this.pyramidInfoMetadata);
        }

        /// <summary>
        /// Clears all member fields.
        /// </summary>
        protected override void ClearCore()
        {
            base.ClearCore();
            this.index = 0;
            // ClearCore sets name to an empty string, not null; SaveToXmlCore treats both the same
            // way.
            this.name = string.Empty;
            this.regionId = null;
            this.hint = null;
            this.scanMode = TilesScanMode.Meander;
            this.category = null;
            this.centerPosition = null;
            this.contourSize = null;
            this.contourType = TilesContourType.Rectangle;
            // ArrayName is reset here, so it does not keep its value after a clear.
            this.arrayName = null;
            this.shape = null;
            this.positions = null;
            this.pyramidInfoMetadata = null;
        }

        /// <summary>
        /// Gets the schema path.
        /// </summary>
        /// <returns>The schema path.</returns>
        protected override string[] GetSchemaPath()
        {
            // The XML element name for this store.
            return ["Scene"];
        }
    }
}
