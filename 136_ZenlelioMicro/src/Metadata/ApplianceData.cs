/*
 * Holds one appliance payload in a single untyped content slot, together with the element name the
 * payload is saved under. The typed setters and SetApplianceData each replace that slot and set
 * the name, while the Has checks and typed getters test the slot's runtime type. On load,
 * LoadSingleElement picks a payload type from the child element's name and falls back to a plug-in
 * lookup for other names. On save, the payload is written back as one child element, named after
 * the stored name or else a name derived from its type. Cloning copies the payload by whichever
 * copy mechanism it supports.
 */
using System;

using Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Class reflecting Zenlelio.Micro Metadata ApplianceData
    /// </summary>
    public sealed class ApplianceData : MetadataStore
    {
        #region Private members

        /// <summary>
        /// The payload, which stays null until a setter, GetApplianceData or a load fills it; any
        /// object may sit here, but only IXPersistable content is read from or written to XML.
        /// </summary>
        private object content;
        /// <summary>
        /// Element name used when saving; SetApplianceData accepts any name, and LoadFromXmlCore
        /// overwrites it with the first child element's name.
        /// </summary>
        private string name;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the internal content.
        /// </summary>
        public object Content
        {
            get { return content; }
        }

        /// <summary>
        /// True if content has a <see cref="AppliancesImageAnalysisSetting">MeasurementAppData</see> object.
        /// </summary>
        public bool HasImageAnalysisSetting
        {
            // The is test is false for null content, so each Has check here reports false until
            // content is set.
            get { return content is AppliancesImageAnalysisSetting; }
        }

        /// <summary>
        /// Gets/Sets a MeasurementAppData object.
        /// </summary>
        public AppliancesImageAnalysisSetting ImageAnalysisSetting
        {
            // as yields null when the slot holds another payload type, so reading a typed getter
            // does not throw.
            get { return content as AppliancesImageAnalysisSetting; }
            set
            {
                // Replaces whatever payload was there, even one of another type, and fixes the
                // save name; assigning null still sets the name, which ApplianceDataType then
                // returns.
                content = value;
                name = "MeasurementAppData";
            }
        }

        /// <summary>
        /// True if content has a <see cref="AppliancesMeanRoiMetadata">MeanRoiData</see> object.
        /// </summary>
        public bool HasMeanRoiMetadata
        {
            get { return content is AppliancesMeanRoiMetadata; }
        }

        /// <summary>
        /// Gets/Sets a MeanRoiMetadata object.
        /// </summary>
        public AppliancesMeanRoiMetadata MeanRoiMetadata
        {
            get { return content as AppliancesMeanRoiMetadata; }
            set
            {
                content = value;
                name = "MeanRoiData";
            }
        }

        /// <summary>
        /// True if content has a <see cref="AppliancesSIMMetadata">SIMData</see> object.
        /// </summary>
        public bool HasSIMData
        {
            get { return content is AppliancesSIMMetadata; }
        }

        /// <summary>
        /// Gets/Sets a SIMData object.
        /// </summary>
        public AppliancesSIMMetadata SIMData
        {
            get { return content as AppliancesSIMMetadata; }
            set
            {
                content = value;
                name = "SIMData";
            }
        }

        /// <summary>
        /// True if content has a <see cref="AppliancesShuttleAndFindMetadata">ShuttleAndFindData</see> object.
        /// </summary>
        public bool HasShuttleAndFindData
        {
            get { return content is AppliancesShuttleAndFindMetadata; }
        }

        /// <summary>
        /// Gets/Sets a ShuttleAndFindData object.
        /// </summary>
        public AppliancesShuttleAndFindMetadata ShuttleAndFindData
        {
            get { return content as AppliancesShuttleAndFindMetadata; }
            set
            {
                content = value;
                name = "ShuttleAndFindData";
            }
        }

        /// <summary>
        /// True if content has a <see cref="AppliancesSEMMetadata">SEMData</see> object.
        /// </summary>
        public bool HasSEMData
        {
            get { return content is AppliancesSEMMetadata; }
        }

        /// <summary>
        /// Gets/Sets a SEMData object.
        /// </summary>
        public AppliancesSEMMetadata SEMData
        {
            get { return content as AppliancesSEMMetadata; }
            set
            {
                content = value;
                name = "SEMData";
            }
        }


        /// <summary>
        /// Gets/sets the type of appliance data embedded. If not set it tries to guess it.
        /// </summary>
        public string ApplianceDataType
        {
            get
            {
                // Type checks take precedence over the stored name, so a payload of one of these
                // five types always gets its fixed name here; only content of other types (such as
                // a Topography payload or a plug-in object) or null content returns the stored
                // name.
                if (HasImageAnalysisSetting)
                {
                    return "MeasurementAppData";
                }
                if (HasMeanRoiMetadata)
                {
                    return "DynamicsData";
                }
                if (HasSIMData)
                {
                    return "SIMData";
                }
                if (HasShuttleAndFindData)
                {
                    return "ShuttleAndFindData";
                }
                if (HasSEMData)
                {
                    return "SEMData";
                }
                return name;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the internal content and if there is no valid instance,
        /// tries to create an instance using activator.
        /// </summary>
        public T GetApplianceData<T>() where T : new()
        {
            // Only an empty slot is filled; existing content is returned as is, and the cast below
            // throws InvalidCastException when it is not a T, e.g. when SIM data is stored and a
            // SEM type is requested.
            if (content == null)
            {
                var genInst = new T();
                if (genInst is IXPersistable genPersist)
                {
                    // The payload is read from the first child element of this store's Storage,
                    // the same single child that SaveToXmlCore writes; with no children the fresh
                    // default instance is kept.
                    var children = Storage.GetElements();
                    if (children.Length > 0)
                    {
                        genPersist.LoadFromXml(children[0]);
                    }
                }

                // Caches the created instance, so later calls return the same object without
                // reloading it.
                content = genInst;
            }

            return (T)content;
        }

        /// <summary>
        /// Sets the appliance data.
        /// </summary>
        public void SetApplianceData(string applicanceName, IXPersistable persistable)
        {
            // Unlike the typed setters, this accepts any IXPersistable under any name, and that
            // name becomes the element name on save.
            content = persistable;
            name = applicanceName;
        }

        /// <summary>
        /// Clones the current <see cref="ApplianceData">applianceData</see> object.
        /// </summary>
        public new ApplianceData Clone()
        {
            var newApplianceData = new ApplianceData();
            AddClonedItems(newApplianceData);

            return newApplianceData;
        }

        /// <summary>
        /// Used by the Clone implementation.
        /// </summary>
        /// <param name="store">Store we are cloning objects to.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            // The base copies the store's own items first; this override then adds the name and a
            // copy of the payload.
            base.AddClonedItems(store);
            if (store is ApplianceData clonedData)
            {
                clonedData.name = name;
                // MetadataStore is tested before ICloneable, so a store uses its own Clone even if
                // it also implements ICloneable; content that matches none of the three branches
                // leaves the clone's content null.
                if (content is MetadataStore ms)
                {
                    clonedData.content = ms.Clone();
                }
                else if (content is ICloneable cl)
                {
                    clonedData.content = cl.Clone();
                }
                else if (content is IXPersistable ixp)
                {
                    // The last branch builds an empty instance of the same runtime type, which
                    // needs a public parameterless constructor or Activator throws, and then
                    // copies state across by an XML round trip.
                    clonedData.content = Activator.CreateInstance(content.GetType());
                    if (clonedData.content is IXPersistable persis)
                    {
                        ixp.CopyViaXml(persis);
                    }
                }
            }
        }

        #endregion

        #region IXPersistable

        /// <inheritdoc />
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // Elements the base store handles never become the payload.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            // Each element not handled by the base replaces content, so when there are several
            // payload elements the last one read wins.
            switch (st1.Name)
            {
                case "MeasurementAppData":
                    content = new AppliancesImageAnalysisSetting();
                    break;
                case "MeanRoiData":
                    content = new AppliancesMeanRoiMetadata();
                    break;
                case "SIMData":
                    content = new AppliancesSIMMetadata();
                    break;
                case "ShuttleAndFindData":
                    content = new AppliancesShuttleAndFindMetadata();
                    break;
                case "SEMData":
                    content = new AppliancesSEMMetadata();
                    break;
                case "TopographyData":
                    content = new AppliancesTopographyMetadata();
                    break;
                default:
                    // Other element names are resolved through the plug-in provider, keyed by the
                    // element name; a null result makes the method return false below.
                    var factory = ApplicationServiceProvider.Instance.GetService<IPlugInProvider>();
                    content = factory.InstanceFromPlugInKey<object>(typeof(MetadataStore), st1.Name);
                    break;
            }
            // The name is recorded even when content ends up null.
            name = st1.Name;

            if (content is IXPersistable ixp)
            {
                // Plug-in objects that are not IXPersistable are kept but not filled from the
                // element.
                st1.LoadElementData(ixp);
            }

            // False only when neither a known type nor the plug-in lookup produced an object.
            return content != null;
        }

        /// <inheritdoc />
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // After the base load, name is forced to the first child's element name, so with a
            // single payload element it matches the type chosen in LoadSingleElement.
            var children = st.GetElements();
            if (children.Length > 0)
            {
                name = children[0].Name;
            }
        }

        /// <inheritdoc />
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Clears the child nodes so that the payload element written below is the only one;
            // null or non-persistable content leaves the element empty.
            st.RemoveNodes();

            if (null != content)
            {
                if (content is IXPersistable persist)
                {
                    // A stored name wins, and a type-derived name is used only when it is null or
                    // empty; e.g. an unnamed AppliancesSIMMetadata is saved as SIMData.
                    var typeName = string.IsNullOrEmpty(name) ? ApplianceDataType : name;

                    if (string.IsNullOrEmpty(typeName))
                    {
                        typeName = "Unknown";
                    }

                    // Workaround - the Unknown Appliance was Saved as VBEAK
                    if (typeName == "Unknown")
                    {
                        typeName = "VBEAK";
                    }

                    var subStore = st.AddElement(typeName);
                    persist.SaveToXml(subStore);
                }
            }
        }
        #endregion
    }
}
