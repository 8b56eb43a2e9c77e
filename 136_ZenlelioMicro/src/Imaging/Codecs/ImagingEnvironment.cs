using System.ComponentModel;
using System.Xml.Serialization;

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
    public class ImagingEnvironment {
        
        private MapM[] mapField;
        
        private float temperatureField;
        
        private bool temperatureFieldSpecified;
        
        private UnitsTemperature temperatureUnitField;
        
        private float airPressureField;
        
        private bool airPressureFieldSpecified;
        
        private UnitsPressure airPressureUnitField;
        
        private float humidityField;
        
        private bool humidityFieldSpecified;
        
        private float cO2PercentField;
        
        private bool cO2PercentFieldSpecified;
        
        public ImagingEnvironment() {
            this.temperatureUnitField = UnitsTemperature.C;
            this.airPressureUnitField = UnitsPressure.mbar;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("M", IsNullable=false)]
        public MapM[] Map {
            get {
                return this.mapField;
            }
            set {
                this.mapField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Temperature {
            get {
                return this.temperatureField;
            }
            set {
                this.temperatureField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TemperatureSpecified {
            get {
                return this.temperatureFieldSpecified;
            }
            set {
                this.temperatureFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(UnitsTemperature.C)]
        public UnitsTemperature TemperatureUnit {
            get {
                return this.temperatureUnitField;
            }
            set {
                this.temperatureUnitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float AirPressure {
            get {
                return this.airPressureField;
            }
            set {
                this.airPressureField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AirPressureSpecified {
            get {
                return this.airPressureFieldSpecified;
            }
            set {
                this.airPressureFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(UnitsPressure.mbar)]
        public UnitsPressure AirPressureUnit {
            get {
                return this.airPressureUnitField;
            }
            set {
                this.airPressureUnitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float Humidity {
            get {
                return this.humidityField;
            }
            set {
                this.humidityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HumiditySpecified {
            get {
                return this.humidityFieldSpecified;
            }
            set {
                this.humidityFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float CO2Percent {
            get {
                return this.cO2PercentField;
            }
            set {
                this.cO2PercentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CO2PercentSpecified {
            get {
                return this.cO2PercentFieldSpecified;
            }
            set {
                this.cO2PercentFieldSpecified = value;
            }
        }
    }
}
