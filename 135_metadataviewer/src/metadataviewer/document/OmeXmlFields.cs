/*
 * Describes metadata fields to read from XML. Each XmlField pairs a display name and a category
 * with an XPath whose {0} stands for the namespace prefix, plus a function that turns each matched
 * node into text. OmeXmlFields holds ready-made fields for the OME image id, image name and
 * creation date and for a detector field, along with helpers that read attributes from matched
 * elements.
 */
using System;
using System.Linq;
using System.Xml;

namespace metadataviewer.document
{
    class XmlField
    {
        public string Name;
        public string Category;
        public string Xpath;
        public string Xpath2;
        public Func<XmlNode, string> GetValue;

        static readonly Func<XmlNode, string> NodeValue = (XmlNode node) => { return node.Value; }; 

        public XmlField(string name, string xpath) 
        {
            this.Name = name;
            this.Xpath = xpath;
            GetValue = NodeValue;
        }
        public XmlField(string name, string category, string xpath)
        {
            this.Name = name;
            this.Category = category;
            this.Xpath = xpath;
            GetValue = NodeValue;
        }
        public XmlField(string name, string category, string xpath, string xpath2)
            : this(name, category, xpath)
        {
            this.Xpath2 = xpath2;
        }
        public XmlField(string name, string category, string xpath, Func<XmlNode, string> selector)
        {
            this.Name = name;
            this.Category = category;
            this.Xpath = xpath;
            this.GetValue = selector;
        }
    }

    static class OmeXmlFields
    {
        const string Image = "Image";

        public static readonly XmlField ImageId = new XmlField("Image Id", Image, "//{0}:Image/@ID");
        public static readonly XmlField ImageName = new XmlField("Image Name", Image, "//{0}:Image/@Name");
        public static readonly XmlField ImageCreationDate = new XmlField("Image Creation Date", Image, "//{0}:Image/{0}:CreationDate/text()");

        /// <summary>
        /// Matches Detector elements and joins their Manufacturer and Model attributes with "-", so
        /// "A" and "B" give "A-B"; a missing attribute reads as an empty string.
        /// </summary>
        public static readonly XmlField Test = new XmlField("Test", "Test", "//{0}:Detector", (XmlNode node) => { return node.Combine("-", "Manufacturer", "Model"); });

        static string Power(XmlNode node)
        {
            return node.WithUnit("Power", "mW");
        }
        static string Wavelength(XmlNode node)
        {
            return node.WithUnit("Wavelength", "nm");
        }
        static string RepetitionRate(XmlNode node)
        {
            return node.WithUnit("RepetitionRate", "Hz");
        }
        static string Voltage(XmlNode node)
        {
            return node.WithUnit("Voltage", "V");
        }

        static string WithUnit(this XmlNode node, string attribute, string defaultUnit)
        {
            var xmlElement = node as XmlElement;
            // Expects an element node and returns the attribute value and its matching Unit
            // attribute separated by a space; for example, Power="5" with PowerUnit="mW" gives "5
            // mW".
            return xmlElement.GetAttribute(attribute) + " " + xmlElement.GetAttribute(attribute+"Unit");
        }

        static string Combine(this XmlNode node, string separator, params string[] attributes)
        {
            var xmlElement = node as XmlElement;
            return String.Join(separator, attributes.Select(x => xmlElement.GetAttribute(x)));
        }

    }

}
