/*
 * Reads OME 2016-06 XML metadata from the document held by the base parser. Plate and Pixels are
 * deserialized from their elements, the focus position is looked up among the Plane elements under
 * Image/Pixels, and the acquisition date is parsed from the Image element. Plate lookup yields
 * null on any exception, and date lookup yields null when the text is missing or malformed. Focus
 * lookup yields NaN when no value is found, but throws when the matched plane has an unsupported Z
 * unit.
 */
namespace Zenlelio.Micro.Imaging.Codecs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Common;
    using Experiment;
    using Resources;

    /// <summary>
    /// Ome metadata parser for ome 2016-06 standard.
    /// </summary>
    internal class Ome201606MetadataParser : OmeMetadataParser
    {
        public Ome201606MetadataParser([NotNull] XDocument doc)
            : base(doc)
        {
        }

        /// <summary>
        /// Gets the Plate info of the ome flavored metadata.
        /// </summary>
        /// <returns>The Plate object parsed from the metadata.</returns>
        [CanBeNull]
        public override Plate GetPlate()
        {
            Plate plate;

            // Any exception during lookup or deserialization is swallowed, so callers get null
            // instead of an error.
            try
            {
                plate = DeserializeFromXElement<Plate>(Document.Root.Element(PrependDefaultNamespace("Plate")), null);
            }
            catch (Exception)
            {
                plate = null;
            }

            return plate;
        }

        /// <summary>
        /// Gets the pixels info of the ome flavored metadata.
        /// </summary>
        /// <returns>The Pixels object parsed from the metadata.</returns>
        [CanBeNull]
        public override Pixels GetPixels()
        {
          var pixelsElement = GetPixelsElement();
            XNamespace dataExportCodecNamespace = "http://www.openmicroscopy.org/Schemas/OME/2016-06";
            Pixels pixels = null;
            if (pixelsElement != null)
            {
                // Runs on the same element just before deserialization, so whatever it changes is
                // what gets deserialized. It is skipped when there is no Pixels element, and null
                // is returned.
                CoercePixelsElement(pixelsElement);
                pixels = DeserializeFromXElement<Pixels>(
                    pixelsElement,
                    dataExportCodecNamespace.NamespaceName);
            }

            return pixels;
        }

        /// <summary>
        /// Gets the focus position from the metadata with the the given slice, time point and channel.
        /// </summary>
        /// <param name="startT">The time point.</param>
        /// <param name="startZ">The z slice.</param>
        /// <param name="startC">The channel.</param>
        /// <returns>The focus position.</returns>
        public override double GetFocusPosition(int startT, int startZ, int startC)
        {
            // Stays NaN whenever the lookup below throws.
            var positionZ = double.NaN;
            XElement currentPlane = null;
            try
            {
                XElement imageElement = Document.Root.Element(PrependDefaultNamespace("Image"));
                XElement pixels = imageElement.Element(PrependDefaultNamespace("Pixels"));
                IEnumerable<XElement> planes = pixels?.Elements(PrependDefaultNamespace("Plane"));
                // Picks the first plane whose TheT, TheZ and TheC all equal the arguments. If a
                // plane checked before the match lacks one of these attributes, the int cast
                // throws and the whole search ends with NaN.
                currentPlane = planes?.FirstOrDefault(p => (int)p.Attribute("TheT") == startT &&
                                                    (int)p.Attribute("TheZ") == startZ &&
                                                    (int)p.Attribute("TheC") == startC);
                // When no plane matches, the null-conditional gives a null attribute and the
                // double cast throws, leaving NaN. A matched plane without PositionZ also leaves
                // NaN but still reaches the unit check.
                positionZ = (double)currentPlane?.Attribute("PositionZ");
            }
            catch (Exception)
            {
            }

            // The unit check sits outside the try, so its exception reaches the caller. For
            // example, " µm " trims and lowercases to "µm" and passes, "nm" throws, and a missing
            // unit is accepted.
            if (currentPlane != null)
            {
                var positionZUnit = (string)currentPlane.Attribute("PositionZUnit");
                if (positionZUnit != null)
                {
                    positionZUnit = positionZUnit.Trim().ToLowerInvariant();
                    if (positionZUnit != "reference frame" &&
                        positionZUnit != "µm")
                    {
                        throw new OmeParserException(ResourceStrings.Processing_OmeTiffExport_NotSupportedUnits);
                    }
                }
            }

            return positionZ;
        }

        protected override DateTime? GetImageAcquiredDate()
        {
            var image = GetImageElement();
            if (image == null)
            {
                return null;
            }

            var acqDate = (string)image.Element(PrependDefaultNamespace("AcquisitionDate"));
            if (acqDate == null)
            {
                return null;
            }

            try
            {
                // RoundtripKind keeps the kind written in the text: a trailing Z gives Utc, an
                // offset gives Local, and neither gives Unspecified.
                var dateTime = System.Xml.XmlConvert.ToDateTime(acqDate, System.Xml.XmlDateTimeSerializationMode.RoundtripKind);
                return dateTime;
            }
            catch (FormatException)
            {
                return default(DateTime?);
            }
        }
    }
}
