/*
 * InstrumentMetadataStore adds two things to the base store for instrument parts: an id kept in a
 * field and saved as an attribute, and an optional, lazily created ManufacturerMetadata child.
 * Loading reads the id attribute and sends a Manufacturer element into that child. Cloning copies
 * both, and clearing drops the child but keeps the id. ManufacturerMetadata holds model, lot
 * number, serial number and manufacturer strings, each read as an empty string when missing.
 */
namespace Zenlelio.Micro.Metadata
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Root metadata class for modular instruments holding instrument elements like microscopes, (parfocal or reflector) turrets, motorized condensers...
    /// </summary>
    public abstract class InstrumentMetadataStore : MetadataStore
    {
        /// <summary>
        /// Starts as "1" for new objects, but loading resets it from the Id attribute.
        /// </summary>
        private string id = "1";
        /// <summary>
        /// Stays null until the Manufacturer getter, a load of a Manufacturer element or cloning
        /// sets it. HasManufacturerMetadata depends on that.
        /// </summary>
        private ManufacturerMetadata manufacturer;

        #region Attributes

        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        #endregion

        #region Elements

        public Boolean HasManufacturerMetadata
        {
            get
            {
                // Becomes true as soon as Manufacturer has been read, even if no value was ever
                // set on it.
                return manufacturer != null;
            }
        }

        public ManufacturerMetadata Manufacturer
        {
            get
            {
                // Creates the child on first access, so reading this property never returns null.
                if (manufacturer == null)
                {
                    manufacturer = new ManufacturerMetadata();
                }

                return manufacturer;
            }
        }

        #endregion

        protected override void AddClonedItems(MetadataStore store)
        {
            // The base copies its stored items first; the id and manufacturer are then copied only
            // when the target is an InstrumentMetadataStore.
            base.AddClonedItems(store);

            InstrumentMetadataStore newInstance = store as InstrumentMetadataStore;
            if (newInstance != null)
            {
                // When the source has no manufacturer, the target's field is left as it was.
                if (manufacturer != null)
                {
                    newInstance.manufacturer = manufacturer.Clone();
                }

                newInstance.id = id;
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // A missing Id attribute yields an empty string here, not the default "1".
            id = st.GetAttributeValue(Names.Id, string.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Passes the current manufacturer field as it stands, possibly null, without touching
            // the lazy getter.
            st.SaveElementDataOrRemoveElement(Names.Manufacturer, manufacturer);

            // id
            st.SetAttributeValue(Names.Id, Id);
        }

        /// <summary>
        /// Loads a sub-sub-storage
        /// </summary>
        /// <param name="st1">The storage that holds the data. Use st1.Name to decide what to do</param>
        /// <returns>True if we handled the storage, otherwise false.</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            // Reached only when the base did not handle the element. The element is claimed only
            // if its name is Manufacturer, and false is returned for any other name.
            Boolean handled = true;
            switch (st1.Name)
            {
                case Names.Manufacturer:
                    // Using the property creates the child if needed before loading into it.
                    st1.LoadElementData(Manufacturer);
                    break;

                default:
                    handled = false;
                    break;
            }

            return handled;
        }

        protected override void ClearCore()
        {
            base.ClearCore();
            // Resetting the field makes HasManufacturerMetadata false again; the id is left
            // unchanged.
            manufacturer = null;
        }
    }

    /// <summary>
    /// Manufacturer related meta data
    /// </summary>
    public class ManufacturerMetadata : MetadataStore
    {
        #region String Elements

        /// <summary>
        /// Model number or name of the device
        /// </summary>
        public string Model
        {
            get
            {
                // Returns an empty string when no Model element is stored. LotNumber, SerialNumber
                // and Manufacturer behave the same way.
                return GetValue(Names.Model, string.Empty);
            }

            set
            {
                SetValue(Names.Model, value);
            }
        }

        /// <summary>
        /// Production lot number of the device
        /// </summary>
        public string LotNumber
        {
            get
            {
                return GetValue(Names.LotNumber, string.Empty);
            }

            set
            {
                SetValue(Names.LotNumber, value);
            }
        }

        /// <summary>
        /// Serial number of the device
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return GetValue(Names.SerialNumber, string.Empty);
            }

            set
            {
                SetValue(Names.SerialNumber, value);
            }
        }

        /// <summary>
        /// Manufacturer of the device
        /// </summary>
        public string Manufacturer
        {
            get
            {
                return GetValue(Names.Manufacturer, string.Empty);
            }

            set
            {
                SetValue(Names.Manufacturer, value);
            }
        }

        #endregion

        #region Details

        public new ManufacturerMetadata Clone()
        {
            var clone = new ManufacturerMetadata();
            // Copies the base store's items into a new ManufacturerMetadata, so the clone keeps
            // the derived type.
            AddClonedItems(clone);
            return clone;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Adds nothing to the base load; all values are handled by the base store.
            base.LoadFromXmlCore(st);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // Adds nothing to the base save.
            base.SaveToXmlCore(st);
        }

        protected override string[] GetSchemaPath()
        {
            // Gives the element name this metadata maps to, the same name the instrument store
            // uses for its child element.
            return new string[] { Names.Manufacturer };
        }

        #endregion
    }
}
