using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;
using Rect = System.Windows.Rect;
using Point = System.Windows.Point;

namespace Zenlelio.Micro.Imaging.Codecs;

/// <summary>
/// 保存了FIBICS文件中的'Fibics'节点中的数据。
/// </summary>
internal sealed class FibicsImageInfo : MetadataStore
{
    public const int TransparentPixel = 0;

    public FibicsImageInfo()
    {
        imageDate = new DateTime(0);
        appName = string.Empty;

        dwell = 0.0;
        lineAverage = 0;
        scanRotation = 0.0;

        stageBias.Initialize();

        machine = string.Empty;
        beam = string.Empty;
        aperture = string.Empty;
        beamInfo = new Dictionary<string, string>();

        detector = string.Empty;
        detectorInfo = new Dictionary<string, string>();

        contrast = 0.0;
        brightness = 0.0;

        focus = 0.0;
        stigX = 0.0;
        stigY = 0.0;

        scanInfo = new Dictionary<string, string>();

        supportsTransparency = true;

        systemInfo = new Dictionary<string, string>();
        transparentPixelValue = TransparentPixel;
        scaleCorrection = 1.0;

        imageCorrections.Initialize();
        fibicsXml = string.Empty;
    }

    #region Public Methods

    /// <summary>
    /// Load Fibics node from xml file.
    /// </summary>
    public bool LoadFromFibicsXmlNode(XmlNode fibicsXml)
    {
        // Only an element named exactly "Fibics" is accepted; anything else leaves the current
        // values untouched.
        if (fibicsXml == null || !fibicsXml.Name.Equals("Fibics"))
            return false;

        LoadFromXml(fibicsXml);
        // The raw XML is kept so it can be saved and re-parsed later by cloning and loading.
        this.fibicsXml = fibicsXml.OuterXml;
        return true;
    }

    /// <summary>
    /// Clone a FibicsImageInfo object.
    /// </summary>
    public FibicsImageInfo Clone()
    {
        FibicsImageInfo info = new FibicsImageInfo();

        AddClonedItems(info);

        return info;
    }
    #endregion

    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);

        if (store is FibicsImageInfo fibicsImageInfo)
        {
            // This copies the raw XML from this instance into the target store and re-parses it
            // there.
            fibicsImageInfo.fibicsXml = fibicsXml;

            XmlDocument fibicsDoc = new XmlDocument();
            MemoryStream stream = new MemoryStream();
            using (StreamWriter sw = new StreamWriter(stream))
            {
                sw.Write(fibicsXml);
                sw.Flush();

                stream.Position = 0;
                XmlNode fibicsNode;
                try
                {
                    using (XmlReader xr = XmlReader.Create(stream, new XmlReaderSettings { XmlResolver = null }))
                    {
                        fibicsDoc.Load(xr);
                    }
                }
                catch (Exception)
                {
                    // fibics xml may contain unknown characters in RawInfo.
                    // just skip it.
                    return;
                }

                fibicsNode = fibicsDoc.DocumentElement;
                if (!fibicsNode.Name.Equals("Fibics"))
                    return;

                fibicsImageInfo.LoadFromFibicsXmlNode(fibicsNode);
            }
        }
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);

        // The attribute is written only when XML was loaded, so stores without Fibics data save
        // nothing extra.
        if (fibicsXml != string.Empty)
            st.SetAttributeValue("FibicsXml", fibicsXml);
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);

        fibicsXml = st.GetAttributeValue("FibicsXml", string.Empty);

        // Only the raw XML attribute is persisted; every field is rebuilt by parsing it again.
        LoadFromXml();
    }

    #region Interpret Xml
    private bool IsValidParams(XmlNode node, string childName)
    {
        if (node == null || childName == null || childName == string.Empty)
            return false;

        if (node.SelectSingleNode(childName) == null)
            return false;

        return true;
    }

    private bool GetNodeBoolValue(XmlNode node, string childName, bool defaultValue = false)
    {
        // A present but malformed value makes XmlConvert throw; only a missing child falls back to
        // the default.
        if (IsValidParams(node, childName))
            return XmlConvert.ToBoolean(node.SelectSingleNode(childName).InnerText);

        return defaultValue;
    }

    private int GetNodeIntValue(XmlNode node, string childName, int defaultValue = 0)
    {
        if (IsValidParams(node, childName))
            return XmlConvert.ToInt32(node.SelectSingleNode(childName).InnerText);

        return defaultValue;
    }

    private double GetNodeDoubleValue(XmlNode node, string childName, double defaultValue = 0)
    {
        if (IsValidParams(node, childName))
            return XmlConvert.ToDouble(node.SelectSingleNode(childName).InnerText);

        return defaultValue;
    }

    private string GetNodeStringValue(XmlNode node, string childName, string defaultValue = "")
    {
        if (IsValidParams(node, childName))
            return node.SelectSingleNode(childName).InnerText;

        return defaultValue;
    }

    /// <summary>
    /// Get the rid of CDATA tags atrings.
    /// </summary>
    /// <param name="node">Node of xml.</param>
    /// <param name="childName">The xml element name.</param>
    /// <returns>The string with CDATA tags stripped off.</returns>
    private string GetNodeCDataDecode(XmlNode node, string childName)
    {
        string str = GetNodeStringValue(node, childName, "");
        // The markers are removed only when they survive as text inside the element.
        str = str.Replace("<![CDATA[", string.Empty);
        str = str.Replace("]]>", string.Empty);
        return str;
    }

    private void LoadFromXml(XmlNode xml)
    {
        // keep default fibics info from msi layer
        supportsTransparency = false;
        beamInfo.Clear();
        detectorInfo.Clear();
        scanInfo.Clear();
        systemInfo.Clear();

        XmlNode node = xml.SelectSingleNode("Application");
        if (node != null)
        {
            appName = GetNodeStringValue(node, "Version", string.Empty);
            imageDate = node.SelectSingleNode("Date") != null
                ? XmlConvert.ToDateTime(node.SelectSingleNode("Date").InnerText, XmlDateTimeSerializationMode.Unspecified)
                : imageDate;
            supportsTransparency = GetNodeBoolValue(node, "SupportsTransparency");
            transparentPixelValue = GetNodeIntValue(node, "TransparentPixelValue");
        }

        node = xml.SelectSingleNode("Image");
        if (node != null)
        {
            pixelCount.Width = GetNodeIntValue(node, "Width");
            pixelCount.Height = GetNodeIntValue(node, "Height");

            // Child names with a dot are looked up as a single element name, for example an
            // element literally named "BoundingBox.Left".
            int left = GetNodeIntValue(node, "BoundingBox.Left");
            int right = GetNodeIntValue(node, "BoundingBox.Right");
            int top = GetNodeIntValue(node, "BoundingBox.Top");
            int bottom = GetNodeIntValue(node, "BoundingBox.Bottom");

            boundingBox = new Rect(new Point(left, top), new Point(right, bottom));

            machine = GetNodeCDataDecode(node, "Machine");
            beam = GetNodeStringValue(node, "Beam");
            aperture = GetNodeCDataDecode(node, "Aperture");

            detector = GetNodeCDataDecode(node, "Detector");

            contrast = GetNodeDoubleValue(node, "Contrast", -1);
            brightness = GetNodeDoubleValue(node, "Brightness", -1);

            invertSignal = GetNodeBoolValue(node, "InvertedSignal");
        }

        node = xml.SelectSingleNode("Scan");
        if (node != null)
        {
            // ".Dwell" is the total dwell time for all line average images.
            dwell = GetNodeDoubleValue(node, "Dwell") / 1000.0; // msec -> sec
            // When LineAvg is missing, a line average of 1 is used.
            lineAverage = GetNodeIntValue(node, "LineAvg", 1);

            fov.X = GetNodeDoubleValue(node, "FOV_X");
            fov.Y = GetNodeDoubleValue(node, "FOV_Y");

            scanRotation = GetNodeDoubleValue(node, "ScanRot");

            mU.X = GetNodeDoubleValue(node, "Ux", double.NaN);
            mU.Y = GetNodeDoubleValue(node, "Uy", double.NaN);

            mV.X = GetNodeDoubleValue(node, "Vx", double.NaN);
            mV.Y = GetNodeDoubleValue(node, "Vy", double.NaN);

            // derive mU and mV from the field of view if they are not given.
            if (double.IsNaN(mU.X) || double.IsNaN(mU.Y))
            {
                // The fallback uses field of view per pixel; if the pixel count is zero the NaN
                // values remain.
                if (pixelCount.Width > 0)
                {
                    mU.X = fov.X / pixelCount.Width;
                    mU.Y = 0.0;
                }
            }
            if (double.IsNaN(mV.X) || double.IsNaN(mV.Y))
            {
                if (pixelCount.Height > 0)
                {
                    mV.X = 0.0;
                    // Example: FOV_Y 100 over 1000 rows gives a V step of -0.1 per row.
                    mV.Y = -fov.Y / pixelCount.Height; // due to upside down image in fibics.
                }
            }

            // Example: a Focus value of 0.005 m is stored as 5000 µm.
            focus = GetNodeDoubleValue(node, "Focus") * 1e6; // meter to um
            stigX = GetNodeDoubleValue(node, "StigX");
            stigY = GetNodeDoubleValue(node, "StigY");

            scaleCorrection = GetNodeDoubleValue(node, "AppliedScaleCorrection", 1.0);

            // NaN marks a shift that was not present in the file.
            shiftX = GetNodeDoubleValue(node, "ShiftX", double.NaN);
            shiftY = GetNodeDoubleValue(node, "ShiftY", double.NaN);
        }

        node = xml.SelectSingleNode("StageBias");
        if (node != null)
        {
            stageBias.Valid = true;
            stageBias.BiasType = GetNodeStringValue(node, "BiasType");
            stageBias.Mode = GetNodeStringValue(node, "Mode");
            stageBias.Volts = GetNodeDoubleValue(node, "Volts");
        }
        else
        {
            stageBias.Initialize();
        }

        node = xml.SelectSingleNode("Stage");
        if (node != null)
        {
            // X and Y are stored with the sign flipped, while Z, tilt, rotation and M keep their
            // sign.
            stagePosition.X = -GetNodeDoubleValue(node, "X"); // 20190915, flip X on image
            stagePosition.Y = -GetNodeDoubleValue(node, "Y"); // 20190915, flip X on image
            stagePosition.Z = GetNodeDoubleValue(node, "Z");
            stagePosition.Tilt = GetNodeDoubleValue(node, "Tilt");
            stagePosition.Rot = GetNodeDoubleValue(node, "Rot");
            stagePosition.M = GetNodeDoubleValue(node, "M");
        }

        node = xml.SelectSingleNode("RawStage");
        if (node != null)
        {
            rawStagePosition.X = -GetNodeDoubleValue(node, "X"); // 20190915, flip X on image
            rawStagePosition.Y = -GetNodeDoubleValue(node, "Y"); // 20190915, flip X on image
            rawStagePosition.Z = GetNodeDoubleValue(node, "Z");
            rawStagePosition.Tilt = GetNodeDoubleValue(node, "Tilt");
            rawStagePosition.Rot = GetNodeDoubleValue(node, "Rot");
            rawStagePosition.M = GetNodeDoubleValue(node, "M");
        }

        node = xml.SelectSingleNode("BeamInfo");
        if (node != null)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                // A repeated name attribute makes Dictionary.Add throw, which aborts the rest of
                // the load.
                if (child.Attributes.GetNamedItem("name") != null)
                    beamInfo.Add(child.Attributes.GetNamedItem("name").Value, child.InnerText);
            }
        }
        node = xml.SelectSingleNode("DetectorInfo");
        if (node != null)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Attributes.GetNamedItem("name") != null)
                    detectorInfo.Add(child.Attributes.GetNamedItem("name").Value, child.InnerText);
            }
        }
        node = xml.SelectSingleNode("ScanInfo");
        if (node != null)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Attributes.GetNamedItem("name") != null)
                    scanInfo.Add(child.Attributes.GetNamedItem("name").Value, child.InnerText);
            }
        }

        node = xml.SelectSingleNode("ImageCorrections");
        if (node != null)
        {
            imageCorrections.Invert = GetNodeBoolValue(node, "Invert");
            imageCorrections.Brightness = GetNodeDoubleValue(node, "Brightness");
            imageCorrections.Contrast = GetNodeDoubleValue(node, "Contrast", 1.0);
            imageCorrections.XSlope = GetNodeDoubleValue(node, "XBrightSlope");
            imageCorrections.YSlope = GetNodeDoubleValue(node, "YBrightSlope");
            imageCorrections.RSlope = GetNodeDoubleValue(node, "RBrightSlope");
        }

        node = xml.SelectSingleNode("Microscope");
        if (node != null)
        {
            systemVacuum = GetNodeDoubleValue(node, "SystemVacuum");
        }

        node = xml.SelectSingleNode("SystemInfo");
        if (node != null)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Attributes.GetNamedItem("name") != null)
                    systemInfo.Add(child.Attributes.GetNamedItem("name").Value, child.InnerText);
            }
        }
    }

    private void LoadFromXml()
    {
        if (fibicsXml == null || fibicsXml == string.Empty)
            return;

        XmlDocument fibicsDoc = new XmlDocument();
        MemoryStream stream = new MemoryStream();
        using (StreamWriter sw = new StreamWriter(stream))
        {
            sw.Write(fibicsXml);
            sw.Flush();

            stream.Position = 0;
            XmlNode fibicsNode;
            try
            {
                using (XmlReader xr = XmlReader.Create(stream, new XmlReaderSettings { XmlResolver = null }))
                {
                    fibicsDoc.Load(xr);
                }
            }
            catch (Exception)
            {
                // fibics xml may contain unknown characters in RawInfo. just skip it.
                return;
            }

            fibicsNode = fibicsDoc.DocumentElement;
            if (!fibicsNode.Name.Equals("Fibics"))
                return;

            LoadFromFibicsXmlNode(fibicsNode);
        }
    }
    #endregion

    #region Members Definition
    private Size pixelCount;
    private DateTime imageDate;
    private string appName;
    private Point fov;
    private double dwell;
    private int lineAverage;
    private Point mU;
    private Point mV;
    private double scanRotation;
    private StageBias stageBias;
    private StagePosition stagePosition;
    private StagePosition rawStagePosition;
    private string machine;
    private string beam;
    private string aperture;
    private Dictionary<string, string> beamInfo;
    private string detector;
    private Dictionary<string, string> detectorInfo;
    private double contrast;
    private double brightness;
    private bool invertSignal;
    private double focus;
    private double stigX;
    private double stigY;
    private double shiftX;
    private double shiftY;
    private Dictionary<string, string> scanInfo;

    private bool supportsTransparency;
    private int transparentPixelValue;
    private Rect boundingBox;
    private double scaleCorrection;
    private double systemVacuum;

    private Dictionary<string, string> systemInfo;
    private ImageCorrections imageCorrections;

    private string fibicsXml;
    #endregion

    #region Properties

    /// <summary>
    /// Gets the pixel count asserted by the image source device.
    /// </summary>
    public Size PixelCount
    {
        get { return pixelCount; }
    }

    /// <summary>
    /// Gets the image date.
    /// </summary>
    public DateTime ImageDate
    {
        get { return imageDate; }
    }

    /// <summary>
    /// Gets the application name and version.
    /// </summary>
    public string AppName
    {
        get { return appName; }
    }

    /// <summary>
    /// Gets the field of view.
    /// </summary>
    public Point Fov
    {
        get { return fov; }
    }

    /// <summary>
    /// Gets the total dwell time for all line average images.
    /// </summary>
    public double Dwell
    {
        get { return dwell; }
    }

    /// <summary>
    /// Gets the line average.
    /// </summary>
    public int LineAverage
    {
        get { return lineAverage; }
    }

    /// <summary>
    /// Gets the raster layout. (vX,vY) is the vector for the width of the image.
    /// </summary>
    public Point UValue
    {
        get { return mU; }
    }

    /// <summary>
    /// Gets the raster layout. (vX,vY) is the vector for the width of the image.
    /// </summary>
    public Point VValue
    {
        get { return mV; }
    }

    /// <summary>
    /// Gets the scan rotation.
    /// </summary>
    public double ScanRotation
    {
        get { return scanRotation; }
    }

    /// <summary>
    /// Gets the stage bias.
    /// </summary>
    public StageBias StageBiasProperty
    {
        get { return stageBias; }
    }

    /// <summary>
    /// Gets the stage position.
    /// </summary>
    public StagePosition StagePositionProperty
    {
        get { return stagePosition; }
    }

    /// <summary>
    /// Gets the raw stage position.
    /// </summary>
    public StagePosition RawStagePosition
    {
        get { return rawStagePosition; }
    }

    /// <summary>
    /// Gets the name of machine.
    /// </summary>
    public string Machine
    {
        get { return machine; }
    }

    /// <summary>
    /// Gets the type of beam.
    /// </summary>
    public string Beam
    {
        get { return beam; }
    }

    /// <summary>
    /// Gets the aperture name.
    /// </summary>
    public string Aperture
    {
        get { return aperture; }
    }

    /// <summary>
    /// Gets the beam information.
    /// </summary>
    public Dictionary<string, string> BeamInfo
    {
        get { return beamInfo; }
    }

    /// <summary>
    /// Gets the detector name.
    /// </summary>
    public string Detector
    {
        get { return detector; }
    }

    /// <summary>
    /// Gets the detector information.
    /// </summary>
    public Dictionary<string, string> DetectorInfo
    {
        get { return detectorInfo; }
    }

    /// <summary>
    /// Gets the contrast.
    /// </summary>
    public double Contrast
    {
        get { return contrast; }
    }

    /// <summary>
    /// Gets the brightness.
    /// </summary>
    public double Brightness
    {
        get { return brightness; }
    }

    /// <summary>
    /// Gets the value indicating whether the signal is inverted.
    /// </summary>
    public bool InvertSignal
    {
        get { return invertSignal; }
    }

    /// <summary>
    /// Gets the focus.
    /// </summary>
    public double Focus
    {
        get { return focus; }
    }

    /// <summary>
    /// Gets the X axis stigmasis value.
    /// </summary>
    public double StigX
    {
        get { return stigX; }
    }

    /// <summary>
    /// Gets the Y axis stigmasis value.
    /// </summary>
    public double StigY
    {
        get { return stigY; }
    }

    /// <summary>
    /// Gets the X axis shift value.
    /// </summary>
    public double ShiftX
    {
        get { return shiftX; }
    }

    /// <summary>
    /// Gets the Y axis shift value.
    /// </summary>
    public double ShiftY
    {
        get { return shiftY; }
    }

    /// <summary>
    /// Gets the scan information.
    /// </summary>
    public Dictionary<string, string> ScanInfo
    {
        get { return scanInfo; }
    }

    /// <summary>
    /// Gets a value indicating whether it is a transparent image.
    /// </summary>
    public bool SupportsTransparency
    {
        get { return supportsTransparency; }
    }

    /// <summary>
    /// Gets the designated value as transparent pixel value.
    /// </summary>
    public int TransparentPixelValue
    {
        get { return transparentPixelValue; }
    }

    /// <summary>
    /// Gets the bounding box.
    /// </summary>
    public Rect BoundingBox
    {
        get { return boundingBox; }
    }

    /// <summary>
    /// Gets the applied scale correction.
    /// </summary>
    public double ScaleCorrection
    {
        get { return scaleCorrection; }
    }

    /// <summary>
    /// Gets the microscope system vacuum.
    /// </summary>
    public double SystemVacuum
    {
        get { return systemVacuum; }
    }

    /// <summary>
    /// Gets the system information.
    /// </summary>
    public Dictionary<string, string> SystemInfo
    {
        get { return systemInfo; }
    }

    /// <summary>
    /// Gets the image correction.
    /// </summary>
    public ImageCorrections ImageCorrectionsProperty
    {
        get { return imageCorrections; }
    }

    /// <summary>
    /// Gets the pixel size.
    /// </summary>
    public double PixelSize
    {
        get
        {
            // Pixel size is derived from the X field of view only, and is 0 when the width is
            // unknown.
            if (pixelCount.Width > 0)
                return fov.X / pixelCount.Width;

            return 0;
        }
    }
    #endregion

    #region Definition of Private Structure
    /// <summary>
    /// Describes the stage position.
    /// </summary>
    internal struct StagePosition
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double M { get; set; }
        public double Tilt { get; set; }
        public double Rot { get; set; }
    }

    /// <summary>
    /// Describes the image correction options.
    /// </summary>
    internal struct ImageCorrections
    {
        /// <summary>
        /// Gets or sets a value indicating whether to invert images.
        /// </summary>
        public bool Invert { get; set; }

        /// <summary>
        /// Gets or sets the bightness value, from 0 to 1.0.
        /// </summary>
        public double Brightness { get; set; }

        /// <summary>
        /// Gets or sets the contrast value.
        /// </summary>
        public double Contrast { get; set; }

        /// <summary>
        /// Gets or sets the x slope of brightness value.
        /// </summary>
        public double XSlope { get; set; }

        /// <summary>
        /// Gets or sets the y slope of brightness value.
        /// </summary>
        public double YSlope { get; set; }

        /// <summary>
        /// Gets or sets the r slope or brightness value.
        /// </summary>
        public double RSlope { get; set; }

        /// <summary>
        /// Initialize the values.
        /// </summary>
        public void Initialize()
        {
            Invert = false;
            Brightness = 0;
            Contrast = 1.0;
            XSlope = 0.0;
            YSlope = 0.0;
            RSlope = 0.0;
        }
    }

    /// <summary>
    /// The stage bias describes information of the bias was applied on StageBias.Volts.
    /// </summary>
    internal struct StageBias
    {
        /// <summary>
        /// Gets or sets a value indicating whether it is valid.
        /// </summary>
        public bool Valid { get; set; }

        /// <summary>
        /// Gets or sets the BiasType string. F.e., "StageBias".
        /// </summary>
        public string BiasType { get; set; }

        /// <summary>
        /// Gets or sets the "Mode" string. F.e., "Normal".
        /// </summary>
        public string Mode { get; set; }

        /// <summary>
        /// Gets or sets the voltage.
        /// </summary>
        public double Volts { get; set; }

        /// <summary>
        /// Initialize.
        /// </summary>
        public void Initialize()
        {
            Valid = false;
            BiasType = string.Empty;
            Mode = string.Empty;
            Volts = 0;
        }
    }
    #endregion
}
