namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Class reflecting Zenlelio.Micro Metadata Appliances
    /// </summary>
    public class Appliance : MetadataStore
    {
        #region Well known Ids

        /// <summary>
        /// Id for SIM-Appliance
        /// </summary>
        public const string SIMId = "SIM:1";

        /// <summary>
        /// Id for ShuttleAndFind-Appliance
        /// </summary>
        public const string ShuttleAndFindId = "ShuttleAndFind:1";

        /// <summary>
        /// Id for SEM-Appliance
        /// </summary>
        public const string SEMId = "SEM:1";

        /// <summary>
        /// Id for Topography-Appliance
        /// </summary>
        public const string TopographyId = "Topography:1";

        /// <summary>
        /// Id for MeanRoi-Appliance
        /// </summary>
        public const string MeanRoiId = "MeanRoi:1";

        #endregion

        /// <summary>
        /// Replaced on load by the "Id" attribute, or by an empty string if that attribute is
        /// missing.
        /// </summary>
        private string id = "1";
        private ApplianceData data;


        #region Properties

        /// <summary>
        /// Gets/sets Appliance's unique ID
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// True if a "Data" storage exists.
        /// </summary>
        public bool HasData
        {
            get { return data != null; }
        }

        /// <summary>
        /// Gets/sets the "Data" storage; it is created on first access.
        /// </summary>
        public ApplianceData Data
        {
            // Reading Data always creates storage, so callers that only test for data must use
            // HasData first.
            get
            {
                if (data != null)
                {
                    return data;
                }
                data = new ApplianceData();
                return data;
            }

            set { data = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clones the current <see cref="Appliance">appliance</see> object.
        /// </summary>
        public new Appliance Clone()
        {
            var newAppliance = new Appliance();
            AddClonedItems(newAppliance);
            return newAppliance;
        }

        /// <summary>
        /// Used by the Clone implementation.
        /// </summary>
        /// <param name="store">Store we are cloning objects to.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            // The id and data are copied only when the target is an Appliance. The base copy runs
            // first in every case.
            if (store is Appliance clonedAppliance)
            {
                clonedAppliance.id = id;
                if (HasData)
                {
                    // The data is cloned, not shared, so edits to the clone leave the source
                    // unchanged.
                    clonedAppliance.data = data.Clone();
                }
            }
        }

        #endregion

        #region IXPersistable

        /// <inheritdoc />
        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            var rt = true;
            switch (st1.Name)
            {
                case "Data":
                    // Going through the Data property creates the storage before loading into it.
                    st1.LoadElementData(Data);
                    break;
                default:
                    rt = false;
                    break;
            }
            return rt;
        }

        /// <inheritdoc />
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            id = st.GetAttributeValue("Id", string.Empty);
        }

        /// <inheritdoc />
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // A null data field removes any existing "Data" element instead of writing an empty
            // one.
            st.SaveElementDataOrRemoveElement("Data", data);
            st.SetAttributeValue("Id", Id);
        }
        #endregion
    }
}
