using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging.Codecs {
    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot("Line", Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class ROIUnionShapeGroupLine : Shape {
        
        private float x1Field;
        
        private float y1Field;
        
        private float x2Field;
        
        private float y2Field;
        
        private Marker markerStartField;
        
        private bool markerStartFieldSpecified;
        
        private Marker markerEndField;
        
        private bool markerEndFieldSpecified;

        [XmlAttribute()]
        public float X1 {
            get {
                return this.x1Field;
            }
            set {
                this.x1Field = value;
            }
        }

        [XmlAttribute()]
        public float Y1 {
            get {
                return this.y1Field;
            }
            set {
                this.y1Field = value;
            }
        }

        [XmlAttribute()]
        public float X2 {
            get {
                return this.x2Field;
            }
            set {
                this.x2Field = value;
            }
        }

        [XmlAttribute()]
        public float Y2 {
            get {
                return this.y2Field;
            }
            set {
                this.y2Field = value;
            }
        }

        [XmlAttribute()]
        public Marker MarkerStart {
            get {
                return this.markerStartField;
            }
            set {
                this.markerStartField = value;
            }
        }

        [XmlIgnore()]
        public bool MarkerStartSpecified {
            get {
                return this.markerStartFieldSpecified;
            }
            set {
                this.markerStartFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public Marker MarkerEnd {
            get {
                return this.markerEndField;
            }
            set {
                this.markerEndField = value;
            }
        }

        [XmlIgnore()]
        public bool MarkerEndSpecified {
            get {
                return this.markerEndFieldSpecified;
            }
            set {
                this.markerEndFieldSpecified = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot("Mask", Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class ROIUnionShapeGroupMask : Shape {
        
        private BinData binDataField;
        
        private float xField;
        
        private float yField;
        
        private float widthField;
        
        private float heightField;

        public BinData BinData {
            get {
                return this.binDataField;
            }
            set {
                this.binDataField = value;
            }
        }

        [XmlAttribute()]
        public float X {
            get {
                return this.xField;
            }
            set {
                this.xField = value;
            }
        }

        [XmlAttribute()]
        public float Y {
            get {
                return this.yField;
            }
            set {
                this.yField = value;
            }
        }

        [XmlAttribute()]
        public float Width {
            get {
                return this.widthField;
            }
            set {
                this.widthField = value;
            }
        }

        [XmlAttribute()]
        public float Height {
            get {
                return this.heightField;
            }
            set {
                this.heightField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot("Point", Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class ROIUnionShapeGroupPoint : Shape {
        
        private float xField;
        
        private float yField;

        [XmlAttribute()]
        public float X {
            get {
                return this.xField;
            }
            set {
                this.xField = value;
            }
        }

        [XmlAttribute()]
        public float Y {
            get {
                return this.yField;
            }
            set {
                this.yField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot("Polygon", Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class ROIUnionShapeGroupPolygon : Shape {
        
        private string pointsField;

        [XmlAttribute()]
        public string Points {
            get {
                return this.pointsField;
            }
            set {
                this.pointsField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot("Polyline", Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class ROIUnionShapeGroupPolyline : Shape {
        
        private string pointsField;
        
        private Marker markerStartField;
        
        private bool markerStartFieldSpecified;
        
        private Marker markerEndField;
        
        private bool markerEndFieldSpecified;

        [XmlAttribute()]
        public string Points {
            get {
                return this.pointsField;
            }
            set {
                this.pointsField = value;
            }
        }

        [XmlAttribute()]
        public Marker MarkerStart {
            get {
                return this.markerStartField;
            }
            set {
                this.markerStartField = value;
            }
        }

        [XmlIgnore()]
        public bool MarkerStartSpecified {
            get {
                return this.markerStartFieldSpecified;
            }
            set {
                this.markerStartFieldSpecified = value;
            }
        }

        [XmlAttribute()]
        public Marker MarkerEnd {
            get {
                return this.markerEndField;
            }
            set {
                this.markerEndField = value;
            }
        }

        [XmlIgnore()]
        public bool MarkerEndSpecified {
            get {
                return this.markerEndFieldSpecified;
            }
            set {
                this.markerEndFieldSpecified = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot("Rectangle", Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class ROIUnionShapeGroupRectangle : Shape {
        
        private float xField;
        
        private float yField;
        
        private float widthField;
        
        private float heightField;

        [XmlAttribute()]
        public float X {
            get {
                return this.xField;
            }
            set {
                this.xField = value;
            }
        }

        [XmlAttribute()]
        public float Y {
            get {
                return this.yField;
            }
            set {
                this.yField = value;
            }
        }

        [XmlAttribute()]
        public float Width {
            get {
                return this.widthField;
            }
            set {
                this.widthField = value;
            }
        }

        [XmlAttribute()]
        public float Height {
            get {
                return this.heightField;
            }
            set {
                this.heightField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class Screen {
        
        private string descriptionField;
        
        private Reagent[] reagentField;
        
        private ScreenPlateRef[] plateRefField;
        
        private AnnotationRef[] annotationRefField;
        
        private string idField;
        
        private string nameField;
        
        private string protocolIdentifierField;
        
        private string protocolDescriptionField;
        
        private string reagentSetDescriptionField;
        
        private string reagentSetIdentifierField;
        
        private string typeField;

        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }

        [XmlElement("Reagent")]
        public Reagent[] Reagent {
            get {
                return this.reagentField;
            }
            set {
                this.reagentField = value;
            }
        }

        [XmlElement("PlateRef")]
        public ScreenPlateRef[] PlateRef {
            get {
                return this.plateRefField;
            }
            set {
                this.plateRefField = value;
            }
        }

        [XmlElement("AnnotationRef")]
        public AnnotationRef[] AnnotationRef {
            get {
                return this.annotationRefField;
            }
            set {
                this.annotationRefField = value;
            }
        }

        [XmlAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        [XmlAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [XmlAttribute()]
        public string ProtocolIdentifier {
            get {
                return this.protocolIdentifierField;
            }
            set {
                this.protocolIdentifierField = value;
            }
        }

        [XmlAttribute()]
        public string ProtocolDescription {
            get {
                return this.protocolDescriptionField;
            }
            set {
                this.protocolDescriptionField = value;
            }
        }

        [XmlAttribute()]
        public string ReagentSetDescription {
            get {
                return this.reagentSetDescriptionField;
            }
            set {
                this.reagentSetDescriptionField = value;
            }
        }

        [XmlAttribute()]
        public string ReagentSetIdentifier {
            get {
                return this.reagentSetIdentifierField;
            }
            set {
                this.reagentSetIdentifierField = value;
            }
        }

        [XmlAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class Reagent {
        
        private string descriptionField;
        
        private AnnotationRef[] annotationRefField;
        
        private string idField;
        
        private string nameField;
        
        private string reagentIdentifierField;

        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }

        [XmlElement("AnnotationRef")]
        public AnnotationRef[] AnnotationRef {
            get {
                return this.annotationRefField;
            }
            set {
                this.annotationRefField = value;
            }
        }

        [XmlAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        [XmlAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [XmlAttribute()]
        public string ReagentIdentifier {
            get {
                return this.reagentIdentifierField;
            }
            set {
                this.reagentIdentifierField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public class ScreenPlateRef : Reference {
        
        private string idField;

        [XmlAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class StructuredAnnotations {
        private Annotation[] itemsField;

        [XmlElement("BooleanAnnotation", typeof(BooleanAnnotation))]
        [XmlElement("CommentAnnotation", typeof(CommentAnnotation))]
        [XmlElement("DoubleAnnotation", typeof(DoubleAnnotation))]
        [XmlElement("FileAnnotation", typeof(FileAnnotation))]
        [XmlElement("ListAnnotation", typeof(ListAnnotation))]
        [XmlElement("LongAnnotation", typeof(LongAnnotation))]
        [XmlElement("MapAnnotation", typeof(MapAnnotation))]
        [XmlElement("TagAnnotation", typeof(TagAnnotation))]
        [XmlElement("TermAnnotation", typeof(TermAnnotation))]
        [XmlElement("TimestampAnnotation", typeof(TimestampAnnotation))]
        [XmlElement("XMLAnnotation", typeof(XMLAnnotation))]
        public Annotation[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class BooleanAnnotation : BasicAnnotation {
        
        private bool valueField;

        public bool Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class CommentAnnotation : TextAnnotation {
        
        private string valueField;

        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class DoubleAnnotation : NumericAnnotation {
        
        private double valueField;

        public double Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class FileAnnotation : TypeAnnotation {
        
        private BinaryFile binaryFileField;

        public BinaryFile BinaryFile {
            get {
                return this.binaryFileField;
            }
            set {
                this.binaryFileField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class BinaryFile {
        
        private object itemField;
        
        private string fileNameField;
        
        private long sizeField;
        
        private string mIMETypeField;

        [XmlElement("BinData", typeof(BinData))]
        [XmlElement("External", typeof(External))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }

        [XmlAttribute()]
        public string FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }

        [XmlAttribute()]
        public long Size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }

        [XmlAttribute()]
        public string MIMEType {
            get {
                return this.mIMETypeField;
            }
            set {
                this.mIMETypeField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class External {
        
        private string hrefField;
        
        private byte[] sHA1Field;
        
        private ExternalCompression compressionField;

        public External() {
            this.compressionField = ExternalCompression.none;
        }

        [XmlAttribute(DataType="anyURI")]
        public string href {
            get {
                return this.hrefField;
            }
            set {
                this.hrefField = value;
            }
        }

        [XmlAttribute(DataType="hexBinary")]
        public byte[] SHA1 {
            get {
                return this.sHA1Field;
            }
            set {
                this.sHA1Field = value;
            }
        }

        [XmlAttribute()]
        [DefaultValue(ExternalCompression.none)]
        public ExternalCompression Compression {
            get {
                return this.compressionField;
            }
            set {
                this.compressionField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class ListAnnotation : Annotation {
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class LongAnnotation : NumericAnnotation {
        
        private long valueField;

        public long Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class MapAnnotation : Annotation {
        
        private MapM[] valueField;

        [XmlArrayItem("M", IsNullable=false)]
        public MapM[] Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class TagAnnotation : TextAnnotation {
        
        private string valueField;

        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class TermAnnotation : BasicAnnotation {
        
        private string valueField;

        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class TimestampAnnotation : BasicAnnotation {
        
        private System.DateTime valueField;

        public System.DateTime Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class XMLAnnotation : TextAnnotation {
        
        private XMLAnnotationValue valueField;

        public XMLAnnotationValue Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public class XMLAnnotationValue {
        
        private System.Xml.XmlElement[] anyField;

        [XmlAnyElement()]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class ChannelRef : Reference {
        
        private string idField;

        [XmlAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }

    [Serializable()]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    [XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
    public class ProjectRef : Reference {
        
        private string idField;

        [XmlAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }

    public static class OmeUtils {

        public static void ManufacturerToOMEManufacturer(ManufacturerMetadata manufacturerMetadata, ManufacturerSpec omeManufacturer)
        {
            if(!String.IsNullOrEmpty(manufacturerMetadata.Manufacturer))
            {
                omeManufacturer.Manufacturer = manufacturerMetadata.Manufacturer;
            }

            if(!String.IsNullOrEmpty(manufacturerMetadata.Model))
            {
                omeManufacturer.Model = manufacturerMetadata.Model;
            }

            if(!string.IsNullOrEmpty(manufacturerMetadata.SerialNumber))
            {
                omeManufacturer.SerialNumber = manufacturerMetadata.SerialNumber;
            }

            if(!string.IsNullOrEmpty(manufacturerMetadata.LotNumber))
            {
                omeManufacturer.LotNumber = manufacturerMetadata.LotNumber;
            }
        }
    }
}
