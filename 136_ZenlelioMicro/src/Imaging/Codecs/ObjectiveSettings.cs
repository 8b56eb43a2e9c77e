using System;
using System.Xml.Serialization;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging.Codecs
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class ObjectiveSettings : Settings {
        
        private string idField;
        
        private float correctionCollarField;
        
        private bool correctionCollarFieldSpecified;
        
        private ObjectiveSettingsMedium mediumField;
        
        private bool mediumFieldSpecified;
        
        private float refractiveIndexField;
        
        private bool refractiveIndexFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float CorrectionCollar {
            get {
                return this.correctionCollarField;
            }
            set {
                this.correctionCollarField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CorrectionCollarSpecified {
            get {
                return this.correctionCollarFieldSpecified;
            }
            set {
                this.correctionCollarFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ObjectiveSettingsMedium Medium {
            get {
                return this.mediumField;
            }
            set {
                this.mediumField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MediumSpecified {
            get {
                return this.mediumFieldSpecified;
            }
            set {
                this.mediumFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float RefractiveIndex {
            get {
                return this.refractiveIndexField;
            }
            set {
                this.refractiveIndexField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RefractiveIndexSpecified {
            get {
                return this.refractiveIndexFieldSpecified;
            }
            set {
                this.refractiveIndexFieldSpecified = value;
            }
        }

        public void SetFromMetadata(InstrumentObjectiveSettingsMetadata objectiveSettingsMetadata, string id)
        {
            ID = id;
            if (!double.IsNaN(objectiveSettingsMetadata.CorrectionCollar))
            {
                CorrectionCollar = (float) objectiveSettingsMetadata.CorrectionCollar;
                CorrectionCollarSpecified = true;
            }
            if (!String.IsNullOrEmpty(objectiveSettingsMetadata.Medium) &&
                Enum.TryParse(objectiveSettingsMetadata.Medium, true, out ObjectiveSettingsMedium medium))
            {
                Medium = medium;
                MediumSpecified = true; 
            }
            if (!double.IsNaN(objectiveSettingsMetadata.RefractiveIndex))
            {
                RefractiveIndex = (float)objectiveSettingsMetadata.RefractiveIndex;
                RefractiveIndexSpecified = true;
            }
        }
    }
}
