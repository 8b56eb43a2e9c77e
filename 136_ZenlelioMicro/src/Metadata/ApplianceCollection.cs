using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Each ZVI file can embed a collection of Appliances.
    ///
    /// An Appliance is the hardware interface to change microscope settings
    /// or to read sensor data from ZENLELIO applications. For a new appliance,
    /// follow this naming convention: The first portion of an
    /// Appliance-Id must be the name of the component. A number must follow
    /// as a suffix with a colon as delimiter. Do not use any whitespace in
    /// the Id attribute. You can use this number to separate different
    /// instances of your component, i.e. different metadata, which is
    /// instrument generated (eq. 1) or user defined by macro commands (gt. 1).
    ///
    /// Example:
    /// AxioVision:1
    /// AxioVision:2
    /// LSM:1
    ///
    /// Collection of Appliances with an Id as KEY. This avoids to have
    /// more than one Appliance instance with the same Id.
    /// </summary>
    public class ApplianceCollection : Collection<Appliance>, IXPersistable
    {
        #region Methods

        /// <summary>
        /// Opens the Appliance with the given id. If no appliances is
        /// known with this id, a new one is created.
        /// </summary>
        /// <param name="id">Id of the Appliance</param>
        /// <returns>New or existing appliance</returns>
        public Appliance Open(string id)
        {
            // check for existing
            foreach (var app in this)
            {
                // Ids are compared by exact, case-sensitive match, and the first match wins.
                // LoadFromXml does not de-duplicate, so a loaded file can hold several appliances
                // with the same id.
                if (app.Id == id)
                {
                    return app;
                }
            }

            // Only Open creates appliances by id. Plain Add bypasses the single-instance rule.
            var newAppliance = new Appliance();

            newAppliance.Id = id;
            Add(newAppliance);

            return newAppliance;
        }

        /// <summary>
        /// Find the Appliance with the given id.
        /// </summary>
        /// <param name="id">Id of the Appliance</param>
        /// <returns>Appliance or default: null</returns>
        public Appliance Find(string id)
        {
            // check for existing
            foreach (var app in this)
            {
                if (app.Id == id)
                {
                    return app;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the Appliance with the given id.
        /// </summary>
        /// <param name="id">Id of the Appliance to be removed.</param>
        /// <returns>True if Appliance was removed. False otherwise.</returns>
        public bool Remove(string id)
        {
            var app = Find(id);

            if (null != app)
            {
                // Removes only the first appliance with this id. Duplicates from a loaded file
                // remain.
                Remove(app);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clones the current <see cref="ApplianceCollection">Appliance collection</see> object.
        /// </summary>
        /// <returns>Cloned <see cref="ApplianceCollection">Appliance collection</see> object.</returns>
        public ApplianceCollection Clone()
        {
            var newApplianceCollection = new ApplianceCollection();
            foreach (var app in this)
            {
                newApplianceCollection.Add(app.Clone());
            }

            return newApplianceCollection;
        }

        #endregion

        #region IXPersistable

        /// <inheritdoc />
        public void LoadFromXml(IXStorage st)
        {
            // Loading replaces the contents. It does not merge with appliances already in the
            // collection.
            Clear();

            foreach (var element in st.GetElements("Appliance"))
            {
                var app = new Appliance();
                app.LoadFromXml(element);
                Add(app);
            }
        }

        /// <inheritdoc />
        public void SaveToXml(IXStorage st)
        {
            // Existing child nodes are removed first, so appliances deleted from the collection do
            // not remain in the saved XML.
            st.RemoveNodes();

            foreach (var app in this)
            {
                st.SaveAddElementData("Appliance", app);
            }
        }

        #endregion
    }
}
