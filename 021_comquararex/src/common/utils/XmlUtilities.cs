using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace com.quararex.common.utils
{
    /// <summary>
    /// Common Utilities to help with XmlDocuments
    /// </summary>
    public class XMLUtilities
    {
        /// <summary>
        /// create an XML document from an input stream
        /// </summary>
        /// <param name="inStream"></param>
        /// <returns></returns>
        public static XmlDocument createDocumentFromStream(Stream inStream)
        {
            // Any load failure is swallowed, so callers get back an empty XmlDocument (not null)
            // when the stream is unreadable or not well formed; an empty result cannot be told
            // apart from an empty document.
            XmlDocument doc = null;
            try
            {
                doc = new XmlDocument();
                doc.Load(inStream);
            } 
            catch (Exception) { }
            return doc;
        }

        /// <summary>
        /// Create an empty document
        /// </summary>
        /// <returns></returns>
        public static XmlDocument createDocument()
        {
            XmlDocument doc = null;
            try
            {
                doc = new XmlDocument();
            }
            catch (Exception){
            }
            return doc;
        }

        /// <summary>
        /// create a document from a string
        /// </summary>
        /// <param name="sContent"></param>
        /// <returns></returns>
        public static XmlDocument createDocument(string sContent)
        {
            XmlDocument doc=null;
            // Null or empty content yields null rather than an empty document; malformed content
            // is not caught here, so LoadXml throws to the caller.
            if (string.IsNullOrEmpty(sContent) == false)
            {
                doc = new XmlDocument();
                doc.LoadXml(sContent);
            }
            return doc;
        }

        /// <summary>
        /// Get the document from a file
        /// </summary>
        /// <param name="fileInfo">Information about file to load</param>
        /// <returns>XMLDocument</returns>
        public static XmlDocument getDocument(FileInfo fileInfo)
        {
            // No guard: a missing or malformed file throws, unlike the stream overload that
            // swallows errors.
            XmlDocument result = new XmlDocument();
            result.Load(fileInfo.FullName);
            return result;
        }
        /// <summary>
        /// Profess an Input stream into a document
        /// </summary>
        /// <param name="inStream">Input Stream</param>
        /// <returns>XMLDcument</returns>
        public static XmlDocument getDocument(Stream inStream)
        {
            XmlDocument result = null;
            // A null stream returns null; a non-null stream with bad XML still throws from Load.
            if (inStream != null)
            {
                result = new XmlDocument();
                result.Load(inStream);
            }
            return result;
        }
        /// <summary>
        /// Get an object from a TextReader
        /// </summary>
        /// <param name="textReader">TextReader</param>
        /// <returns>XMLDocument</returns>
        public static XmlDocument getDocument(TextReader textReader)
        {
            XmlDocument xmlDoc = null;
            if (textReader != null)
            {
                xmlDoc = new XmlDocument();
                xmlDoc.Load(textReader);
            }
            return xmlDoc;
        }
        /// <summary>
        /// Output an XML document to an OUTPUT stream
        /// </summary>
        /// <param name="doc">Document to output</param>
        /// <param name="outputStream">OUTPUT stream</param>
        public static void outputXMLDoc(XmlDocument doc, Stream outputStream)
        {
            // The writer is flushed but not disposed, so the caller's stream stays open and
            // remains owned by the caller.
            XmlTextWriter xwriter = new XmlTextWriter(outputStream, SharedConstants.DEFAULT_ENCODING_ENUM);
            // WriteContentTo writes the document's children only, so a declaration node in the
            // document is written, but no new one is added by the writer.
            doc.WriteContentTo(xwriter);
            xwriter.Flush();
        }
        /// <summary>
        /// Output an XML document in a formatted fashion to an OUTPUT stream
        /// </summary>
        /// <param name="doc">Document to output</param>
        /// <param name="output">Reference to output stream</param>
        public static void outputXMLDocFormatted(XmlDocument doc, Stream output)
        {
            // Disposing the writer also closes the caller's stream, so the stream cannot be used
            // after this call.
            using (XmlTextWriter xw = new XmlTextWriter(output, System.Text.Encoding.UTF8))
            {
                xw.Formatting = Formatting.Indented;
                // Save emits an XML declaration, unlike the unformatted overloads that use
                // WriteContentTo.
                doc.Save(xw);
            }
        }
        /// <summary>
        /// Output an XMLDocument to a TextWriter
        /// </summary>
        /// <param name="doc">Document to ouput</param>
        /// <param name="output">TextWriter</param>
        public static void outputXMLDoc(XmlDocument doc, XmlWriter output)
        {
            // The caller keeps ownership of the writer; nothing is flushed or closed here.
            doc.WriteContentTo(output);
        }
        /// <summary>
        /// Output an XML Document to a specific filepath
        /// </summary>
        /// <param name="outdoc">Document to output</param>
        /// <param name="filepath">filepath to output filepath</param>
        public static void outputXMLDoc(XmlDocument outdoc, string filepath)
        {
            using (var writer = new XmlTextWriter(filepath, SharedConstants.DEFAULT_ENCODING_ENUM))
            {
                outdoc.WriteContentTo(writer);
            }
        }
        /// <summary>
        /// Output a formatted version of the XML Document to a specific filepath
        /// </summary>
        /// <param name="outdoc">Document to output</param>
        /// <param name="filepath">filepath to output</param>
        public static void outputXMLDocFormatted(XmlDocument outdoc, string filepath)
        {
            using (XmlTextWriter xw = new XmlTextWriter(filepath, System.Text.Encoding.UTF8))
            {
                xw.Formatting = Formatting.Indented;
                outdoc.Save(xw);
            }
        }
        /// <summary>
        /// Dump an XML Document Out as a string
        /// </summary>
        /// <param name="doc">Document to output</param>
        /// <returns>String, which is the XML document</returns>
        public static string outputXMLDoc(XmlDocument doc)
        {
            try
            {
                // A null document raises here and the catch turns it into an empty string.
                return doc.OuterXml;
            }
            catch (Exception) { }
            return "";
        }

        public static string outputXMLDocFormatted(XmlDocument doc)
        {
            String outputString;
            try
            {
                StringBuilder sb = new StringBuilder();
                // A StringWriter reports UTF-16, so any declaration written into this string names
                // that encoding rather than the file encoding.
                using (XmlTextWriter xw = new XmlTextWriter(new StringWriter(sb)))
                {
                    xw.Formatting = Formatting.Indented;
                    // WriteTo includes the document node itself, so the output matches what Save
                    // would produce minus the file encoding.
                    doc.WriteTo(xw);
                }
                outputString = sb.ToString();
            }
            catch (Exception) 
            {
                outputString = "";
            }
            return outputString;
        }

        /// <summary>
        /// Writes the content of a node as an XML fragment without an XML declaration
        /// </summary>
        /// <param name="sourceNode"></param>
        /// <returns></returns>
        public static string outerXML(XmlNode sourceNode) {
            string xmlString;
            try
            {
                // Fragment conformance lets a node with several top-level children or bare text be
                // written without a single root.
                XmlWriterSettings writerSettings = new XmlWriterSettings()
                {
                    OmitXmlDeclaration = true,
                    ConformanceLevel = ConformanceLevel.Fragment,
                    CloseOutput = false,
                };

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream, writerSettings))
                    {
                        sourceNode.WriteContentTo(xmlWriter);
                        // The flush must come before rewinding and reading, or buffered content
                        // would be missing from the string.
                        xmlWriter.Flush();

                        memoryStream.Position = 0;
                        // The reader is not disposed; the using on the MemoryStream releases the
                        // buffer either way.
                        xmlString = new StreamReader(memoryStream).ReadToEnd();
                    }
                }
            } catch (Exception) {
                xmlString = "";
            }

            return xmlString;
        }

        /// <summary>
        /// Get the concatenated contents of the TEXT node children of the passed in XML Node
        /// </summary>
        /// <param name="node">XmlNode to analyze</param>
        /// <returns>Text Content of the child nodes of type TEXT</returns>
        public static string getTextContent(XmlNode node)
        {
            StringBuilder retVal = new StringBuilder();
            // Only direct Text children are joined; CDATA and nested element text are skipped,
            // unlike getNodeValue.
            for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
            {
                if (child.NodeType == XmlNodeType.Text)
                {
                    retVal.Append(child.Value);
                }
            }
            return retVal.ToString();
        }

        /// <summary>
        /// Get the first element with the given tagname in the document
        /// </summary>
        /// <param name="node">node to work within</param>
        /// <param name="element">tagname to look for</param>
        /// <returns>Value of element if found else an empty string</returns>
        public static string getElementValueByTagName(XmlElement node, string element)
        {
            // GetElementsByTagName searches all descendants in document order, not just direct
            // children, and matches the qualified name including any prefix.
            XmlElement child = getElementByTagName(node, element);
            if (child != null)
            {
                return getNodeValue(child);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Get the first element with the given tagname in the document
        /// </summary>
        /// <param name="node">node to work within</param>
        /// <param name="element">tagname to look for</param>
        /// <returns>Value of the first element if found, else 0</returns>
        public static double getDoubleElementValueByTagName(XmlElement node, string element)
        {
            XmlElement child = getElementByTagName(node, element);
            if (child != null)
            {
                // A present but empty or non-numeric element throws FormatException; only an
                // absent element yields 0. Parsing uses the invariant culture.
                return double.Parse(getNodeValue(child), System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                return (double)0;
            }
        }

        /// <summary>
        /// Get the first element with the given tagname in the document
        /// </summary>
        /// <param name="node">node to work within</param>
        /// <param name="element">tagname to look for</param>
        /// <returns>Value of the first element if found, else 0</returns>
        public static long getLongElementValueByTagName(XmlElement node, string element)
        {
            XmlElement child = getElementByTagName(node, element);
            if (child != null)
            {
                // An empty or non-integer value throws; values outside the long range throw
                // OverflowException.
                return long.Parse(getNodeValue(child));
            }
            else
            {
                return (long)0;
            }
        }

        /// <summary>
        /// Get the first element with the given tagname in the document
        /// </summary>
        /// <param name="node">node to work within</param>
        /// <param name="element">tagname to look for</param>
        /// <returns>Value of element if found, else false</returns>
        public static bool getBooleanElementValueByTagName(XmlElement node, string element)
        {
            XmlElement child = getElementByTagName(node, element);
            if (child != null)
            {
                return StringUtilities.parseBoolean(getNodeValue(child));
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Get the first element with the given tagname in the document
        /// </summary>
        /// <param name="node">node to work within</param>
        /// <param name="element">tagname to look for</param>
        /// <returns>Value of element converted to a date-time if element is found, else
        /// returns a Date/Time object initialized to 0</returns>
        public static DateTime getDateTimeElementValueByTagName(XmlElement node, string element)
        {
            XmlElement child = getElementByTagName(node, element);
            if (child != null)
            {
                DateTime retVal;
                try
                {
                    // Parse failures are swallowed and reported as the DateTime with zero ticks,
                    // the same value returned when the element is absent.
                    retVal = DateUtilities.parseDateTime(getNodeValue(child));
                } 
                catch (Exception)
                {
                    retVal = new DateTime(0);
                }
                return retVal;
            }
            else
            {
                return new DateTime(0);
            }
        }

        /// <summary>
        /// Get the first child element with the given tagname in the document
        /// </summary>
        /// <param name="node">node to work within</param>
        /// <param name="element">tagname to look for</param>
        /// <returns>Child element if found else null</returns>
        public static XmlElement getChildElementByTagName(XmlElement node, string element)
        {
            try
            {
                // Only direct children are checked, matched on LocalName so a namespace prefix is
                // ignored; a null node is caught and gives null.
                for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
                {
                    if (child.NodeType == XmlNodeType.Element && child.LocalName.Equals(element))
                    {
                        return (XmlElement)child;
                    }
                }
            }
            catch (Exception)
            {

            }
            return null;
        }

        public static List<XmlElement> getChildElements(XmlElement node)
        {
            List<XmlElement> tempVar = new List<XmlElement>();
            // A null node is not caught here and throws NullReferenceException.
            for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    tempVar.Add((XmlElement)child);
                }
            }
            return tempVar;
        }

        public static List<XmlElement> getChildElementsByTagName(XmlElement node, string element)
        {
            List<XmlElement> tempVar = new List<XmlElement>();
            for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
            {
                if (child.NodeType == XmlNodeType.Element && child.LocalName.Equals(element))
                {
                    tempVar.Add((XmlElement)child);
                }
            }
            return tempVar;
        }

        public static string getChildElementValueByTagNameWithNull(XmlElement node, string element)
        {
            // Returns null when the child is missing, so callers can tell absent from
            // present-but-empty.
            XmlElement child = getChildElementByTagName(node, element);
            if (child != null)
            {
                return getNodeValue(child);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Get the first element with the given tagname in the document
        /// </summary>
        /// <param name="node">node to work within</param>
        /// <param name="element">tagname to look for</param>
        /// <returns>Value of element if found else an empty string</returns>
        public static string getChildElementValueByTagName(XmlElement node, string element)
        {
            XmlElement child = getChildElementByTagName(node, element);
            if (child != null)
            {
                return getNodeValue(child);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Get the first element with the given tagname in the document
        /// </summary>
        /// <param name="node">node to work within</param>
        /// <param name="element">tagname to look for</param>
        /// <returns>Value of the first element found else 0</returns>
        public static double getChildDoubleElementValueByTagName(XmlElement node, string element)
        {
            XmlElement child = getChildElementByTagName(node, element);
            if (child != null)
            {
                // Same throwing rules as the descendant version: only a missing child gives 0.
                return double.Parse(getNodeValue(child), System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                return (double)0;
            }
        }

        /// <summary>
        /// Get the first element with the given tagname in the document
        /// </summary>
        /// <param name="node">node to work within</param>
        /// <param name="element">tagname to look for</param>
        /// <returns>Value of the first element found else 0</returns>
        public static long getChildIntegerElementValueByTagName(XmlElement node, string element)
        {
            XmlElement child = getChildElementByTagName(node, element);
            if (child != null)
            {
                return long.Parse(getNodeValue(child));
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Get the first element with the given tagname in the document
        /// </summary>
        /// <param name="node">node to work within</param>
        /// <param name="element">tagname to look for</param>
        /// <returns>Value of element if one is found else false</returns>
        public static bool getChildBooleanElementValueByTagName(XmlElement node, string element)
        {
            XmlElement child = getChildElementByTagName(node, element);
            if (child != null)
            {
                return StringUtilities.parseBoolean(getNodeValue(child));
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Get the first element with the given tagname in the document
        /// </summary>
        /// <param name="node">node to work within</param>
        /// <param name="element">tagname to look for</param>
        /// <returns>Value of the element converted to a date-time if element found else
        /// return a Date/Time object initialized to 0</returns>
        public static DateTime getChildDateTimeElementValueByTagName(XmlElement node, string element)
        {
            XmlElement child = getChildElementByTagName(node, element);
            if (child != null)
            {
                DateTime retVal;
                try
                {
                    retVal = DateUtilities.parseDateTime(getNodeValue(child));
                } 
                catch (Exception)
                {
                    retVal = new DateTime(0);
                }
                return retVal;
            }
            else
            {
                return new DateTime(0);
            }
        }

        /// <summary>
        /// Get the first element with the given tagname in the document
        /// </summary>
        /// <param name="node">node to work within</param>
        /// <param name="element">tagname to look for</param>
        /// <returns>Element if found else null</returns>
        public static XmlElement getElementByTagName(XmlElement node, string element)
        {
            // The first match may be a nested descendant rather than a direct child; use
            // getChildElementByTagName to restrict to children.
            XmlNodeList tags = node.GetElementsByTagName(element);
            if (tags.Count > 0)
            {
                return (XmlElement)tags[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// More intelligent way to determine the value of a node.  
        /// Nodes with child elements return a value of "", and nodes
        /// with multiple content children return the concatenation of
        /// their content.
        /// </summary>
        /// <param name="node">node to extract the value from</param>
        /// <returns>string value of that node</returns>
        public static string getNodeValue(XmlNode node)
        {
            // For elements, Text and CDATA children are joined in order and everything else is
            // skipped, so text inside nested elements is not included; an element with no text
            // children gives "".
            if (node.NodeType == XmlNodeType.Element)
            {
                // Null stands for "no text seen yet" so an element with only empty text still
                // returns "" at the end.
                string value = null;
                for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
                {
                    if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
                    {
                        if (value == null)
                        {
                            value = child.Value;
                        }
                        else
                        {
                            value = value + child.Value;
                        }
                    }
                }
                if (value == null)
                {
                    return "";
                }
                return value;
            }
            if (node.NodeType == XmlNodeType.Text)
            {
                return node.Value;
            }
            else if (node.NodeType == XmlNodeType.Attribute)
            {
                return node.Value;
            }
            else if (node.NodeType == XmlNodeType.CDATA)
            {
                return node.Value;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// More intelligent way to set the value of a node.
        /// 
        /// Replaces all content with new value
        /// </summary>
        /// <param name="nodeTarget">node to set value on</param>
        /// <param name="value">value to set</param>
        public static void setNodeValue(XmlNode nodeTarget, string value)
        {
            if (nodeTarget.NodeType == XmlNodeType.Element)
            {
                // Children are collected first and removed afterwards because removing during the
                // sibling walk would break the NextSibling chain.
                List<XmlNode> al = new List<XmlNode>();
                for (XmlNode child = nodeTarget.FirstChild; child != null; child = child.NextSibling)
                {
                    if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
                    {
                        al.Add(child);
                    }
                }
                int len = al.Count;
                for (int i = 0; i < len; i++)
                {
                    nodeTarget.RemoveChild(al[i]);
                }
                // The new text is appended after any remaining child elements, so mixed content
                // ends with this value.
                XmlText xt = nodeTarget.OwnerDocument.CreateTextNode(value);
                nodeTarget.AppendChild(xt);
            }
            // These checks are independent ifs; only one can match since NodeType is fixed.
            if (nodeTarget.NodeType == XmlNodeType.Text)
            {
                ((XmlText)nodeTarget).Value = value;
            }
            if (nodeTarget.NodeType == XmlNodeType.Attribute)
            {
                ((XmlAttribute)nodeTarget).Value = value;
            }
            if (nodeTarget.NodeType == XmlNodeType.CDATA)
            {
                ((XmlCDataSection)nodeTarget).Value = value;
            }
        }
    }
}
