namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Implements a position definition for scene.
    /// </summary>
    public class ScenePositionDefinition : MetadataStore
    {
        /// <summary>
        /// The tile index
        /// </summary>
        private int? theM;

        /// <summary>
        /// The X value in μm.
        /// </summary>
        private double x = double.NaN;

        /// <summary>
        /// The Y value in μm.
        /// </summary>
        private double y = double.NaN;

        /// <summary>
        /// The Z value in μm.
        /// </summary>
        private double z = double.NaN;

        /// <summary>
        /// Gets or sets the X value.
        /// </summary>
        /// <value>
        /// The X value in μm.
        /// </value>
        public double X
        {
            get
            {
                return this.x;
            }

            set
            {
                this.x = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether X is defined.
        /// </summary>
        /// <value><c>true</c> if X is not <c>NaN</c>, <c>false</c> otherwise.</value>
        public bool HasX
        {
            get
            {
                // NaN marks an unset coordinate; setting X to NaN makes it undefined again and it
                // is then left out when saved.
                return !double.IsNaN(this.x);
            }
        }

        /// <summary>
        /// Gets or sets the Y value.
        /// </summary>
        /// <value>
        /// The Y value in μm.
        /// </value>
        public double Y
        {
            get
            {
                return this.y;
            }

            set
            {
                this.y = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Y is defined.
        /// </summary>
        /// <value><c>true</c> if Y is not <c>NaN</c>, <c>false</c> otherwise.</value>
        public bool HasY
        {
            get
            {
                return !double.IsNaN(this.y);
            }
        }

        /// <summary>
        /// Gets or sets the Z value.
        /// </summary>
        /// <value>
        /// The Z value in μm.
        /// </value>
        public double Z
        {
            get
            {
                return this.z;
            }

            set
            {
                this.z = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Z is defined.
        /// </summary>
        /// <value><c>true</c> if Z is not <c>NaN</c>, <c>false</c> otherwise.</value>
        public bool HasZ
        {
            get
            {
                return !double.IsNaN(this.z);
            }
        }

        /// <summary>
        /// Gets or sets the dimM value.
        /// </summary>
        /// <value>
        /// The dimM value.
        /// </value>
        public int? TheM
        {
            get
            {
                return this.theM;
            }

            set
            {
                this.theM = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is the center position of the scene, i.e. has no M index.
        /// </summary>
        /// <value><c>true</c> if this instance has no M index; otherwise, <c>false</c>.</value>
        public bool IsCenterPositionOfScene
        {
            // A position without an M index stands for the scene centre; any M value, including 0,
            // marks a tile position.
            get { return !this.theM.HasValue; }
        }

        /// <summary>
        /// Creates a deep copy of this instance with the same content.
        /// </summary>
        /// <returns>A deep copy of the current <see cref="ScenePositionDefinition"/> instance.</returns>
        public ScenePositionDefinition Clone()
        {
            ScenePositionDefinition copy = new ScenePositionDefinition();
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

            // Only the coordinates and M index are copied here; the base call has already copied
            // the shared ones.
            ScenePositionDefinition clone = store as ScenePositionDefinition;
            if (clone != null)
            {
                clone.x = this.x;
                clone.y = this.y;
                clone.z = this.z;
                clone.theM = this.theM;
            }
        }

        /// <summary>
        /// Gets the schema path i.e. the node path to this instance.
        /// </summary>
        /// <returns>An array of node names.</returns>
        protected override string[] GetSchemaPath()
        {
            // Names the node under which this store is placed in the schema.
            return new string[] { "PositionDefinitionS" };
        }

        /// <summary>
        /// Gets metadata information from the specified storage.
        /// </summary>
        /// <param name="st">The storage from which the data should be read.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // Absent coordinates load as NaN, which keeps them undefined and unwritten on the next
            // save.
            this.x = st.GetAttributeValue("X", double.NaN);
            this.y = st.GetAttributeValue("Y", double.NaN);
            this.z = st.GetAttributeValue("Z", double.NaN);

            if (st.HasAttribute("TheM"))
            {
                // A present but unreadable TheM attribute loads as 0, which makes this a tile
                // position rather than the scene centre.
                this.theM = st.GetAttributeValue("TheM", 0);
            }
            else
            {
                // An absent TheM is cleared explicitly so a reloaded instance cannot keep an
                // earlier M index.
                this.theM = null;
            }
        }

        /// <summary>
        /// Saves metadata information into the specified storage.
        /// </summary>
        /// <param name="st">The storage into which the data should be written.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Undefined coordinates are left out so they load back as NaN.
            if (!double.IsNaN(this.x))
            {
                st.SetAttributeValue("X", this.x);
            }

            if (!double.IsNaN(this.y))
            {
                st.SetAttributeValue("Y", this.y);
            }

            if (!double.IsNaN(this.z))
            {
                st.SetAttributeValue("Z", this.z);
            }

            if (this.theM.HasValue)
            {
                st.SetAttributeValue("TheM", this.theM.Value);
            }
        }
    }
}
