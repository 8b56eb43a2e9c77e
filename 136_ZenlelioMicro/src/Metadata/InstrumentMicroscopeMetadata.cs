using System;
using System.Linq;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Microscope body entry; only Name is held in a field, and the rest lives in the value store.
    /// </summary>
    public class InstrumentMicroscopeMetadata : InstrumentMetadataStore
    {
        private String name;

        /// <summary>
        /// A unique identifier that can be used to reference this instrument microscope object from settings
        /// </summary>
        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// All string values return an empty string when none is stored.
        /// </summary>
        public string UserDefinedName
        {
            get
            {
                return GetValue("UserDefinedName", String.Empty);
            }
            set
            {
                SetValue("UserDefinedName", value);
            }
        }
        /// <summary>
        /// type of the microscope, can be anything at the moment but suggested values are 'Upright', 'Inverted' or 'Stereo'
        /// </summary>
        public string Type
        {
            get
            {
                return GetValue("Type", String.Empty);
            }
            set
            {
                SetValue("Type", value);
            }
        }

        /// <summary>
        /// subtype of the microscope, on LSM will be 'AxioExaminerZ1' or 'AxioImagerZ1' for example
        /// </summary>
        public string Subtype
        {
            get
            {
                return GetValue("Subtype", String.Empty);
            }
            set
            {
                SetValue("Subtype", value);
            }
        }

        /// <summary>
        /// Optionally, the name of the system to which the microscope belongs
        /// </summary>
        public string System
        {
            get
            {
                return GetValue("System", String.Empty);
            }
            set
            {
                SetValue("System", value);
            }
        }

        public InstrumentMicroscopeMetadata Clone()
        {
            InstrumentMicroscopeMetadata c = new InstrumentMicroscopeMetadata();
            this.AddClonedItems(c);
            return c;
        }

        /// <summary>
        /// Name is a field, not a stored value, so it must be copied here in addition to what the
        /// base class copies.
        /// </summary>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            InstrumentMicroscopeMetadata c = store as InstrumentMicroscopeMetadata;
            if (c != null)
            {
                c.name = this.name;
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // A missing Name attribute loads as an empty string.
            this.name = st.GetAttributeValue("Name", string.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            if (!String.IsNullOrEmpty(this.name))
                st.SetAttributeValue("Name", this.name);
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "InstrumentMicroscope" };
        }

    }
}
