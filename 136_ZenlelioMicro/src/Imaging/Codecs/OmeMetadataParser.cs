using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Zenlelio.Micro.Imaging.Codecs.Ome.Xml.Model._2015._03;
using Zenlelio.Micro.Imaging.Codecs.Ome.Xml.Model._2015._12;
using Zenlelio.Micro.Imaging.Codecs.Ome.Xml.Model._2016._06;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Parses an XDocument, which is expected to include OME Xml metadata, and provides access to the metadata.
    /// </summary>
    internal class OmeMetadataParser
    {
        /// <summary>
        /// Holds the document that was handed over at construction.
        /// </summary>
        protected readonly XDocument Document;

        /// <summary>
        /// Holds the date that the image was acquired on.
        /// </summary>
        /// <remarks>
        /// Is null when the date has not yet been determined.
        /// </remarks>
        private DateTime? acquiredDate;

        /// <summary>
        /// Initializes a new instance of the Zenlelio.Micro.Imaging.Codecs.OmeMetadataParser class.
        /// </summary>
        /// <param name="doc">Document that provides OME XML metadata.</param>
        public OmeMetadataParser(XDocument doc)
        {
            Document = doc;
        }

        /// <summary>
        /// Determines the date of acquisition.
        /// </summary>
        /// <remarks>
        /// This value does not usually vary between the various planes that constitute an image.
        /// OME Xml stores this value once at the level of the Image element.
        /// Use the getAcquiredDate method if you require a per-plane date.
        /// </remarks>
        public DateTime? ImageAcquiredDate
        {
            // A missing or unreadable date leaves the field null and is not cached, so every read
            // of this property while no date has been found repeats the document lookup.
            get { return acquiredDate ?? (acquiredDate = GetImageAcquiredDate()); }
        }

        /// <summary>
        /// Helper method that Determines the number of channels that make up an image using the isRgb parameter.
        /// </summary>
        /// <param name="isRgb">Boolean list that denotes whether channel is RGB.</param>
        /// <returns>The number of channels that are used to form the image</returns>
        public static int CalcNumberOfChannels(List<bool> isRgb)
        {
            // An RGB channel counts as three samples and any other channel as one. For example,
            // [true, false, false] gives 5. An empty list gives 0.
            return (isRgb.Sum(b => b ? 3 : 1));
        }
        /// <summary>
        /// Helper method that deserializes an XML snippet in the form of an Xml element.
        /// </summary>
        /// <param name="xElement">XML fragment</param>
        /// <param name="namespace">Namespace of the fragment</param>
        /// <returns>Null or the object read from the Xml fragment</returns>
        public static T DeserializeFromXElement<T>(XElement xElement, string? @namespace = null)
        {
            T result;
            // A null element and any exception thrown during deserialization both end in
            // default(T), so callers only ever see null for a reference type and never an
            // exception.
            if (xElement == null)
                return result = default!;
#pragma warning disable CA3075 // Insecure DTD processing in XML
            try
            {
                // The namespace passed here becomes the serializer's default namespace. It has to
                // match the namespace of the fragment for the root element to be recognised.
                var xSerializer = new XmlSerializer(typeof(T), @namespace);
                result = (T)xSerializer.Deserialize(xElement.CreateReader())!;
            }
            catch (Exception)
            {
                result = default!;
            }
#pragma warning restore CA3075 // Insecure DTD processing in XML

            return result;
        }

        /// <summary>
        /// Helper method that converts a namespace name to one of the values in the OmeSchemaVersion enum.
        /// </summary>
        /// <param name="namespaceName">Namespace name.
        /// >For example http://www.openmicroscopy.org/Schemas/OME/2011-06.
        /// >For example http://www.openmicroscopy.org/Schemas/OME/2010-06
        /// </param>
        /// <returns>A member identifier</returns>
        public static OmeSchemaVersion GetSchemaVersion(string namespaceName)
        {
            switch (namespaceName)
            {
                case @"http://www.openmicroscopy.org/Schemas/OME/2011-06":
                    return OmeSchemaVersion.Schema201106;
                case @"http://www.openmicroscopy.org/Schemas/OME/2010-06":
                    return OmeSchemaVersion.Schema201006;
                case @"http://www.openmicroscopy.org/Schemas/OME/2008-09":
                    return OmeSchemaVersion.Schema200809;
                case @"http://www.openmicroscopy.org/Schemas/OME/2016-06":
                    return OmeSchemaVersion.Schema201606;
                default:
                    return OmeSchemaVersion.SchemaUnknown;
            }
        }

        /// <summary>
        /// Enumerates all instrument's detector ids.
        /// </summary>
        /// <param name="instrumentId">The instrument id to read details from.</param>
        /// <returns>returns a list of detector ids that are referenced. </returns>
        public IEnumerable<string> EnumerateInstrumentDetectorIds(string instrumentId)
        {
            var instrumentElem = GetInstrumentElement(instrumentId);
            if (instrumentElem == null)
            {
                return new List<string>();
            }

            var detectorElements = instrumentElem.Elements(PrependDefaultNamespace("Detector"));

            // This query is lazy. The detectors are read when the caller enumerates the result, so
            // the document state at that moment is what counts.
            var detectorIds = from detectorElem in detectorElements
                              where detectorElem.Attributes("ID").Any() && !string.IsNullOrEmpty(detectorElem.Attribute("ID")!.Value)
                              select detectorElem.Attribute("ID")?.Value!;

            return detectorIds;
        }

        /// <summary>
        /// Determines the date of acquisition.
        /// </summary>
        /// <param name="startT">The T index of the plane.</param>
        /// <param name="startZ">The Z index of the plane.</param>
        /// <param name="startC">The C index of the plane.</param>
        /// <remarks>
        /// This value usually differs per Z-plane or time stamp.
        /// OME Xml stores this value per plane.
        /// Use the getAcquiredDate() method is you require a per-image date.
        /// </remarks>
        public virtual DateTime GetAcquiredDate(int startT, int startZ, int startC)
        {
            var date = DateTime.MinValue;

            try
            {
                // If the root has no Image element, the chained Element call throws; the catch
                // below absorbs this and the method returns DateTime.MinValue.
                var pixels = Document.Root?.Element(PrependDefaultNamespace("Image")).Element(PrependDefaultNamespace("Pixels"));
                var elements = pixels?.Elements(PrependDefaultNamespace("Plane"));
                // The first plane whose TheT, TheZ and TheC all match wins. A plane missing any of
                // these attributes makes the int cast throw, and the catch below turns that into
                // DateTime.MinValue.
                var plane = elements?.FirstOrDefault(p =>
                    (int)p.Attribute("TheT")! == startT &&
                    (int)p.Attribute("TheZ")! == startZ &&
                    (int)p.Attribute("TheC")! == startC);

                // Without an image-level date there is no base to add DeltaT to, so the method
                // returns DateTime.MinValue even when the plane exists.
                if (!ImageAcquiredDate.HasValue)
                    return date;

                var deltaTStr = plane?.Attribute("DeltaT")?.Value;
                if (string.IsNullOrEmpty(deltaTStr))
                {
                    return date;
                }

                double deltaT;
                // Parsing uses the invariant culture, so "1.5" reads the same on every machine. An
                // unparseable value leaves DateTime.MinValue.
                if (double.TryParse(deltaTStr, NumberStyles.Number, CultureInfo.InvariantCulture,
                    out deltaT))
                {
                    // DeltaT is an offset in seconds from the image date. For example, an image
                    // date of 10:00:00 with DeltaT "1.5" gives 10:00:01.5.
                    date = ImageAcquiredDate.Value.AddSeconds(deltaT);
                }
            }
            catch (Exception)
            {
                // suppress exceptions in respect for client code
            }

            return date;
        }

        /// <summary>
        /// Returns an OmeChannel entry at channelNo.
        /// </summary>
        /// <param name="channelNo">The channel number.</param>
        /// <returns>Channel element</returns>
        /// <remarks>
        /// Returns null if image description does not contain Channel elements or any other errors  occur.
        /// Only provides well known attributes
        /// </remarks>
        public OmeChannel GetChannel(int channelNo)
        {
            // Every field is filled only when its value is present and valid. A missing channel
            // therefore yields an OmeChannel that is empty apart from the settings, not null.
            var channel = new OmeChannel();
            // Color            
            int? colorArgb = GetItemFromChannelAsInt(channelNo, "Color");
            if (colorArgb != null)
            {
                channel.Color = colorArgb.Value;
                channel.ColorSpecified = true;
            }

            // Fluor            
            var fluor = GetItemFromChannel(channelNo, "Fluor");
            if (!string.IsNullOrEmpty(fluor))
            {
                channel.Fluor = fluor;
            }

            // Name            
            var name = GetItemFromChannel(channelNo, "Name");
            if (!string.IsNullOrEmpty(name))
            {
                channel.Name = name;
            }

            // PinholeSize            
            float? pinholeSize = GetItemFromChannelAsFloat(channelNo, "PinholeSize");
            // Zero is accepted. Negative values, NaN and positive infinity leave the pinhole size
            // unspecified. Negative infinity already fails the >= 0 test.
            if (pinholeSize != null && pinholeSize >= 0 && !float.IsNaN(pinholeSize.Value) &&
                !float.IsPositiveInfinity(pinholeSize.Value))
            {
                channel.PinholeSize = pinholeSize;
                channel.PinholeSizeSpecified = true;
            }

            // ExcitationWavelength            
            int? excitationWavelength = GetItemFromChannelAsInt(channelNo, "ExcitationWavelength");
            // Zero or negative wavelengths are treated as absent.
            if (excitationWavelength != null && excitationWavelength > 0)
            {
                channel.ExcitationWavelength = excitationWavelength;
            }

            // EmissionWavelength
            int? emissionWavelength = GetItemFromChannelAsInt(channelNo, "EmissionWavelength");
            if (emissionWavelength != null && emissionWavelength > 0)
            {
                channel.EmissionWavelength = emissionWavelength;
            }

            // AcquisitionMode
            string acquisitionModeAsString = GetItemFromChannel(channelNo, "AcquisitionMode");
            if (!string.IsNullOrEmpty(acquisitionModeAsString) &&
                Enum.TryParse(acquisitionModeAsString,
                    out OmeChannelAcquisitionMode acquisitionModeAsEnum))
            {
                channel.AcquisitionMode = acquisitionModeAsEnum;
            }

            // IlluminationType
            string illuminationTypeAsString = GetItemFromChannel(channelNo, "IlluminationType");
            if (!string.IsNullOrEmpty(illuminationTypeAsString) &&
                Enum.TryParse(illuminationTypeAsString,
                    out OmeChannelIlluminationType illuminationTypeAsEnum))
            {
                channel.IlluminationType = illuminationTypeAsEnum;
            }

            // ContrastMethod
            string contrastMethodAsString = GetItemFromChannel(channelNo, "ContrastMethod");
            if (!string.IsNullOrEmpty(contrastMethodAsString) &&
                Enum.TryParse(contrastMethodAsString,
                    out OmeChannelContrastMethod contrastMethodAsEnum))
            {
                channel.ContrastMethod = contrastMethodAsEnum;
            }

            // Detector and light-source settings are null when the channel has no such child
            // element.
            channel.DetectorSettings = GetDetectorSettings(channelNo);
            channel.LightSourceSettings = GetLightSourceSettings(channelNo);

            return channel;
        }

        /// <summary>
        /// Returns the Description of an image
        /// </summary>
        /// <returns>null or the value if present in the Xml.</returns>
        public string? GetDescription()
        {
            var element = GetImageElement();
            if (element == null)
                return null;

            var value = (string?)element.Element(PrependDefaultNamespace("Description"));

            return value;
        }

        /// <summary>
        /// Retrieve Focus Position from XmlModel.
        /// </summary>
        /// <param name="startT">The T index of the plane.</param>
        /// <param name="startZ">The Z index of the plane.</param>
        /// <param name="startC">The C index of the plane.</param>
        /// <returns>Returns a focuz position in Um.</returns>
        public virtual double GetFocusPosition(int startT, int startZ, int startC)
        {
            var retval = double.NaN;

            try
            {
                var pixels = Document.Root!.Element(PrependDefaultNamespace("Image")).Element(PrependDefaultNamespace("Pixels"));
                var elements = pixels?.Elements(PrependDefaultNamespace("Plane"));
                var plane = elements?.FirstOrDefault(p =>
                    (int)p.Attribute("TheT")! == startT &&
                    (int)p.Attribute("TheZ")! == startZ &&
                    (int)p.Attribute("TheC")! == startC);

                // Casting a missing attribute to double throws. The catch keeps NaN, which is how
                // callers recognise an absent position.
                retval = (double)(plane?.Attribute("PositionZ")!);

                var posZUnit = (string?)(plane?.Attribute("PositionZUnit"));
                if (posZUnit != null)
                {
                    // The factor table only holds lower-case keys, so the unit is trimmed and
                    // lower-cased first. For example, " MM " matches "mm".
                    posZUnit = posZUnit.Trim().ToLowerInvariant();
                    // The value is scaled into microns. For example, PositionZ "2.5" with unit
                    // "mm" gives 2.5 × 1000 = 2500. Without a unit attribute the raw value is
                    // returned as is.
                    retval = retval * GetFactorFromUnitStringInMicrons(posZUnit);
                }
            }
            catch (Exception)
            {
                //suppress exceptions. clients handle errors by checking for retval to possible values NaN, +/-infinity
            }


            return retval;
        }

        /// <summary>
        /// Returns a value from the instruments element the detector/objective is named by objectiveId.
        /// </summary>
        /// <param name="instrumentId">The instrument id.</param>
        /// <param name="objectiveId">The objectiveId.</param>
        /// <param name="attributeName">The objective id.</param>
        /// <returns>value from Instrument Element.</returns>
        public string? GetFromInstrumentsDetector(string instrumentId, string objectiveId, string attributeName)
        {
            var instrElem = GetInstrumentElement(instrumentId);
            if (instrElem == null)
            {
                return null;
            }

            var detectorElements = instrElem.Elements(PrependDefaultNamespace("Detector"));
            // Despite the parameter name, this matches Detector elements by their ID. The ordinal
            // comparison means case has to match exactly.
            var detectorsWithObjectiveId = from objective in detectorElements
                                           where
                                               objective.Attributes("ID").Any() &&
                                               string.CompareOrdinal(objective.Attribute("ID")?.Value, objectiveId) == 0
                                           select objective;

            var detectorElem = detectorsWithObjectiveId.FirstOrDefault();

            var attribute = detectorElem?.Attributes(attributeName).FirstOrDefault();

            return attribute?.Value;
        }

        /// <summary>
        /// Returns a value from the instruments element the microscope is named by instrumentId.
        /// </summary>
        /// <param name="instrumentId">The microscope name within instruments element.</param>
        /// <param name="attributeName">The attributes name.</param>
        /// <returns>value from Instrument Element.</returns>
        public string? GetFromInstrumentsMicroscope(string instrumentId, string attributeName)
        {
            var microscopeElem = GetInstrumentElement(instrumentId);
            // Only the first Microscope element of the instrument is consulted. A missing
            // instrument or a missing microscope gives null.
            var microscope = microscopeElem?.Elements(PrependDefaultNamespace("Microscope")).FirstOrDefault();

            var attribute = microscope?.Attributes(attributeName).FirstOrDefault();

            return attribute?.Value;
        }

        /// <summary>
        /// Returns a value from the instruments element the objective is named by objectiveId.
        /// </summary>
        /// <param name="instrumentId">The instrument id.</param>
        /// <param name="objectiveId">The objectiveId.</param>
        /// <param name="attributeName">The objective id.</param>
        /// <returns>value from Instrument Element.</returns>
        public string? GetFromInstrumentsObjective(string instrumentId, string objectiveId, string attributeName)
        {
            var instrElem = GetInstrumentElement(instrumentId);
            if (instrElem == null)
            {
                return null;
            }

            var objectiveElements = instrElem.Elements(PrependDefaultNamespace("Objective"));
            var objectivesWithObjectiveId = from objective in objectiveElements
                                            where
                                                objective.Attributes("ID").Any() &&
                                                string.CompareOrdinal(objective.Attribute("ID")?.Value, objectiveId) == 0
                                            select objective;

            var objectiveElem = objectivesWithObjectiveId.FirstOrDefault();
            var attribute = objectiveElem?.Attributes(attributeName).FirstOrDefault();
            return attribute?.Value;
        }

        /// <summary>
        /// Returns the InstrumentRef.
        /// </summary>
        /// <returns>InstrumentRef Id or null.</returns>
        public string? GetInstrumentRef()
        {
            var element = GetImageElement();
            if (element == null)
                return null;

            string? id = null;

            var objElem = element.Element(PrependDefaultNamespace("InstrumentRef"));
            // Only an attribute named ID is read. An InstrumentRef without attributes, or without
            // ID, gives null.
            if (objElem != null && objElem.HasAttributes)
            {
                var objIdAttr = objElem.Attributes("ID").FirstOrDefault();
                id = objIdAttr?.Value;
            }

            return id;
        }

        /// <summary>
        /// Returns the attribute named by attributeName from within the ObjectiveSettings element.
        /// </summary>
        /// <returns>value from ObjectiveSettings element with attribute name.</returns>
        public string? GetObjectiveSettingsAttribute(string attributeName)
        {
            var imageElements = GetImageElement();
            var objectiveSettings = imageElements?.Element(PrependDefaultNamespace("ObjectiveSettings"));
            var attribute = objectiveSettings?.Attributes(attributeName).FirstOrDefault();
            return attribute?.Value;
        }

        /// <summary>
        /// Retrieves pixels information from Document.
        /// </summary>
        /// <returns>null or pixels element.</returns>
        public virtual Pixels? GetPixels()
        {
            var pixelsElement = GetPixelsElement();
            Pixels? px = null;
            if (pixelsElement != null)
            {
                // This rewrites attributes of the live Document in place before deserializing. The
                // removals and unit rewrites therefore stay visible to every later query on this
                // parser.
                CoercePixelsElement(pixelsElement);
                // The serializer is given the document's own default namespace, so Pixels elements
                // from any of the schema versions map onto the model type.
                px = DeserializeFromXElement<Pixels>(pixelsElement,
                    Document.Root?.GetDefaultNamespace()?.NamespaceName ?? string.Empty);
            }

            return px;
        }

        /// <summary>
        /// Helper method that gets Pixels as OmePixelsEx (snippet).
        /// </summary>
        /// <returns>Instance of OmePixelsEx</returns>
        public OmePixelsEx? GetPixelsEx()
        {
            var pix = GetPixels();
            if (pix == null)
                return null;
            var isChannelRgb = GetIsChannelRgb();
            if (isChannelRgb == null)
                return new OmePixelsEx(pix);
            var numberOfChannels = CalcNumberOfChannels(isChannelRgb);
            // The RGB flags are only used when they account for exactly SizeC channels. For
            // example, flags [true, false] count 3 + 1 = 4 and need SizeC = 4.
            if (numberOfChannels != pix.SizeC)
            {
                return new OmePixelsEx(pix);
            }
            var pixEx = new OmePixelsEx(pix, isChannelRgb);
            return pixEx;
        }

        /// <summary>
        /// Retrieves all planes from the Document.
        /// </summary>
        /// <returns>All planes</returns>
        public virtual IEnumerable<XElement> GetPlanes()
        {
            var planes = Document.Root!.Descendants(PrependDefaultNamespace("Plane"));
            return planes;
        }

        /// <summary>
        /// Retrieves a plate
        /// </summary>
        /// <returns>plate</returns>
        [return: System.Diagnostics.CodeAnalysis.MaybeNull]
        public virtual Plate GetPlate()
        {
            // Plates are looked up in this fixed namespace, whatever the namespace of the root
            // element.
            XNamespace spw = @"http://www.openmicroscopy.org/Schemas/SPW/2010-06";

            var plateElement = Document.Root!.Element(spw + "Plate");

            Plate? plate = null;
            if (plateElement != null)
            {
                plate = DeserializeFromXElement<Plate>(plateElement, spw.NamespaceName);
            }

            // The result is null when there is no Plate element or when it fails to deserialize.
            return plate!;
        }

        /// <summary>
        /// Retrieves X position from XmlModel.
        /// </summary>
        /// <param name="startT">The T index of the plane.</param>
        /// <param name="startZ">The Z index of the plane.</param>
        /// <param name="startC">The C index of the plane.</param>
        /// <returns>Returns a x position in Um.</returns>
        public virtual double GetPositionX(int startT, int startZ, int startC)
        {
            var retval = double.NaN;
            try
            {
                var pixels = Document.Root!.Element(PrependDefaultNamespace("Image")).Element(PrependDefaultNamespace("Pixels"));
                var elements = pixels?.Elements(PrependDefaultNamespace("Plane"));
                var plane = elements?.FirstOrDefault(p =>
                    (int)p.Attribute("TheT")! == startT &&
                    (int)p.Attribute("TheZ")! == startZ &&
                    (int)p.Attribute("TheC")! == startC);

                // This follows the same rules as the focus position: a missing attribute leaves
                // NaN, and a unit scales the value into microns.
                retval = (double)(plane?.Attribute("PositionX")!);

                var posXUnit = (string?)(plane?.Attribute("PositionXUnit"));
                if (posXUnit != null)
                {
                    posXUnit = posXUnit.Trim().ToLowerInvariant();
                    retval = retval * GetFactorFromUnitStringInMicrons(posXUnit);
                }
            }
            catch (Exception)
            {
                //suppress exceptions. clients handle errors by checking for retval to possible values NaN, +/-infinity
            }


            return retval;
        }

        /// <summary>
        /// Retrieves Y position from XmlModel.
        /// </summary>
        /// <param name="startT">The T index of the plane.</param>
        /// <param name="startZ">The Z index of the plane.</param>
        /// <param name="startC">The C index of the plane.</param>
        /// <returns>Returns a y position in Um.</returns>
        public virtual double GetPositionY(int startT, int startZ, int startC)
        {
            var retval = double.NaN;
            try
            {
                var pixels = Document.Root!.Element(PrependDefaultNamespace("Image")).Element(PrependDefaultNamespace("Pixels"));
                var elements = pixels?.Elements(PrependDefaultNamespace("Plane"));
                var plane = elements?.FirstOrDefault(p =>
                    (int)p.Attribute("TheT")! == startT &&
                    (int)p.Attribute("TheZ")! == startZ &&
                    (int)p.Attribute("TheC")! == startC);

                // This follows the same rules as the X position: a missing attribute leaves NaN,
                // and a unit scales the value into microns.
                retval = (double)(plane?.Attribute("PositionY")!);

                var posYUnit = (string?)(plane?.Attribute("PositionYUnit"));
                if (posYUnit != null)
                {
                    posYUnit = posYUnit.Trim().ToLowerInvariant();
                    retval = retval * GetFactorFromUnitStringInMicrons(posYUnit);
                }
            }
            catch (Exception)
            {
                //suppress exceptions. clients handle errors by checking for retval to possible values NaN, +/-infinity
            }


            return retval;
        }

        /// <summary>
        /// Returns the smallest t-delta between successive T indices.
        /// </summary>
        /// <returns>A list of delta Ts</returns>
        public virtual List<double>? GetTheTDifference()
        {
            var pixels = Document.Root!.Element(PrependDefaultNamespace("Image")).Element(PrependDefaultNamespace("Pixels"));
            var elements = pixels?.Elements(PrependDefaultNamespace("Plane"));

            // do a query for each plane the TheT and DeltaT, group it by TheT and sort it by TheT
            var sortedGroup = elements == null ? null :
                              (from p in elements.Select(p => new { TheT = (int)p.Attribute("TheT")!, DeltaT = (double?)p.Attribute("DeltaT") })
                               where p.DeltaT.HasValue
                               group p by p.TheT into g
                               orderby g.Key
                               select g.Min(t => t.DeltaT!.Value));

            return sortedGroup?.ToList();
        }

        /// <summary>
        /// Returns the smallest z-delta between successive Z indices per plane.
        /// </summary>
        /// <returns>A list of delta Zs</returns>
        public virtual List<double>? GetTheZDifferences()
        {
            var pixels = Document.Root!.Element(PrependDefaultNamespace("Image")).Element(PrependDefaultNamespace("Pixels"));
            var elements = pixels?.Elements(PrependDefaultNamespace("Plane"));

            // do a query for each plane the TheZ and PositionZ, group it by TheZ and sort it by TheZ
            var sortedGroup = elements == null ? null :
                              (from p in elements.Select(p => new { TheZ = (int)p.Attribute("TheZ")!, PositionZ = (double?)p.Attribute("PositionZ") })
                               where p.PositionZ.HasValue
                               group p by p.TheZ into g
                               orderby g.Key
                               select g.Min(t => t.PositionZ!.Value));

            return sortedGroup?.ToList();
        }

        /// <summary>
        /// Gets the image element.
        /// </summary>
        /// <returns>Image element or null.</returns>
        protected System.Xml.Linq.XElement? GetImageElement()
        {
            // This requires the document root to be named OME in the root's own namespace. Any
            // other root makes every image-based lookup return null.
            System.Xml.Linq.XElement? root = Document.Element(PrependDefaultNamespace("OME"));
            if (root != null)
            {
                return root.Element(PrependDefaultNamespace("Image"));
            }

            return null;
        }

        /// <summary>
        /// Prepends the Xml namespace of the Document.
        /// </summary>
        /// <param name="name">Element name.</param>
        /// <returns>Xml name with the namespace.</returns>
        protected virtual XName PrependDefaultNamespace(string name)
        {
            // Names are built in the namespace of the root, so one parser serves all schema
            // versions without knowing which one it reads.
            return Document.Root?.Name.Namespace + name;
        }

        /// <summary>
        /// Retrieves the acquisition date.
        /// </summary>
        /// <returns>Returns null if the value has not been set or cannot be read.</returns>
        protected virtual DateTime? GetImageAcquiredDate()
        {
            var element = GetImageElement();
            if (element == null)
                return null;

            var date = (string?)element.Element(PrependDefaultNamespace("AcquiredDate"));

            if (date == null)
                return null;

            try
            {
                // RoundtripKind keeps the time zone information of the text. A trailing Z yields a
                // UTC value, and text without an offset yields Unspecified.
                var dt = XmlConvert.ToDateTime(date, XmlDateTimeSerializationMode.RoundtripKind);
                return dt;
            }
            catch (FormatException)
            {
                return null;
            }
        }
        /// <summary>
        /// Retrieves the pixels element
        /// </summary>
        /// <returns>null or pixels element.</returns>
        protected XElement? GetPixelsElement()
        {
            XElement? img = GetImageElement();
            var pixelsElement = img?.Element(PrependDefaultNamespace("Pixels"));
            return pixelsElement;
        }

        /// <summary>
        /// Helpers method to correct badly written Xml snippet within pixels element. Does some replacements and removals in order to allow serialization with xsd.
        /// </summary>
        /// <param name="element">Xml element</param>
        /// <returns>The tweaked Xml element</returns>
        protected XElement CoercePixelsElement(XElement element)
        {
            // Clean up pixels:
            // PhysicalSizeX
            // PhysicalSizeY
            // PhysicalSizeZ
            var attributesToBeChecked = new[] { "PhysicalSizeX", "PhysicalSizeY", "PhysicalSizeZ", "TimeIncrement" };

            // A size or increment that does not convert to float is removed rather than left in
            // place. A single bad value would otherwise make the whole Pixels deserialization fail
            // and return null.
            foreach (var attrName in attributesToBeChecked)
            {
                var attr = element.Attribute(attrName);
                CheckAndTweakAttribute(attr);
            }

            // DeltaT in all Plain elements
            foreach (var xElement in element.Descendants(PrependDefaultNamespace("Plane")))
            {
                if (xElement.Name.LocalName.Equals("Plane"))
                {
                    var attr = xElement.Attribute("DeltaT");
                    CheckAndTweakAttribute(attr);
                }
            }

            var attributesToCheckPhysicalSizeUnits = new[] { "PhysicalSizeXUnit", "PhysicalSizeYUnit", "PhysicalSizeZUnit" };

            foreach (var attrName in attributesToCheckPhysicalSizeUnits)
            {
                var attr = element.Attribute(attrName);
                CheckAndTweakPhysicalSizeAttribute(attr);
            }

            return element;
        }

        /// <summary>
        /// Removes attribute if it cannot be converted to float.
        /// </summary>
        /// <param name="attribute">The Xml attribute to check</param>
        private static void CheckAndTweakAttribute(XAttribute? attribute)
        {
            if (attribute != null)
            {
                float? noNullFloat = null;

                try
                {
                    // The explicit float? cast parses with XML rules and throws on text such as
                    // "abc". The exception leaves the value null, and the attribute is then
                    // removed.
                    noNullFloat = (float?)attribute;
                }
                catch (Exception)
                {
                    // ignored
                }

                if (noNullFloat == null)
                {
                    attribute.Remove();
                }
            }
        }

        /// <summary>
        /// Replaces attribute value from micron to µm
        /// </summary>
        /// <param name="attribute">The Xml attribute to check</param>
        private static void CheckAndTweakPhysicalSizeAttribute(XAttribute? attribute)
        {
            // The comparison ignores case, so "Micron" and "MICRON" are both rewritten to "µm".
            if ((attribute != null) && (string.Compare(attribute.Value, "micron", StringComparison.OrdinalIgnoreCase) == 0))
            {
                attribute.Value = "µm";
            }
        }

        /// <summary>
        /// Gets the value as float from the attribute at element.
        /// </summary>
        /// <param name="element">Xml element</param>
        /// <param name="attributeName">The name of the attribute.</param>
        /// <returns>Null or the attribute value read from Xml.</returns>
        private static float? GetAttributeAsFloat(XElement element, string attributeName)
        {
            string strValue = (string)element.Attribute(attributeName)!;
            if (!string.IsNullOrEmpty(strValue))
            {
                float v;
                // Parsing uses the invariant culture, so a decimal comma such as "1,5" does not
                // parse and the setting is left unspecified.
                if (float.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture,
                                     out v))
                {
                    return v;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a value as string from the attribute at channel.
        /// </summary>
        /// <param name="channel">Channel element.</param>
        /// <param name="itemName">The name of attribute to return.</param>
        /// <returns>Attribute at Channel element by name.</returns>
        private static string GetAttributeFromChannel(XElement channel, string itemName)
        {
            return (string)channel.Attribute(itemName)!;
        }

        /// <summary>
        /// Returns a Xml Channel element at channelNo. This method is defensive an returns null whenever channel does not exist or other errors occur.
        /// </summary>
        /// <param name="channelNo">The channel number.</param>
        /// <returns>The current Channel element, may be null.</returns>
        private XElement? GetChannelNode(int channelNo)
        {
            var img = GetImageElement();
            if (img == null)
                return null;

            var px = img.Element(PrependDefaultNamespace("Pixels"));
            if (px == null)
                return null;

            var channelElNodes = px.Descendants(PrependDefaultNamespace("Channel"));

            // Channels are counted across all descendants of Pixels, in document order, starting
            // at 0. A negative channelNo makes Skip skip nothing, so it returns the first channel.
            // An index past the end returns null.
            var channelEl = channelElNodes.Skip(channelNo).Take(1).FirstOrDefault();

            return channelEl;
        }

        /// <summary>
        /// Returns a Xml OmeDetectorSettings element at channelNo. This method is defensive an returns null whenever channel does not exist or other errors occur.
        /// </summary>
        /// <param name="channelNo">The channel number.</param>
        /// <returns>The current OmeDetectorSettings element, may be null.</returns>
        private OmeDetectorSettings? GetDetectorSettings(int channelNo)
        {
            var dsNode = GetDetectorSettingsNode(channelNo);
            if (dsNode == null)
            {
                return null;
            }

            var detectorSettings = new OmeDetectorSettings();

            string? value = (string?)dsNode.Attribute("ID");
            if (!string.IsNullOrEmpty(value))
                detectorSettings.ID = value;

            value = (string?)dsNode.Attribute("Binning");
            if (!string.IsNullOrEmpty(value))
            {
                // Only these exact spellings set Binning. Any other text, such as "3x3", leaves
                // BinningSpecified false.
                switch (value)
                {
                    case "1x1":
                        detectorSettings.Binning = OMEDetectorSettingsBinning.Item1x1;
                        detectorSettings.BinningSpecified = true;
                        break;
                    case "2x2":
                        detectorSettings.Binning = OMEDetectorSettingsBinning.Item2x2;
                        detectorSettings.BinningSpecified = true;
                        break;
                    case "4x4":
                        detectorSettings.Binning = OMEDetectorSettingsBinning.Item4x4;
                        detectorSettings.BinningSpecified = true;
                        break;
                    case "8x8":
                        detectorSettings.Binning = OMEDetectorSettingsBinning.Item8x8;
                        detectorSettings.BinningSpecified = true;
                        break;
                    case "Other":
                        detectorSettings.Binning = OMEDetectorSettingsBinning.Other;
                        detectorSettings.BinningSpecified = true;
                        break;
                }
            }

            var floatValue = GetAttributeAsFloat(dsNode, "Offset");
            if (floatValue != null)
            {
                detectorSettings.Offset = floatValue.Value;
                detectorSettings.OffsetSpecified = true;
            }

            floatValue = GetAttributeAsFloat(dsNode, "Gain");
            if (floatValue != null)
            {
                detectorSettings.Gain = floatValue.Value;
                detectorSettings.GainSpecified = true;
            }

            floatValue = GetAttributeAsFloat(dsNode, "Voltage");
            if (floatValue != null)
            {
                detectorSettings.Voltage = floatValue.Value;
                detectorSettings.VoltageSpecified = true;
            }

            floatValue = GetAttributeAsFloat(dsNode, "ReadOutRate");
            if (floatValue != null)
            {
                detectorSettings.ReadOutRate = floatValue.Value;
                detectorSettings.ReadOutRateSpecified = true;
            }

            return detectorSettings;
        }

        /// <summary>
        /// Returns a Xml DetectorSettings element at channelNo. This method is defensive an returns null whenever channel does not exist or other errors occur.
        /// </summary>
        /// <param name="channelNo">The channel number.</param>
        /// <returns>The current DetectorSettings element, may be null.</returns>
        private XElement? GetDetectorSettingsNode(int channelNo)
        {
            var ch = GetChannelNode(channelNo);
            if (ch == null)
                return null;
            var dsNode = ch.Element(PrependDefaultNamespace("DetectorSettings"));
            if (dsNode == null) return null;
            return dsNode;
        }

        /// <summary>
        /// Retrieves an Instrument Element given an id
        /// </summary>
        /// <param name="instrumentId">Instrument id.</param>
        /// <returns>null or the Instrument Element.</returns>
        private XElement? GetInstrumentElement(string instrumentId)
        {
            // Only direct Instrument children of OME are searched. The ID must match exactly,
            // including case, and the first match wins.
            var ome = Document.Element(PrependDefaultNamespace("OME"));
            if (ome != null)
            {
                var instrumentElements = ome.Elements(PrependDefaultNamespace("Instrument"));
                var instrumentsWithId = from instrument in instrumentElements
                                        where
                                            instrument.Attributes("ID").Any() &&
                                            string.CompareOrdinal(instrument.Attribute("ID")!.Value, instrumentId) == 0
                                        select instrument;
                return instrumentsWithId.FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Gets a value whether all the channels use RGB color scheme or not.
        /// </summary>
        /// <returns>Null or a list of boolean values.</returns>
        private List<bool>? GetIsChannelRgb()
        {
            var res = new List<bool>();
            int currChannelNo = 0;
            while (true)
            {
                // Channels are probed from index 0 until one has no usable SamplesPerPixel. This
                // means a gap ends the list even if later channels have the value.
                var samplesPerPixel = GetItemFromChannelAsInt(currChannelNo, "SamplesPerPixel");
                if (samplesPerPixel == null)
                    break;
                if (samplesPerPixel == 1)
                    res.Add(false);
                else if (samplesPerPixel == 3)
                    res.Add(true);
                else
                    return null;
                currChannelNo++;
            }
            // A first channel without SamplesPerPixel yields null rather than an empty list.
            if (res.Count <= 0)
                return null;
            return res;
        }

        /// <summary>
        /// Returns a value from the Channel named by itemName.
        /// </summary>
        /// <param name="channelNo">The channel number.</param>
        /// <param name="itemName">The attribute name.</param>
        /// <returns>null or the queried attribute value.</returns>
        private string? GetItemFromChannel(int channelNo, string itemName)
        {
            var chan = GetChannelNode(channelNo);
            if (chan == null)
                return null;
            return GetAttributeFromChannel(chan, itemName);
        }

        /// <summary>
        /// Gets an attribute value as float from the Channel element.
        /// </summary>
        /// <param name="channelNo">The channel number.</param>
        /// <param name="itemName">The name of the attribute.</param>
        /// <returns>null or the attribute value read from Xml.</returns>
        private float? GetItemFromChannelAsFloat(int channelNo, string itemName)
        {
            var itemSvalue = GetItemFromChannel(channelNo, itemName);
            if (string.IsNullOrWhiteSpace(itemSvalue))
                return null;

            float dblValue;
            // A blank or unparseable value gives null, so the caller leaves the setting unset.
            if (float.TryParse(itemSvalue, NumberStyles.Float, CultureInfo.InvariantCulture, out dblValue))
                return dblValue;
            return null;
        }

        /// <summary>
        /// Gets an attribute value as int from the Channel element.
        /// </summary>
        /// <param name="channelNo">The channel number.</param>
        /// <param name="itemName">The name of the attribute.</param>
        /// <returns>Null or the attribute value read from Xml.</returns>
        private int? GetItemFromChannelAsInt(int channelNo, string itemName)
        {
            var itemSvalue = GetItemFromChannel(channelNo, itemName);
            if (string.IsNullOrWhiteSpace(itemSvalue))
                return null;

            int intValue;
            // Parsing uses int.TryParse with default settings. Text such as "3.0" does not parse
            // and is treated as absent.
            if (int.TryParse(itemSvalue, out intValue))
                return intValue;
            return null;
        }

        /// <summary>
        /// Returns a Xml Light Source element at channelNo. This method is defensive an returns null whenever channel does not exist or other errors occur.
        /// </summary>
        /// <param name="channelNo">The channel number.</param>
        /// <returns>The current OmeLightSourceSettings element, may be null.</returns>
        private OmeLightSourceSettings? GetLightSourceSettings(int channelNo)
        {
            var dsNode = GetLightSourceSettingsNode(channelNo);
            if (dsNode == null)
            {
                return null;
            }

            var lightSourceSettings = new OmeLightSourceSettings();

            string? value = (string?)dsNode.Attribute("ID");
            if (!string.IsNullOrEmpty(value))
                lightSourceSettings.ID = value;

            var floatValue = GetAttributeAsFloat(dsNode, "Attenuation");
            // Attenuation is only accepted as a fraction between 0 and 1, inclusive at both ends.
            if (floatValue != null && floatValue.Value >= 0 && floatValue.Value <= 1)
            {
                lightSourceSettings.Attenuation = floatValue.Value;
                lightSourceSettings.AttenuationSpecified = true;
            }

            floatValue = GetAttributeAsFloat(dsNode, "Wavelength");
            if (floatValue != null && floatValue.Value > 0 && floatValue.Value <= int.MaxValue)
            {
                // Convert.ToInt32 rounds to the nearest integer and sends halves to the even
                // neighbour. For example, 488.6 gives 489 and 500.5 gives 500. The range check
                // above keeps the conversion from overflowing.
                lightSourceSettings.Wavelength = Convert.ToInt32(floatValue.Value);
                lightSourceSettings.WavelengthSpecified = true;
            }

            return lightSourceSettings;
        }

        /// <summary>
        /// Returns a Xml LightSourceSettings element at channelNo. This method is defensive an returns null whenever channel does not exist or other errors occur.
        /// </summary>
        /// <param name="channelNo">The channel number.</param>
        /// <returns>The current LightSourceSettings element, may be null.</returns>
        private XElement? GetLightSourceSettingsNode(int channelNo)
        {
            var ch = GetChannelNode(channelNo);
            if (ch == null)
                return null;
            var dsNode = ch.Element(PrependDefaultNamespace("LightSourceSettings"));
            if (dsNode == null) return null;
            return dsNode;
        }

        /// <summary>
        /// Helper method that converts unit to a float.
        /// </summary>
        /// <param name="unit">A lower case string that decribes a unit.</param>
        /// <returns>A float val describing the factor of the unit in µ</returns>
        private double GetFactorFromUnitStringInMicrons(string unit)
        {
            double factor = 1d;
            // Any unit not listed here, including "µm", keeps the factor of 1. That means the
            // value is taken as already being in microns.
            switch (unit)
            {
                case "ym":
                    factor = 0.000000000000000001;
                    break;
                case "zm":
                    factor = 0.000000000000001;
                    break;
                case "am":
                    factor = 0.000000000001;
                    break;
                case "fm":
                    factor = 0.000000001;
                    break;
                case "pm":
                    factor = 0.000001;
                    break;
                // One ångström is 0.0001 µm. For example, 5000 Å gives 0.5 µm.
                case "å":
                    factor = 0.0001;
                    break;
                case "nm":
                    factor = 0.001;
                    break;
                case "mm":
                    factor = 1000;
                    break;
                case "cm":
                    factor = 10000;
                    break;
                case "dm":
                    factor = 100000;
                    break;
                case "m":
                    factor = 1000000;
                    break;
                case "thou":
                    // One thou is a thousandth of an inch, which is 25.4 µm.
                    factor = 25.4;
                    break;
                case "li":
                    factor = 2116.6666666666665;
                    break;
                case "in":
                    // One inch is 25400 µm. For example, 0.5 in gives 12700 µm.
                    factor = 25400;
                    break;

            }
            return factor;
        }
    }
}
