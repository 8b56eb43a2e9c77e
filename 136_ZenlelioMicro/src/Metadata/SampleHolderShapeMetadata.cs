using System;
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Representation of each TileRegion element in the positionsNN.xml file.
    /// </summary>
    public class SampleHolderShapeMetadata : MetadataStore
    {
        /// <summary>
        /// The store Name
        /// </summary>
        private string name = string.Empty;

        /// <summary>
        /// The store id
        /// </summary>
        private string id = string.Empty;

        /// <summary>
        /// The center position
        /// </summary>
        private Point centerPosition;

        /// <summary>
        /// Sample holder position size
        /// </summary>
        private Size size;

        /// <summary>
        /// The tiles contour type
        /// </summary>
        private DimensionSceneMetadata.TilesContourType contourType = DimensionSceneMetadata.TilesContourType.Ellipse;

        /// <summary>
        /// Determine the positions index of the column
        /// </summary>
        private int? columnIndex;

        /// <summary>
        /// Determine the positions index of the row
        /// </summary>
        private int? rowIndex;

        /// <summary>
        /// The polygon points
        /// </summary>
        private IList<Point> polygonPoints;

        /// <summary>
        /// Gets or sets the Name attribute value.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Gets or sets the Id attribute value.
        /// </summary>
        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Gets or sets the CenterPosition value.
        /// </summary>
        public Point CenterPosition
        {
            get { return this.centerPosition; }
            set { this.centerPosition = value; }
        }

        /// <summary>
        /// Gets the sample holder position size
        /// </summary>
        public Size Size
        {
            get { return this.size; }
            set { this.size = value; }
        }

        /// <summary>
        /// Gets the contour type
        /// </summary>
        public DimensionSceneMetadata.TilesContourType ContourType
        {
            get { return this.contourType; }
            set { this.contourType = value; }
        }

        /// <summary>
        /// Gets the index of the column
        /// </summary>
        /// <value>The column index.</value>
        public int? ColumnIndex
        {
            get
            {
                return this.columnIndex;
            }

            set
            {
                this.columnIndex = value;
            }
        }

        /// <summary>
        /// Gets the index of the row
        /// </summary>
        /// <value>The row index.</value>
        public int? RowIndex
        {
            get
            {
                return this.rowIndex;
            }

            set
            {
                this.rowIndex = value;
            }
        }

        /// <summary>
        /// if contour type is polygon, gets the polygon points
        /// </summary>
        public IList<Point> PolygonPoints
        {
            get { return this.polygonPoints; }
            set { this.polygonPoints = value; }
        }

        /// <summary>
        /// Creates a deep copy of this instance with the same content.
        /// </summary>
        /// <returns>A deep copy of the current <see cref="SampleHolderShapeMetadata"/> instance.</returns>
        public SampleHolderShapeMetadata Clone()
        {
            SampleHolderShapeMetadata copy = new SampleHolderShapeMetadata();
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
            SampleHolderShapeMetadata clone = store as SampleHolderShapeMetadata;
            if (clone != null)
            {
                clone.name = this.name;
                clone.id = this.id;
                clone.centerPosition = this.centerPosition;
                clone.size = this.size;
                clone.contourType = this.contourType;
                clone.columnIndex = this.columnIndex;
                clone.rowIndex = this.rowIndex;
                // The point list is shared, not copied, so changing a point list in place also
                // changes it in the copy.
                clone.polygonPoints = this.polygonPoints;
            }
        }

        /// <summary>
        /// Loads the specified storage.
        /// </summary>
        /// <param name="st">The storage.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // A missing Name or Id attribute loads as an empty string, never null.
            this.name = st.GetAttributeValue("Name", string.Empty);
            this.id = st.GetAttributeValue("Id", string.Empty);
        }

        /// <summary>
        /// Loads a single element of from XML.
        /// </summary>
        /// <param name="st1"> The <see cref="Zenlelio.Micro.IXStorage"/> containing the single element (which has already been selected)</param>
        /// <returns>
        /// <c>true</c> if the element is supported, false otherwise
        /// </returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // Elements known to the base store take priority; only the rest are matched by name
            // here.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool retVal = true;

            switch (st1.Name)
            {
                case "ColumnIndex":
                    {
                        // A ColumnIndex element without a readable value loads as 0, so any
                        // present element makes the index non-null.
                        this.columnIndex = st1.GetValue(0);
                        break;
                    }

                case "RowIndex":
                    {
                        this.rowIndex = st1.GetValue(0);
                        break;
                    }

                case "CenterPosition":
                    {
                        this.centerPosition = st1.GetConvertedValue(new Point());
                        break;
                    }

                case "Size":
                    {
                        this.size = st1.GetConvertedValue(new Size());
                        break;
                    }

                case "Contour":
                    {
                        // A missing or unreadable Type falls back to Ellipse, matching the field
                        // default.
                        this.contourType = st1.GetConvertedAttributeValue("Type", Zenlelio.Micro.Metadata.DimensionSceneMetadata.TilesContourType.Ellipse);
                        if (this.contourType == Zenlelio.Micro.Metadata.DimensionSceneMetadata.TilesContourType.Polygon)
                        {
                            // Points are read only for polygons; for other contours, or when the
                            // Points text is empty, the previous point list is kept.
                            var ptsNode = st1.GetElement("Points");
                            string pointsStr = ptsNode != null ? ptsNode.Value : null;
                            if (!string.IsNullOrEmpty(pointsStr))
                            {
                                this.polygonPoints = PropertyConverter.GetPointCollectionFromInvariantString(pointsStr, new List<Point>());
                            }
                        }

                        break;
                    }

                default:
                    {
                        // Returning false tells the caller the element was not handled here.
                        retVal = false;
                        break;
                    }
            }

            return retVal;
        }

        /// <summary>
        /// Saves to xml
        /// </summary>
        /// <param name="st">The storage</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SetAttributeValue("Name", this.name);
            st.SetAttributeValue("Id", this.id);

            // Row and column indices are written only when set, so null indices round-trip as
            // absent elements.
            if (this.columnIndex != null)
            {
                st.SetElementValue("ColumnIndex", this.columnIndex);
            }

            if (this.rowIndex != null)
            {
                st.SetElementValue("RowIndex", this.rowIndex);
            }

            // Position and size are always written, rounded to 3 decimals, so finer values do not
            // survive a save and reload.
            st.SetFormattedElementValue("CenterPosition", this.centerPosition, 3);
            st.SetFormattedElementValue("Size", this.size, 3);

            // The Contour element is always written with its type; Points are added only for a
            // polygon with at least one point.
            var contour = st.OpenElement("Contour");
            contour.SetConvertedAttributeValue("Type", this.contourType);
            if (this.contourType == Zenlelio.Micro.Metadata.DimensionSceneMetadata.TilesContourType.Polygon
                && this.polygonPoints != null
                && this.polygonPoints.Count > 0)
            {
                contour.SetElementValue("Points", PropertyConverter.GetInvariantStringFromPointCollection(this.polygonPoints, 3));
            }
        }
    }
}
