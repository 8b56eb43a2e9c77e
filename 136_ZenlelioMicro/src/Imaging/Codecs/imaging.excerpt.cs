using System.Linq;

namespace Zenlelio.Micro.Imaging.Codecs;

// Class: InstrumentLightSourceGroupLaser
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
[System.Xml.Serialization.XmlRootAttribute("Laser", Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
public class InstrumentLightSourceGroupLaser : LightSource {
    // Fields
    private Pump pumpField;
    private InstrumentLightSourceGroupLaserType typeField;
    private bool typeFieldSpecified;
    private InstrumentLightSourceGroupLaserLaserMedium laserMediumField;
    private bool laserMediumFieldSpecified;
    private float wavelengthField;
    private bool wavelengthFieldSpecified;
    private UnitsLength wavelengthUnitField;
    private int frequencyMultiplicationField;
    private bool frequencyMultiplicationFieldSpecified;
    private bool tuneableField;
    private bool tuneableFieldSpecified;
    private InstrumentLightSourceGroupLaserPulse pulseField;
    private bool pulseFieldSpecified;
    private bool pockelCellField;
    private bool pockelCellFieldSpecified;
    private float repetitionRateField;
    private bool repetitionRateFieldSpecified;
    private UnitsFrequency repetitionRateUnitField;

    // Methods
    public InstrumentLightSourceGroupLaser() {
        this.wavelengthUnitField = UnitsLength.nm;
        this.repetitionRateUnitField = UnitsFrequency.Hz;
    }

    // Properties
    public Pump Pump {
        get { return this.pumpField; }
        set { this.pumpField = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public InstrumentLightSourceGroupLaserType Type {
        get { return this.typeField; }
        set { this.typeField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool TypeSpecified {
        get { return this.typeFieldSpecified; }
        set { this.typeFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public InstrumentLightSourceGroupLaserLaserMedium LaserMedium {
        get { return this.laserMediumField; }
        set { this.laserMediumField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LaserMediumSpecified {
        get { return this.laserMediumFieldSpecified; }
        set { this.laserMediumFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float Wavelength {
        get { return this.wavelengthField; }
        set { this.wavelengthField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool WavelengthSpecified {
        get { return this.wavelengthFieldSpecified; }
        set { this.wavelengthFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(UnitsLength.nm)]
    public UnitsLength WavelengthUnit {
        get { return this.wavelengthUnitField; }
        set { this.wavelengthUnitField = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int FrequencyMultiplication {
        get { return this.frequencyMultiplicationField; }
        set { this.frequencyMultiplicationField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool FrequencyMultiplicationSpecified {
        get { return this.frequencyMultiplicationFieldSpecified; }
        set { this.frequencyMultiplicationFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Tuneable {
        get { return this.tuneableField; }
        set { this.tuneableField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool TuneableSpecified {
        get { return this.tuneableFieldSpecified; }
        set { this.tuneableFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public InstrumentLightSourceGroupLaserPulse Pulse {
        get { return this.pulseField; }
        set { this.pulseField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PulseSpecified {
        get { return this.pulseFieldSpecified; }
        set { this.pulseFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool PockelCell {
        get { return this.pockelCellField; }
        set { this.pockelCellField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool PockelCellSpecified {
        get { return this.pockelCellFieldSpecified; }
        set { this.pockelCellFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float RepetitionRate {
        get { return this.repetitionRateField; }
        set { this.repetitionRateField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool RepetitionRateSpecified {
        get { return this.repetitionRateFieldSpecified; }
        set { this.repetitionRateFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(UnitsFrequency.Hz)]
    public UnitsFrequency RepetitionRateUnit {
        get { return this.repetitionRateUnitField; }
        set { this.repetitionRateUnitField = value; }
    }
}

// Class: Pump
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
public class Pump : Reference {
    // Fields
    private string idField;

    // Properties
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ID {
        get { return this.idField; }
        set { this.idField = value; }
    }
}

// Class: InstrumentLightSourceGroupLightEmittingDiode
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
[System.Xml.Serialization.XmlRootAttribute("LightEmittingDiode", Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
public class InstrumentLightSourceGroupLightEmittingDiode : LightSource {
}

// Class: Detector
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
public class Detector : ManufacturerSpec {
    // Fields
    private AnnotationRef[] annotationRefField;
    private float gainField;
    private bool gainFieldSpecified;
    private float voltageField;
    private bool voltageFieldSpecified;
    private UnitsElectricPotential voltageUnitField;
    private float offsetField;
    private bool offsetFieldSpecified;
    private float zoomField;
    private bool zoomFieldSpecified;
    private float amplificationGainField;
    private bool amplificationGainFieldSpecified;
    private string idField;
    private DetectorType typeField;
    private bool typeFieldSpecified;

    // Methods
    public Detector() {
        this.voltageUnitField = UnitsElectricPotential.V;
    }

    // Properties
    [System.Xml.Serialization.XmlElementAttribute("AnnotationRef")]
    public AnnotationRef[] AnnotationRef {
        get { return this.annotationRefField; }
        set { this.annotationRefField = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float Gain {
        get { return this.gainField; }
        set { this.gainField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool GainSpecified {
        get { return this.gainFieldSpecified; }
        set { this.gainFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float Voltage {
        get { return this.voltageField; }
        set { this.voltageField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool VoltageSpecified {
        get { return this.voltageFieldSpecified; }
        set { this.voltageFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(UnitsElectricPotential.V)]
    public UnitsElectricPotential VoltageUnit {
        get { return this.voltageUnitField; }
        set { this.voltageUnitField = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float Offset {
        get { return this.offsetField; }
        set { this.offsetField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool OffsetSpecified {
        get { return this.offsetFieldSpecified; }
        set { this.offsetFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float Zoom {
        get { return this.zoomField; }
        set { this.zoomField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ZoomSpecified {
        get { return this.zoomFieldSpecified; }
        set { this.zoomFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float AmplificationGain {
        get { return this.amplificationGainField; }
        set { this.amplificationGainField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool AmplificationGainSpecified {
        get { return this.amplificationGainFieldSpecified; }
        set { this.amplificationGainFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ID {
        get { return this.idField; }
        set { this.idField = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public DetectorType Type {
        get { return this.typeField; }
        set { this.typeField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool TypeSpecified {
        get { return this.typeFieldSpecified; }
        set { this.typeFieldSpecified = value; }
    }

    // Methods
    public void SetFromMetadata(Zenlelio.Micro.Metadata.InstrumentDetectorMetadata instrumentDetectorMetadata, string id) {
        this.ID = id;

        if (!double.IsNaN(instrumentDetectorMetadata.Gain)) {
            this.Gain = (float)instrumentDetectorMetadata.Gain;
            this.GainSpecified = true;
        }

        if (!double.IsNaN(instrumentDetectorMetadata.Voltage)) {
            this.Voltage = (float)instrumentDetectorMetadata.Voltage;
            this.VoltageSpecified = true;
        }

        if (!double.IsNaN(instrumentDetectorMetadata.Offset)) {
            this.Offset = (float)instrumentDetectorMetadata.Offset;
            this.OffsetSpecified = true;
        }

        if (!double.IsNaN(instrumentDetectorMetadata.Zoom.Width)) {
            this.Zoom = (float)instrumentDetectorMetadata.Zoom.Width;
            this.ZoomSpecified = true;
        }

        if (!double.IsNaN(instrumentDetectorMetadata.AmplificationGain)) {
            this.AmplificationGain = (float)instrumentDetectorMetadata.AmplificationGain;
            this.AmplificationGainSpecified = true;
        }

        string detType = instrumentDetectorMetadata.Type;

        if (!string.IsNullOrEmpty(detType)) {
            this.SetType(detType);
        }

        if (instrumentDetectorMetadata.HasManufacturerMetadata)
            OmeUtils.ManufacturerToOMEManufacturer(instrumentDetectorMetadata.Manufacturer, this);

        if (string.IsNullOrEmpty(this.Model))
            this.Model = instrumentDetectorMetadata.Name;
    }

    public bool SetType(string type) {
        switch (type) {
            case "CCD":
                this.Type = DetectorType.CCD;
                this.TypeSpecified = true;
                return true;

            case "IntensifiedCCD":
                this.Type = DetectorType.IntensifiedCCD;
                this.TypeSpecified = true;
                return true;

            case "AnalogVideo":
                this.Type = DetectorType.AnalogVideo;
                this.TypeSpecified = true;
                return true;

            case "PMT":
                this.Type = DetectorType.PMT;
                this.TypeSpecified = true;
                return true;

            case "GaAsP":
            case "Airyscan":
            case "Photodiode":
                this.Type = DetectorType.Photodiode;
                this.TypeSpecified = true;
                return true;

            case "Spectroscopy":
                this.Type = DetectorType.Spectroscopy;
                this.TypeSpecified = true;
                return true;

            case "LifetimeImaging":
                this.Type = DetectorType.LifetimeImaging;
                this.TypeSpecified = true;
                return true;

            case "CorrelationSpectroscopy":
                this.Type = DetectorType.CorrelationSpectroscopy;
                this.TypeSpecified = true;
                return true;

            case "FTIR":
                this.Type = DetectorType.FTIR;
                this.TypeSpecified = true;
                return true;

            case "EMCCD":
                this.Type = DetectorType.EMCCD;
                this.TypeSpecified = true;
                return true;

            case "APD":
                this.Type = DetectorType.APD;
                this.TypeSpecified = true;
                return true;

            case "CMOS":
                this.Type = DetectorType.CMOS;
                this.TypeSpecified = true;
                return true;

            case "EBCCD":
                this.Type = DetectorType.EBCCD;
                this.TypeSpecified = true;
                return true;

            case "Other":
                this.Type = DetectorType.Other;
                this.TypeSpecified = true;
                return true;

            default:
                return false;
        }
    }
}

// Class: Objective
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
public class Objective : ManufacturerSpec {
    // Fields
    private AnnotationRef[] annotationRefField;
    private string idField;
    private ObjectiveCorrection correctionField;
    private bool correctionFieldSpecified;
    private ObjectiveImmersion immersionField;
    private bool immersionFieldSpecified;
    private float lensNAField;
    private bool lensNAFieldSpecified;
    private float nominalMagnificationField;
    private bool nominalMagnificationFieldSpecified;
    private float calibratedMagnificationField;
    private bool calibratedMagnificationFieldSpecified;
    private float workingDistanceField;
    private bool workingDistanceFieldSpecified;
    private UnitsLength workingDistanceUnitField;
    private bool irisField;
    private bool irisFieldSpecified;

    // Methods
    public Objective() {
        this.workingDistanceUnitField = UnitsLength.µm;
    }

    // Properties
    [System.Xml.Serialization.XmlElementAttribute("AnnotationRef")]
    public AnnotationRef[] AnnotationRef {
        get { return this.annotationRefField; }
        set { this.annotationRefField = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ID {
        get { return this.idField; }
        set { this.idField = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public ObjectiveCorrection Correction {
        get { return this.correctionField; }
        set { this.correctionField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CorrectionSpecified {
        get { return this.correctionFieldSpecified; }
        set { this.correctionFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public ObjectiveImmersion Immersion {
        get { return this.immersionField; }
        set { this.immersionField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ImmersionSpecified {
        get { return this.immersionFieldSpecified; }
        set { this.immersionFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float LensNA {
        get { return this.lensNAField; }
        set { this.lensNAField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool LensNASpecified {
        get { return this.lensNAFieldSpecified; }
        set { this.lensNAFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float NominalMagnification {
        get { return this.nominalMagnificationField; }
        set { this.nominalMagnificationField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool NominalMagnificationSpecified {
        get { return this.nominalMagnificationFieldSpecified; }
        set { this.nominalMagnificationFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float CalibratedMagnification {
        get { return this.calibratedMagnificationField; }
        set { this.calibratedMagnificationField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool CalibratedMagnificationSpecified {
        get { return this.calibratedMagnificationFieldSpecified; }
        set { this.calibratedMagnificationFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float WorkingDistance {
        get { return this.workingDistanceField; }
        set { this.workingDistanceField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool WorkingDistanceSpecified {
        get { return this.workingDistanceFieldSpecified; }
        set { this.workingDistanceFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    [System.ComponentModel.DefaultValueAttribute(UnitsLength.µm)]
    public UnitsLength WorkingDistanceUnit {
        get { return this.workingDistanceUnitField; }
        set { this.workingDistanceUnitField = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Iris {
        get { return this.irisField; }
        set { this.irisField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool IrisSpecified {
        get { return this.irisFieldSpecified; }
        set { this.irisFieldSpecified = value; }
    }

    // Methods
    public void SetFromMetadata(Zenlelio.Micro.Metadata.InstrumentObjectiveMetadata instrumentObjectiveMetadata, string id) {
        this.ID = id;
        
        string correction = instrumentObjectiveMetadata.Correction;

        switch (correction) {
            case "UV":
                this.Correction = ObjectiveCorrection.UV;
                this.CorrectionSpecified = true;
                break;

            case "PlanApo":
                this.Correction = ObjectiveCorrection.PlanApo;
                this.CorrectionSpecified = true;
                break;

            case "PlanFluor":
                this.Correction = ObjectiveCorrection.PlanFluor;
                this.CorrectionSpecified = true;
                break;

            case "SuperFluor":
                this.Correction = ObjectiveCorrection.SuperFluor;
                this.CorrectionSpecified = true;
                break;

            case "VioletCorrected":
                this.Correction = ObjectiveCorrection.VioletCorrected;
                this.CorrectionSpecified = true;
                break;

            case "Achro":
                this.Correction = ObjectiveCorrection.Achro;
                this.CorrectionSpecified = true;
                break;

            case "Achromat":
                this.Correction = ObjectiveCorrection.Achromat;
                this.CorrectionSpecified = true;
                break;

            case "Fluor":
                this.Correction = ObjectiveCorrection.Fluor;
                this.CorrectionSpecified = true;
                break;

            case "Fl":
                this.Correction = ObjectiveCorrection.Fl;
                this.CorrectionSpecified = true;
                break;

            case "Fluar":
                this.Correction = ObjectiveCorrection.Fluar;
                this.CorrectionSpecified = true;
                break;

            case "Neofluar":
                this.Correction = ObjectiveCorrection.Neofluar;
                this.CorrectionSpecified = true;
                break;

            case "Fluotar":
                this.Correction = ObjectiveCorrection.Fluotar;
                this.CorrectionSpecified = true;
                break;

            case "Apo":
                this.Correction = ObjectiveCorrection.Apo;
                this.CorrectionSpecified = true;
                break;

            case "PlanNeofluar":
                this.Correction = ObjectiveCorrection.PlanNeofluar;
                this.CorrectionSpecified = true;
                break;

            case "Other":
                this.Correction = ObjectiveCorrection.Other;
                this.CorrectionSpecified = true;
                break;
        }

        string immersion = instrumentObjectiveMetadata.Immersion;

        switch (immersion) {
            case "Oil":
                this.Immersion = ObjectiveImmersion.Oil;
                this.ImmersionSpecified = true;
                break;

            case "Water":
                this.Immersion = ObjectiveImmersion.Water;
                this.ImmersionSpecified = true;
                break;

            case "WaterDipping":
                this.Immersion = ObjectiveImmersion.WaterDipping;
                this.ImmersionSpecified = true;
                break;

            case "Air":
                this.Immersion = ObjectiveImmersion.Air;
                this.ImmersionSpecified = true;
                break;

            case "Multi":
                this.Immersion = ObjectiveImmersion.Multi;
                this.ImmersionSpecified = true;
                break;

            case "Glycerol":
                this.Immersion = ObjectiveImmersion.Glycerol;
                this.ImmersionSpecified = true;
                break;

            case "Other":
                this.Immersion = ObjectiveImmersion.Other;
                this.ImmersionSpecified = true;
                break;
        }

        if (!double.IsNaN(instrumentObjectiveMetadata.LensNA)) {
            this.LensNA = (float)instrumentObjectiveMetadata.LensNA;
            this.LensNASpecified = true;
        }

        if (!double.IsNaN(instrumentObjectiveMetadata.NominalMagnification)) {
            this.NominalMagnification = (int)(instrumentObjectiveMetadata.NominalMagnification + 0.5);
            this.NominalMagnificationSpecified = true;
        }

        if (!double.IsNaN(instrumentObjectiveMetadata.CalibratedMagnification)) {
            this.CalibratedMagnification = (float)instrumentObjectiveMetadata.CalibratedMagnification;
            this.CalibratedMagnificationSpecified = true;
        }

        if (!double.IsNaN(instrumentObjectiveMetadata.WorkingDistance)) {
            this.WorkingDistance = (float)instrumentObjectiveMetadata.WorkingDistance;
            this.WorkingDistanceSpecified = true;
        }

        if (instrumentObjectiveMetadata.HasIris) {
            this.Iris = instrumentObjectiveMetadata.Iris;
            this.IrisSpecified = true;
        }

        if (instrumentObjectiveMetadata.HasManufacturerMetadata)
            OmeUtils.ManufacturerToOMEManufacturer(instrumentObjectiveMetadata.Manufacturer, this);

        if (string.IsNullOrEmpty(this.Model)) {
            string model = instrumentObjectiveMetadata.Name;

            if (!string.IsNullOrEmpty(model))
                this.Model = model;
        }
    }
}

// Class: FilterSet
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
public class FilterSet : ManufacturerSpec {
    // Fields
    private FilterRef[] excitationFilterRefField;
    private DichroicRef dichroicRefField;
    private FilterRef[] emissionFilterRefField;
    private string idField;

    // Properties
    [System.Xml.Serialization.XmlElementAttribute("ExcitationFilterRef")]
    public FilterRef[] ExcitationFilterRef {
        get { return this.excitationFilterRefField; }
        set { this.excitationFilterRefField = value; }
    }

    public DichroicRef DichroicRef {
        get { return this.dichroicRefField; }
        set { this.dichroicRefField = value; }
    }

    [System.Xml.Serialization.XmlElementAttribute("EmissionFilterRef")]
    public FilterRef[] EmissionFilterRef {
        get { return this.emissionFilterRefField; }
        set { this.emissionFilterRefField = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ID {
        get { return this.idField; }
        set { this.idField = value; }
    }

    // Methods
    public void SetFromMetadata(Zenlelio.Micro.Metadata.InstrumentFilterSetMetadata instrumentFilterSetMetadata, string id, System.Func<string, string> convertDichroicRef, System.Func<string, string> convertFilterRef) {
        this.ID = id;

        if (instrumentFilterSetMetadata.HasDichroicRef && convertDichroicRef is not null) {
            string dichroicRefId = instrumentFilterSetMetadata.DichroicRef.Id;
            string newDichroicRefId = convertDichroicRef(dichroicRefId);
            if (!string.IsNullOrEmpty(newDichroicRefId)) {
                DichroicRef newDichroicRef = new DichroicRef() { ID = newDichroicRefId };
                this.DichroicRef = newDichroicRef;
            }
        }

        if (instrumentFilterSetMetadata.HasEmissionFilterReferences && convertFilterRef is not null) {
            var emissionFilters = instrumentFilterSetMetadata.EmissionFilterReferences;
            var emissionFilterRef = ConvertFilterReferences(emissionFilters, convertFilterRef);
            if (emissionFilterRef is not null && emissionFilterRef.Count > 0)
                this.EmissionFilterRef = emissionFilterRef.ToArray();
        }

        if (instrumentFilterSetMetadata.HasExcitationFilterReferences && convertFilterRef is not null) {
            var excitationFilters = instrumentFilterSetMetadata.ExcitationFilterReferences;
            var excitationFilterRef = ConvertFilterReferences(excitationFilters, convertFilterRef);
            if (excitationFilterRef is not null && excitationFilterRef.Count > 0)
                this.ExcitationFilterRef = excitationFilterRef.ToArray();
        }

        if (instrumentFilterSetMetadata.HasManufacturerMetadata)
            OmeUtils.ManufacturerToOMEManufacturer(instrumentFilterSetMetadata.Manufacturer, this);
    }

    /**
      * Converts Metadata.ObjectReferenceCollection to a collection of OME.FilterRef using the given filter conversion function
      * @returns A non-empty list of FilterRefs or null if no references are valid
      **/
    private static System.Collections.Generic.IList<FilterRef> ConvertFilterReferences(Zenlelio.Micro.Metadata.ObjectReferenceCollection referenceCollection, System.Func<string, string> convertFilterRef) {
        System.Collections.Generic.IList<FilterRef> result = new System.Collections.Generic.List<FilterRef>(referenceCollection.Count);
        foreach (Zenlelio.Micro.Metadata.ObjectReference filterRef in referenceCollection) {
            string filterRefId = filterRef.Id;
            string newFilterRefId = convertFilterRef(filterRefId);
            if (!string.IsNullOrEmpty(newFilterRefId)) {
                FilterRef newFilterRef = new FilterRef() { ID = newFilterRefId };
                result.Add(newFilterRef);
            }
        }
        if (result.Count > 0)
            return result;
        return null;
    }
}

// Class: Filter
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.openmicroscopy.org/Schemas/OME/2016-06", IsNullable=false)]
public class Filter : ManufacturerSpec {
    // Fields
    private TransmittanceRange transmittanceRangeField;
    private AnnotationRef[] annotationRefField;
    private FilterType typeField;
    private bool typeFieldSpecified;
    private string filterWheelField;
    private string idField;

    // Properties
    public TransmittanceRange TransmittanceRange {
        get { return this.transmittanceRangeField; }
        set { this.transmittanceRangeField = value; }
    }

    [System.Xml.Serialization.XmlElementAttribute("AnnotationRef")]
    public AnnotationRef[] AnnotationRef {
        get { return this.annotationRefField; }
        set { this.annotationRefField = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public FilterType Type {
        get { return this.typeField; }
        set { this.typeField = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool TypeSpecified {
        get { return this.typeFieldSpecified; }
        set { this.typeFieldSpecified = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string FilterWheel {
        get { return this.filterWheelField; }
        set { this.filterWheelField = value; }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ID {
        get { return this.idField; }
        set { this.idField = value; }
    }

    // Methods
    public void SetFromMetadata(Zenlelio.Micro.Metadata.InstrumentFilterMetadata instrumentFilterMetadata, string id) {
        this.ID = id;

        if (instrumentFilterMetadata.HasType && !string.IsNullOrEmpty(instrumentFilterMetadata.Type)) {
            this.SetType(instrumentFilterMetadata.Type);
        }
        
        if (instrumentFilterMetadata.HasFilterWheel && !string.IsNullOrEmpty(instrumentFilterMetadata.FilterWheel)) {
            this.FilterWheel = instrumentFilterMetadata.FilterWheel;
        }

        if (instrumentFilterMetadata.HasTransmittanceRange) {
            TransmittanceRange transmission = new TransmittanceRange();
            transmission.SetFromMetadata(instrumentFilterMetadata.TransmittanceRange);
            this.TransmittanceRange = transmission;
        }

        if (instrumentFilterMetadata.HasManufacturerMetadata)
            OmeUtils.ManufacturerToOMEManufacturer(instrumentFilterMetadata.Manufacturer, this);
    }

    public bool SetType(string type) {
        switch (type) {
            case "Dichroic":
                this.Type = FilterType.Dichroic;
                this.TypeSpecified = true;
                return true;
            case "LongPass":
                this.Type = FilterType.LongPass;
                this.TypeSpecified = true;
                return true;
            case "ShortPass":
                this.Type = FilterType.ShortPass;
                this.TypeSpecified = true;
                return true;
            case "BandPass":
                this.Type = FilterType.BandPass;
                this.TypeSpecified = true;
                return true;
            case "MultiPass":
                this.Type = FilterType.MultiPass;
                this.TypeSpecified = true;
                return true;
            case "NeutralDensity":
                this.Type = FilterType.NeutralDensity;
                this.TypeSpecified = true;
                return true;
            case "Other":
                this.Type = FilterType.Other;
                this.TypeSpecified = true;
                return true;
            default:
                return false;
        }
    }
}
