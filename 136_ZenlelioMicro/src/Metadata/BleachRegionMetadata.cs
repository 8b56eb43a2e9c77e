using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Media;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Describes a bleachingRegion element
    /// </summary>
    public class BleachingRegionMetadata : IXPersistable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BleachingRegionMetadata"/> class.
        /// </summary>
        public BleachingRegionMetadata()
        {
            this.Laserlines = new LaserlineMetadataCollection();
        }

        /// <summary>
        /// Gets or sets the LaserLines.
        /// </summary>
        public LaserlineMetadataCollection Laserlines { get; set; }

        /// <summary>
        /// Gets or sets the BleachRegionGeometry.
        /// </summary>
        public Geometry BleachRegionGeometry
        {
            get
            {
                if (!string.IsNullOrEmpty(this.BleachRegionGeometryString))
                {
                    // The geometry is parsed again on every read, so each call returns a new
                    // object, and changing that object does not change the stored string.
                    return Geometry.Parse(this.BleachRegionGeometryString);
                }
                else
                {
                    return null;
                }
            }

            set
            {
                if (value != null)
                {
                    // Converting to a path geometry first lets any geometry type be written in
                    // path markup. The invariant culture keeps numbers parseable in every culture.
                    PathGeometry path = PathGeometry.CreateFromGeometry(value);
                    this.BleachRegionGeometryString = path.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    // A null geometry is stored as an empty string, which the getter turns back
                    // into null.
                    this.BleachRegionGeometryString = string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets the BleachRegionGeometryString.
        /// </summary>
        public string BleachRegionGeometryString { get; set; }

        /// <summary>
        /// Gets or sets the BleachRegionName.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Clones this object.
        /// </summary>
        public BleachingRegionMetadata Clone()
        {
            BleachingRegionMetadata clone = new BleachingRegionMetadata();

            clone.Name = this.Name;
            clone.BleachRegionGeometryString = this.BleachRegionGeometryString;
            // A null collection is not copied, so the clone keeps the fresh empty collection made
            // by its constructor.
            if(this.Laserlines != null)
            {
                clone.Laserlines = new LaserlineMetadataCollection();
                foreach(LaserlineMetadata laserline in this.Laserlines)
                {
                    // Each laserline is cloned too, so the clone shares no laserline objects
                    // with the source.
                    clone.Laserlines.Add(laserline.Clone());
                }
            }
            return clone;
        }

        #region Persisting

        /// <summary>
        /// Loads bleaching region information from xml.
        /// </summary>
        /// <param name="st">The storage element.</param>
        public void LoadFromXml(IXStorage st)
        {
            // The collection is replaced first, so regions loaded without a Laserlines element end
            // up with none, not with stale entries.
            this.Laserlines = new LaserlineMetadataCollection();
            // The current values are passed as defaults, so a missing element keeps what the
            // object already had.
            this.Name = st.GetElementValue("Name", this.Name);
            this.BleachRegionGeometryString = st.GetElementValue("BleachRegionGeometryString", this.BleachRegionGeometryString);

            IXStorage laserlinesStorage = st.GetElement("Laserlines");
            if (laserlinesStorage != null)
            {
                this.Laserlines.LoadFromXml(laserlinesStorage);
            }
        }

        /// <summary>
        /// Saves bleaching region information to xml.
        /// </summary>
        /// <param name="st">The storage element.</param>
        public void SaveToXml(IXStorage st)
        {
            // Old child nodes are removed first so that saving twice into the same element leaves
            // no duplicates.
            st.RemoveNodes();
            st.SetElementValue("Name", this.Name);
            st.SetElementValue("BleachRegionGeometryString", this.BleachRegionGeometryString);

            IXStorage laserlinesStorage = st.AddElement("Laserlines");           
            // If Laserlines was set to null from outside, this throws.
            this.Laserlines.SaveToXml(laserlinesStorage);
        }

        #endregion
    }

    /// <summary>
    /// Describes a collection of BleachingRegionMetadata
    /// </summary>
    public class BleachingRegionMetadataCollection : Collection<BleachingRegionMetadata>, IXPersistable
    {
        /// <summary>
        /// Clones this collection and the containing entries
        /// </summary>
        /// <returns>A clone of this collection</returns>
        public BleachingRegionMetadataCollection Clone()
        {
            BleachingRegionMetadataCollection clone = new BleachingRegionMetadataCollection();
            foreach (BleachingRegionMetadata item in this)
            {
                // Each region is cloned together with its laserlines.
                clone.Add(item.Clone());
            }

            return clone;
        }

        #region Persisting

        /// <summary>
        /// Loads settings from xml.
        /// </summary>
        /// <param name="st">The xml data.</param>
        public void LoadFromXml(IXStorage st)
        {
            // Loading replaces the contents instead of appending to them.
            this.Clear();

            // Each element is loaded into a new object, and document order is kept.
            foreach (IXStorage bleachRegionstore in st.GetElements("BleachRegion"))
            {
                BleachingRegionMetadata bleachingRegionMetadata = new BleachingRegionMetadata();
                bleachingRegionMetadata.LoadFromXml(bleachRegionstore);
                this.Add(bleachingRegionMetadata);
            }
        }

        /// <summary>
        /// Saves settings to xml.
        /// </summary>
        /// <param name="st">The xml data.</param>
        public void SaveToXml(IXStorage st)
        {
            // Old nodes are cleared so the saved list matches the collection exactly, including
            // when the collection is empty.
            st.RemoveNodes();

            foreach (BleachingRegionMetadata bleachingRegionMetadata in this)
            {
                st.SaveAddElementData("BleachRegion", bleachingRegionMetadata);
            }
        }

        #endregion

    }
}
