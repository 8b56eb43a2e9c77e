/*
 * Describes one light source of an instrument. It holds a name kept in its own field and written
 * as an XML attribute, a Power value held in the inherited key/value store, and an optional light
 * source type written as a child element. Clone, load and save each call the base implementation
 * first and then handle the name and the type, so the base store's data and this class's extra
 * data move together.
 */
using System;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    public class InstrumentLightSourceMetadata : InstrumentMetadataStore
    {
        /// <summary>
        /// Kept outside the key/value store, so AddClonedItems, LoadFromXmlCore and SaveToXmlCore
        /// copy, read and write it by hand.
        /// </summary>
        private string name;
        private LightSourceTypeMetadata lightSourceType;

        /// <summary>
        /// the name of the light source as shown in the microscope, corresponds to the names in the
        /// light settings (aka SettingMetadata.LightSource)
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public double Power
        {
            get
            {
                // NaN is the default, so a power that was never set reads as NaN; there is no Has
                // property for it, so callers test with Double.IsNaN.
                return GetValue("Power", Double.NaN);
            }
            set
            { SetValue("Power", value); }
        }

        public LightSourceTypeMetadata LightSourceType
        {
            get { if (lightSourceType == null) lightSourceType = new LightSourceTypeMetadata(); return lightSourceType; }
        }
        public bool HasLightSourceType
        {
            // Tests the field directly, because reading LightSourceType would create the object
            // and make this true.
            get { return lightSourceType != null; }
        }

        public InstrumentLightSourceMetadata Clone()
        {
            InstrumentLightSourceMetadata c = new InstrumentLightSourceMetadata();
            AddClonedItems(c);
            return c;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            InstrumentLightSourceMetadata c = store as InstrumentLightSourceMetadata;
            if (c != null)
            {
                // Copied only when present, so the clone's HasLightSourceType matches the
                // source's.
                if(lightSourceType != null)
                    c.lightSourceType = lightSourceType.Clone();
                c.name = name;
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
                return true;

            bool processed = true;

            string name = st1.Name;
            // Loading goes through the LightSourceType property, so an empty type object is
            // created to load the element into.
            if (name == "LightSourceType")
                st1.LoadElementData(this.LightSourceType);
            else
                processed = false;

            return processed;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // A missing attribute gives an empty string. Since SaveToXmlCore skips an empty name,
            // a null name and an empty name both come back as an empty string after a save and
            // load.
            this.name = st.GetAttributeValue("Name", String.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SaveElementDataOrRemoveElement("LightSourceType", lightSourceType);
            if (!String.IsNullOrEmpty(this.name))
                st.SetAttributeValue("Name", this.name);
        }


        protected override string[] GetSchemaPath()
        {
            return new string[] { "InstrumentLightSource" };
        }

    }
}
