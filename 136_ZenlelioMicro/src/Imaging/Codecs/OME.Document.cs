using System;
using System.CodeDom.Compiler;
using System.Xml;
using System.Xml.Serialization;

namespace Zenlelio.Micro.Imaging.Codecs
{
    internal enum OmePixelsDimensionOrder
    {
        XYZCT,
        XYZTC,
        XYCTZ,
        XYCZT,
        XYTCZ,
        XYTZC,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum PixelsDimensionOrder
    {
        XYZCT,
        XYZTC,
        XYCTZ,
        XYCZT,
        XYTCZ,
        XYTZC,
    }

    internal enum OMEDetectorSettingsBinning
    {
        Item1x1 = 0,
        Item2x2 = 1,
        Item4x4 = 2,
        Item8x8 = 3,
        Other = 4,
    }

    internal enum OmeSchemaVersion
    {
        Schema201606,
        Schema201106,
        Schema201006,
        Schema200809,
        SchemaUnknown,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum ChannelAcquisitionMode
    {
        WideField = 0,
        LaserScanningConfocalMicroscopy = 1,
        SpinningDiskConfocal = 2,
        SlitScanConfocal = 3,
        MultiPhotonMicroscopy = 4,
        StructuredIllumination = 5,
        SingleMoleculeImaging = 6,
        TotalInternalReflection = 7,
        FluorescenceLifetime = 8,
        SpectralImaging = 9,
        FluorescenceCorrelationSpectroscopy = 10,
        NearFieldScanningOpticalMicroscopy = 11,
        SecondHarmonicGenerationImaging = 12,
        PALM = 13,
        STORM = 14,
        STED = 15,
        TIRF = 16,
        FSM = 17,
        LCM = 18,
        Other = 19,
        BrightField = 20,
        SweptFieldConfocal = 21,
        SPIM = 22,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum ChannelContrastMethod
    {
        Brightfield = 0,
        Phase = 1,
        DIC = 2,
        HoffmanModulation = 3,
        ObliqueIllumination = 4,
        PolarizedLight = 5,
        Darkfield = 6,
        Fluorescence = 7,
        Other = 8,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum ChannelIlluminationType
    {
        Transmitted = 0,
        Epifluorescence = 1,
        Oblique = 2,
        NonLinear = 3,
        Other = 4,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum ObjectiveSettingsMedium
    {
        Air = 0,
        Oil = 1,
        Water = 2,
        Glycerol = 3,
        Other = 4,
    }

    internal enum OmeChannelAcquisitionMode : int
    {
        WideField = 0,
        LaserScanningConfocalMicroscopy = 1,
        SpinningDiskConfocal = 2,
        SlitScanConfocal = 3,
        MultiPhotonMicroscopy = 4,
        StructuredIllumination = 5,
        SingleMoleculeImaging = 6,
        TotalInternalReflection = 7,
        FluorescenceLifetime = 8,
        SpectralImaging = 9,
        FluorescenceCorrelationSpectroscopy = 10,
        NearFieldScanningOpticalMicroscopy = 11,
        SecondHarmonicGenerationImaging = 12,
        PALM = 13,
        STORM = 14,
        STED = 15,
        TIRF = 16,
        FSM = 17,
        LCM = 18,
        Other = 19,
    }

    internal enum OmeChannelContrastMethod : int
    {
        Brightfield = 0,
        Phase = 1,
        DIC = 2,
        HoffmanModulation = 3,
        ObliqueIllumination = 4,
        PolarizedLight = 5,
        Darkfield = 6,
        Fluorescence = 7,
        Other = 8,
    }

    internal enum OmeChannelIlluminationType : int
    {
        Transmitted = 0,
        Epifluorescence = 1,
        Oblique = 2,
        NonLinear = 3,
        Other = 4,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum BinDataCompression
    {
        zlib,
        bzip2,
        none,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum InstrumentLightSourceGroupArcType
    {
        Hg,
        Xe,
        HgXe,
        Other,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum InstrumentLightSourceGroupFilamentType
    {
        Incandescent,
        Halogen,
        Other,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum InstrumentLightSourceGroupLaserLaserMedium
    {
        Cu,
        Ag,
        ArFl,
        ArCl,
        KrFl,
        KrCl,
        XeFl,
        XeCl,
        XeBr,
        N,
        Ar,
        Kr,
        Xe,
        HeNe,
        HeCd,
        CO,
        CO2,
        H2O,
        HFl,
        NdGlass,
        NdYAG,
        ErGlass,
        ErYAG,
        HoYLF,
        HoYAG,
        Ruby,
        TiSapphire,
        Alexandrite,
        Rhodamine6G,
        CoumarinC30,
        GaAs,
        GaAlAs,
        EMinus,
        Other,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum InstrumentLightSourceGroupLaserPulse
    {
        CW,
        Single,
        QSwitched,
        Repetitive,
        ModeLocked,
        Other,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum InstrumentLightSourceGroupLaserType
    {
        Excimer,
        Gas,
        MetalVapor,
        SolidState,
        Dye,
        Semiconductor,
        FreeElectron,
        Other,
    }

    internal enum OmePixelType
    {
        int8 = 0,
        int16 = 1,
        int32 = 2,
        uint8 = 3,
        uint16 = 4,
        uint32 = 5,
        @float = 6,
        bit = 7,
        @double = 8,
        complex = 9,
        doublecomplex = 10,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum Marker
    {
        Arrow,
    }

    [Serializable]
    [Flags]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum MicrobeamManipulationType
    {
        FRAP = 1,
        FLIP = 2,
        InverseFRAP = 4,
        Photoablation = 8,
        Photoactivation = 16,
        Uncaging = 32,
        OpticalTrapping = 64,
        Other = 128,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum MicroscopeType
    {
        Upright = 0,
        Inverted = 1,
        Dissection = 2,
        Electrophysiology = 3,
        Other = 4,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum Binning : int
    {
        [System.Xml.Serialization.XmlEnum("1x1")]
        Item1x1,

        [System.Xml.Serialization.XmlEnum("2x2")]
        Item2x2,

        [System.Xml.Serialization.XmlEnum("4x4")]
        Item4x4,

        [System.Xml.Serialization.XmlEnum("8x8")]
        Item8x8,
        Other,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum DetectorType
    {
        CCD = 0,
        IntensifiedCCD = 1,
        AnalogVideo = 2,
        PMT = 3,
        Photodiode = 4,
        Spectroscopy = 5,
        LifetimeImaging = 6,
        CorrelationSpectroscopy = 7,
        FTIR = 8,
        EMCCD = 9,
        APD = 10,
        CMOS = 11,
        EBCCD = 12,
        Other = 13,
    }

    [Serializable]
    [Flags]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum ExperimentType
    {
        FP = 1,
        FRET = 2,
        TimeLapse = 4,
        FourDPlus = 8,
        Screen = 16,
        Immunocytochemistry = 32,
        Immunofluorescence = 64,
        FISH = 128,
        Electrophysiology = 256,
        IonImaging = 512,
        Colocalization = 1024,
        PGIDocumentation = 2048,
        FluorescenceLifetime = 4096,
        SpectralImaging = 8192,
        Photobleaching = 16384,
        SPIM = 32768,
        Other = 65536,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum ExternalCompression
    {
        zlib,
        bzip2,
        none,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum FilterType
    {
        Dichroic = 0,
        LongPass = 1,
        ShortPass = 2,
        BandPass = 3,
        MultiPass = 4,
        NeutralDensity = 5,
        Tuneable = 6,
        Other = 7,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum NamingConvention
    {
        letter,
        number,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum ObjectiveCorrection
    {
        UV = 0,
        PlanApo = 1,
        PlanFluor = 2,
        SuperFluor = 3,
        VioletCorrected = 4,
        Achro = 5,
        Achromat = 6,
        Fluor = 7,
        Fl = 8,
        Fluar = 9,
        Neofluar = 10,
        Fluotar = 11,
        Apo = 12,
        PlanNeofluar = 13,
        Other = 14,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum ObjectiveImmersion
    {
        Oil = 0,
        Water = 1,
        WaterDipping = 2,
        Air = 3,
        Multi = 4,
        Glycerol = 5,
        Other = 6,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum PixelType
    {
        int8,
        int16,
        int32,
        uint8,
        uint16,
        uint32,
        @float,
        @double,
        complex,

        [XmlEnum(Name = "double-complex")]
        doublecomplex,
        bit
    }

    #region Units definition

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum UnitsElectricPotential
    {
        YV,
        ZV,
        EV,
        PV,
        TV,
        GV,
        MV,
        kV,
        hV,
        daV,
        V,
        dV,
        cV,
        mV,
        µV,
        nV,
        pV,
        fV,
        aV,
        zV,
        yV,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum UnitsFrequency
    {
        YHz,
        ZHz,
        EHz,
        PHz,
        THz,
        GHz,
        MHz,
        kHz,
        hHz,
        daHz,
        Hz,
        dHz,
        cHz,
        mHz,
        µHz,
        nHz,
        pHz,
        fHz,
        aHz,
        zHz,
        yHz,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum UnitsLength
    {
        Ym,
        Zm,
        Em,
        Pm,
        Tm,
        Gm,
        Mm,
        km,
        hm,
        dam,
        m,
        dm,
        cm,
        mm,
        µm,
        nm,
        pm,
        fm,
        am,
        zm,
        ym,
        Å,
        thou,
        li,
        @in,
        ft,
        yd,
        mi,
        ua,
        ly,
        pc,
        pt,
        pixel,

        [XmlEnum(Name = "reference frame")]
        referenceframe,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum UnitsPower
    {
        YW,
        ZW,
        EW,
        PW,
        TW,
        GW,
        MW,
        kW,
        hW,
        daW,
        W,
        dW,
        cW,
        mW,
        µW,
        nW,
        pW,
        fW,
        aW,
        zW,
        yW,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum UnitsPressure
    {
        YPa,
        ZPa,
        EPa,
        PPa,
        TPa,
        GPa,
        MPa,
        kPa,
        hPa,
        daPa,
        Pa,
        dPa,
        cPa,
        mPa,
        µPa,
        nPa,
        pPa,
        fPa,
        aPa,
        zPa,
        yPa,
        bar,
        Mbar,
        kbar,
        dbar,
        cbar,
        mbar,
        atm,
        psi,
        Torr,
        mTorr,

        [XmlEnum(Name = "mm Hg")]
        mmHg,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum UnitsTemperature
    {
        [XmlEnum(Name = "°C")] C,
        [XmlEnum(Name = "°F")] F,
        K,
        [XmlEnum(Name = "°R")] R,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum UnitsTime
    {
        Ys,
        Zs,
        Es,
        Ps,
        Ts,
        Gs,
        Ms,
        ks,
        hs,
        das,
        s,
        ds,
        cs,
        ms,
        µs,
        ns,
        ps,
        fs,
        @as,
        zs,
        ys,
        min,
        h,
        d,
    }
    #endregion Units definition

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum ShapeFillRule
    {
        EvenOdd,

        NonZero,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum ShapeFontFamily
    {
        serif,

        [System.Xml.Serialization.XmlEnum("sans-serif")]
        sansserif,
        cursive,
        fantasy,
        monospace,
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true, Namespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06")]
    public enum ShapeFontStyle
    {
        Bold,
        BoldItalic,
        Italic,
        Normal,
    }
}
