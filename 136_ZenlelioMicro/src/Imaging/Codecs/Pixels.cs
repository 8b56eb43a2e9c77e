using System;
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable=false)]
    public class Pixels {
        
        private Channel[] channelField;
        
        private object[] itemsField;
        
        private Plane[] planeField;
        
        private string idField;
        
        private PixelsDimensionOrder dimensionOrderField;
        
        private PixelType typeField;
        
        private int significantBitsField;
        
        private bool significantBitsFieldSpecified;
        
        private bool interleavedField;
        
        private bool interleavedFieldSpecified;
        
        private bool bigEndianField;
        
        private bool bigEndianFieldSpecified;
        
        private int sizeXField;
        
        private int sizeYField;
        
        private int sizeZField;
        
        private int sizeCField;
        
        private int sizeTField;
        
        private float physicalSizeXField;
        
        private bool physicalSizeXFieldSpecified;
        
        private UnitsLength physicalSizeXUnitField;
        
        private float physicalSizeYField;
        
        private bool physicalSizeYFieldSpecified;
        
        private UnitsLength physicalSizeYUnitField;
        
        private float physicalSizeZField;
        
        private bool physicalSizeZFieldSpecified;
        
        private UnitsLength physicalSizeZUnitField;
        
        private float timeIncrementField;
        
        private bool timeIncrementFieldSpecified;
        
        private UnitsTime timeIncrementUnitField;
        
        public Pixels() {
            this.physicalSizeXUnitField = UnitsLength.µm;
            this.physicalSizeYUnitField = UnitsLength.µm;
            this.physicalSizeZUnitField = UnitsLength.µm;
            this.timeIncrementUnitField = UnitsTime.s;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Channel")]
        public Channel[] Channel {
            get {
                return this.channelField;
            }
            set {
                this.channelField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BinData", typeof(BinData))]
        [System.Xml.Serialization.XmlElementAttribute("MetadataOnly", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("TiffData", typeof(TiffData))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Plane")]
        public Plane[] Plane {
            get {
                return this.planeField;
            }
            set {
                this.planeField = value;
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
        public PixelsDimensionOrder DimensionOrder {
            get {
                return this.dimensionOrderField;
            }
            set {
                this.dimensionOrderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PixelType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SignificantBits {
            get {
                return this.significantBitsField;
            }
            set {
                this.significantBitsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SignificantBitsSpecified {
            get {
                return this.significantBitsFieldSpecified;
            }
            set {
                this.significantBitsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Interleaved {
            get {
                return this.interleavedField;
            }
            set {
                this.interleavedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InterleavedSpecified {
            get {
                return this.interleavedFieldSpecified;
            }
            set {
                this.interleavedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool BigEndian {
            get {
                return this.bigEndianField;
            }
            set {
                this.bigEndianField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BigEndianSpecified {
            get {
                return this.bigEndianFieldSpecified;
            }
            set {
                this.bigEndianFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SizeX {
            get {
                return this.sizeXField;
            }
            set {
                this.sizeXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SizeY {
            get {
                return this.sizeYField;
            }
            set {
                this.sizeYField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SizeZ {
            get {
                return this.sizeZField;
            }
            set {
                this.sizeZField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SizeC {
            get {
                return this.sizeCField;
            }
            set {
                this.sizeCField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SizeT {
            get {
                return this.sizeTField;
            }
            set {
                this.sizeTField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float PhysicalSizeX {
            get {
                return this.physicalSizeXField;
            }
            set {
                this.physicalSizeXField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PhysicalSizeXSpecified {
            get {
                return this.physicalSizeXFieldSpecified;
            }
            set {
                this.physicalSizeXFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(UnitsLength.µm)]
        public UnitsLength PhysicalSizeXUnit {
            get {
                return this.physicalSizeXUnitField;
            }
            set {
                this.physicalSizeXUnitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float PhysicalSizeY {
            get {
                return this.physicalSizeYField;
            }
            set {
                this.physicalSizeYField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PhysicalSizeYSpecified {
            get {
                return this.physicalSizeYFieldSpecified;
            }
            set {
                this.physicalSizeYFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(UnitsLength.µm)]
        public UnitsLength PhysicalSizeYUnit {
            get {
                return this.physicalSizeYUnitField;
            }
            set {
                this.physicalSizeYUnitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float PhysicalSizeZ {
            get {
                return this.physicalSizeZField;
            }
            set {
                this.physicalSizeZField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PhysicalSizeZSpecified {
            get {
                return this.physicalSizeZFieldSpecified;
            }
            set {
                this.physicalSizeZFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(UnitsLength.µm)]
        public UnitsLength PhysicalSizeZUnit {
            get {
                return this.physicalSizeZUnitField;
            }
            set {
                this.physicalSizeZUnitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public float TimeIncrement {
            get {
                return this.timeIncrementField;
            }
            set {
                this.timeIncrementField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeIncrementSpecified {
            get {
                return this.timeIncrementFieldSpecified;
            }
            set {
                this.timeIncrementFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(UnitsTime.s)]
        public UnitsTime TimeIncrementUnit {
            get {
                return this.timeIncrementUnitField;
            }
            set {
                this.timeIncrementUnitField = value;
            }
        }

        public Pixels(Pixels other)
        {
            channelField = other.channelField;
            itemsField = other.itemsField;
            planeField = other.planeField;
            idField = other.idField;
            dimensionOrderField = other.dimensionOrderField;
            typeField = other.typeField;
            significantBitsField = other.significantBitsField;
            significantBitsFieldSpecified = other.significantBitsFieldSpecified;
            interleavedField = other.interleavedField;
            interleavedFieldSpecified = other.interleavedFieldSpecified;
            bigEndianField = other.bigEndianField;
            bigEndianFieldSpecified = other.bigEndianFieldSpecified;
            sizeXField = other.sizeXField;
            sizeYField = other.sizeYField;
            sizeZField = other.sizeZField;
            sizeCField = other.sizeCField;
            sizeTField = other.sizeTField;
            physicalSizeXField = other.physicalSizeXField;
            physicalSizeXFieldSpecified = other.physicalSizeXFieldSpecified;
            physicalSizeXUnitField = other.physicalSizeXUnitField;
            physicalSizeYField = other.physicalSizeYField;
            physicalSizeYFieldSpecified = other.physicalSizeYFieldSpecified;
            physicalSizeYUnitField = other.physicalSizeYUnitField;
            physicalSizeZField = other.physicalSizeZField;
            physicalSizeZFieldSpecified = other.physicalSizeZFieldSpecified;
            physicalSizeZUnitField = other.physicalSizeZUnitField;
            timeIncrementField = other.timeIncrementField;
            timeIncrementFieldSpecified = other.timeIncrementFieldSpecified;
            timeIncrementUnitField = other.timeIncrementUnitField;
        }
    }
}
