using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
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
    public class Channel {
        
        private LightSourceSettings lightSourceSettingsField;
        
        private DetectorSettings detectorSettingsField;
        
        private FilterSetRef filterSetRefField;
        
        private AnnotationRef[] annotationRefField;
        
        private LightPath lightPathField;
        
        private string idField;
        
        private string nameField;
        
        private int samplesPerPixelField;
        
        private bool samplesPerPixelFieldSpecified;
        
        private ChannelIlluminationType illuminationTypeField;
        
        private bool illuminationTypeFieldSpecified;
        
        private float pinholeSizeField;
        
        private bool pinholeSizeFieldSpecified;
        
        private UnitsLength pinholeSizeUnitField;
        
        private ChannelAcquisitionMode acquisitionModeField;
        
        private bool acquisitionModeFieldSpecified;
        
        private ChannelContrastMethod contrastMethodField;
        
        private bool contrastMethodFieldSpecified;
        
        private float excitationWavelengthField;
        
        private bool excitationWavelengthFieldSpecified;
        
        private UnitsLength excitationWavelengthUnitField;
        
        private float emissionWavelengthField;
        
        private bool emissionWavelengthFieldSpecified;
        
        private UnitsLength emissionWavelengthUnitField;
        
        private string fluorField;
        
        private float nDFilterField;
        
        private bool nDFilterFieldSpecified;
        
        private int pockelCellSettingField;
        
        private bool pockelCellSettingFieldSpecified;
        
        private int colorField;
        
        public Channel() {
            this.pinholeSizeUnitField = UnitsLength.µm;
            this.excitationWavelengthUnitField = UnitsLength.nm;
            this.emissionWavelengthUnitField = UnitsLength.nm;
            this.colorField = -1;
        }
        
        /// <remarks/>
        public LightSourceSettings LightSourceSettings {
            get {
                return this.lightSourceSettingsField;
            }
            set {
                this.lightSourceSettingsField = value;
            }
        }
        
        /// <remarks/>
        public DetectorSettings DetectorSettings {
            get {
                return this.detectorSettingsField;
            }
            set {
                this.detectorSettingsField = value;
            }
        }
        
        /// <remarks/>
        public FilterSetRef FilterSetRef {
            get {
                return this.filterSetRefField;
            }
            set {
                this.filterSetRefField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AnnotationRef")]
        public AnnotationRef[] AnnotationRef {
            get {
                return this.annotationRefField;
            }
            set {
                this.annotationRefField = value;
            }
        }
        
        /// <remarks/>
        public LightPath LightPath {
            get {
                return this.lightPathField;
            }
            set {
                this.lightPathField = value;
            }
        }
        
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
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SamplesPerPixel {
            get {
                return this.samplesPerPixelField;
            }
            set {
                this.samplesPerPixelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SamplesPerPixelSpecified {
            get {
                return this.samplesPerPixelFieldSpecified;
            }
            set {
                this.samplesPerPixelFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ChannelIlluminationType IlluminationType {
            get {
                return this.illuminationTypeField;
            }
            set {
                this.illuminationTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IlluminationTypeSpecified {
            get {
                return this.illuminationTypeFieldSpecified;
            }
            set {
                this.illuminationTypeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float PinholeSize {
            get {
                return this.pinholeSizeField;
            }
            set {
                this.pinholeSizeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PinholeSizeSpecified {
            get {
                return this.pinholeSizeFieldSpecified;
            }
            set {
                this.pinholeSizeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(UnitsLength.µm)]
        public UnitsLength PinholeSizeUnit {
            get {
                return this.pinholeSizeUnitField;
            }
            set {
                this.pinholeSizeUnitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ChannelAcquisitionMode AcquisitionMode {
            get {
                return this.acquisitionModeField;
            }
            set {
                this.acquisitionModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AcquisitionModeSpecified {
            get {
                return this.acquisitionModeFieldSpecified;
            }
            set {
                this.acquisitionModeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ChannelContrastMethod ContrastMethod {
            get {
                return this.contrastMethodField;
            }
            set {
                this.contrastMethodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ContrastMethodSpecified {
            get {
                return this.contrastMethodFieldSpecified;
            }
            set {
                this.contrastMethodFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float ExcitationWavelength {
            get {
                return this.excitationWavelengthField;
            }
            set {
                this.excitationWavelengthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExcitationWavelengthSpecified {
            get {
                return this.excitationWavelengthFieldSpecified;
            }
            set {
                this.excitationWavelengthFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(UnitsLength.nm)]
        public UnitsLength ExcitationWavelengthUnit {
            get {
                return this.excitationWavelengthUnitField;
            }
            set {
                this.excitationWavelengthUnitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float EmissionWavelength {
            get {
                return this.emissionWavelengthField;
            }
            set {
                this.emissionWavelengthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EmissionWavelengthSpecified {
            get {
                return this.emissionWavelengthFieldSpecified;
            }
            set {
                this.emissionWavelengthFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(UnitsLength.nm)]
        public UnitsLength EmissionWavelengthUnit {
            get {
                return this.emissionWavelengthUnitField;
            }
            set {
                this.emissionWavelengthUnitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Fluor {
            get {
                return this.fluorField;
            }
            set {
                this.fluorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float NDFilter {
            get {
                return this.nDFilterField;
            }
            set {
                this.nDFilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NDFilterSpecified {
            get {
                return this.nDFilterFieldSpecified;
            }
            set {
                this.nDFilterFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PockelCellSetting {
            get {
                return this.pockelCellSettingField;
            }
            set {
                this.pockelCellSettingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PockelCellSettingSpecified {
            get {
                return this.pockelCellSettingFieldSpecified;
            }
            set {
                this.pockelCellSettingFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(-1)]
        public int Color {
            get {
                return this.colorField;
            }
            set {
                this.colorField = value;
            }
        }

        public void SetColor(Color color)
        {
            int red = color.R << 24;
            int green = color.G << 16;
            int blue = color.B << 8;
            Color = red | green | blue | color.A;
        }

        public void SetColorFullyOpaque(Color color)
        {
            int red = color.R << 24;
            int green = color.G << 16;
            int blue = color.B << 8;
            Color = red | green | blue | 255;
        }
    }
}
