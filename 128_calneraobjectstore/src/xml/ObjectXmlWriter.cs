/*
 * Serializes StorageObject instances to XML in the layout ObjectXmlReader parses: a StorageObjects
 * root carrying a version attribute, then one StorageObject element per object with its scalar
 * values as attributes and optional Tags, Geometries and Layout children, binary data written as
 * base64. Calls must come in the order WriteStartObjectList, any number of WriteStorageObject,
 * then WriteEndObjectList, which WriteAll performs in one go. The Create methods build an owned
 * XmlWriter, and the owning flag decides whether Dispose disposes it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using calnera.objectstore.geometry;
using System.Xml;

namespace calnera.objectstore.xml 
{

    public class ObjectXmlWriter : IDisposable
    {

        public ObjectXmlWriter(System.Xml.XmlWriter xmlWriter, bool ownsWriter)
        {
            m_writer = xmlWriter;
            m_ownsWriter = ownsWriter;
        }

        /// <summary>
        /// Indented output; the file writer is owned and closed by Dispose.
        /// </summary>
        public static ObjectXmlWriter Create (string outputFilename)
        {
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            XmlWriter m_writer = System.Xml.XmlWriter.Create(outputFilename, settings);
            return new ObjectXmlWriter(m_writer, true);
        }

        public static ObjectXmlWriter Create(StringBuilder stringBuilder)
        {
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            XmlWriter m_writer = System.Xml.XmlWriter.Create(stringBuilder, settings);
            return new ObjectXmlWriter(m_writer, true);
        }

        /// <summary>
        /// Fragment conformance allows StorageObject elements without the root list, or several
        /// top-level elements; unlike the other factories the output is not indented.
        /// </summary>
        public static ObjectXmlWriter CreateFragment(StringBuilder stringBuilder)
        {
            var settings = new XmlWriterSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;

            XmlWriter m_writer = XmlWriter.Create(stringBuilder, settings);
            return new ObjectXmlWriter(m_writer, true);
        }


        /// <summary>
        /// Exposes the wrapped writer so callers can add their own content between the calls here;
        /// it is null after Dispose.
        /// </summary>
        public System.Xml.XmlWriter Writer
        {
            get
            {
                return m_writer;
            }
        }


        public void WriteAll(IEnumerable<StorageObject> storageObjects)
        {

            this.WriteStartObjectList();
            foreach (var obj in storageObjects)
            {
                this.WriteStorageObject(obj);
            }
            this.WriteEndObjectList();
        }

        public void WriteStartObjectList()
        {
            m_writer.WriteStartElement(objectListElementName);
            m_writer.WriteAttributeString(versionAttrName, "3.1");
        }

        public void WriteEndObjectList()
        {
            m_writer.WriteEndElement();
        }

        /// <summary>
        /// Attribute order does not matter to ObjectXmlReader, which looks attributes up by name.
        /// </summary>
        public void WriteStorageObject(StorageObject storageObject){

            m_writer.WriteStartElement(objectElementName);
            this.WriteAttribute(idAttrName, storageObject.Id);
            this.WriteAttribute(boundsAttrName, storageObject.Bounds);
            this.WriteAttribute(colorAttrName, storageObject.Color);
            this.WriteAttribute(nameAttrName, storageObject.Name);
            this.WriteAttribute(scopeAttrName, storageObject.InternalScopeId);
            this.WriteAttribute(typeAttrName, storageObject.NumericTypeId);

            // Child elements follow all attributes, since XmlWriter rejects an attribute once a
            // child has started; tags come before geometries and the layout.
            this.WriteTags(storageObject);
            this.WriteGeometries(storageObject);


            // Only TrackObject instances get a Layout element, and only when their Layout is not
            // null.
            if (storageObject is TrackObject trackObject)
            {
                this.WriteTrackLayout(trackObject.Layout);
            }
            m_writer.WriteEndElement();
        }

        private void WriteGeometries(StorageObject storageObject)
        {
            // A null list writes nothing, while an empty list writes an empty Geometries element.
            if (storageObject.Geometries == null)
            {
                return;
            }

            this.m_writer.WriteStartElement(geometryListElementName);

            foreach (var geometry in storageObject.Geometries)
            {
                this.m_writer.WriteStartElement(geometryElementName);
                // Unlike an object, a geometry carries id, type and bounds but no color, name or
                // scope.
                this.WriteAttribute(idAttrName, geometry.Id);
                this.WriteAttribute(typeAttrName, geometry.NumericTypeId);
                this.WriteAttribute(boundsAttrName, geometry.Bounds);
                this.WriteData(geometry.Data);
                this.m_writer.WriteEndElement();
            }

            this.m_writer.WriteEndElement();
        }

        private void WriteTags(StorageObject storageObject)
        {
            if (storageObject.Tags == null)
            {
                return;
            }

            this.m_writer.WriteStartElement(tagListElementName);
            foreach (var tag in storageObject.Tags)
            {
                // Only tag names are written; ObjectXmlReader gives each tag it reads the scope of
                // its object.
                this.m_writer.WriteElementString(tagElementName, tag.Name);
            }

            this.m_writer.WriteEndElement();
        }

        private void WriteTrackLayout(TrackLayout layout)
        {
            if (layout == null)
            {
                return;
            }

            this.m_writer.WriteStartElement(trackLayoutElementName);
            WriteData(layout.Data);
            this.m_writer.WriteEndElement();
        }

        private void WriteAttribute(string name, string value)
        {
            m_writer.WriteAttributeString(name, value);
        }
        /// <summary>
        /// WriteValue writes the number as culture-independent XML text, which ReadContentAsLong
        /// and ReadContentAsInt parse back on the reader side.
        /// </summary>
        private void WriteAttribute(string name, long value)
        {
            m_writer.WriteStartAttribute(name);
            m_writer.WriteValue(value);
            m_writer.WriteEndAttribute();
        }

        private void WriteAttribute(string name, ObjectBounds bounds)
        {
            // Eight values in the fixed order X1, X2, Y1, Y2, Z1, Z2, T1, T2, e.g.
            // "0,10,0,20,0,0,5,6"; GetAttributeObjectBounds reads them back by position.
            string value = string.Join(",", new int[] {bounds.X1, bounds.X2, bounds.Y1, bounds.Y2, bounds.Z1, bounds.Z2, bounds.T1, bounds.T2});
            this.m_writer.WriteStartAttribute(name);
            this.m_writer.WriteValue(value);
            this.m_writer.WriteEndAttribute();
        }

        private void WriteAttribute(string name, calnera.objectstore.geometry.GeometryBounds bounds)
        {
            // Six values, as for object bounds but without T1 and T2.
            string value = string.Join(",", new int[] { bounds.X1, bounds.X2, bounds.Y1, bounds.Y2, bounds.Z1, bounds.Z2});
            this.m_writer.WriteStartAttribute(name);
            this.m_writer.WriteValue(value);
            this.m_writer.WriteEndAttribute();
        }


        private void WriteData(byte[] data)
        {
            // A null array leaves the enclosing element empty, which ObjectXmlReader reads back as
            // a zero-length array.
            if (data != null)
            {
                this.m_writer.WriteBase64(data, 0, data.Length);
            }
        }

        public void Dispose()
        {
            // Disposing the XmlWriter flushes pending output; a writer that is not owned must be
            // flushed or disposed by its caller.
            if (m_ownsWriter && m_writer != null)
            {
                m_writer.Dispose();

            }
            m_writer = null;
        }

        /// <summary>
        /// Shared with ObjectXmlReader through XmlUtil.
        /// </summary>
        private const string objectListElementName = XmlUtil.Element_StorageObjectList;
        private const string objectElementName = XmlUtil.Element_StorageObject;
        private const string tagListElementName = XmlUtil.Element_TagList;
        private const string tagElementName = XmlUtil.Element_Tag;
        private const string geometryListElementName = XmlUtil.Element_GeometryList;
        private const string geometryElementName = XmlUtil.Element_Geometry;
        private const string trackLayoutElementName = XmlUtil.Element_Layout;
        private const string versionAttrName = XmlUtil.Attr_Version;
        private const string typeAttrName = XmlUtil.Attr_Type;
        private const string boundsAttrName = XmlUtil.Attr_Bounds;
        private const string colorAttrName = XmlUtil.Attr_Color;
        private const string idAttrName = XmlUtil.Attr_Id;
        private const string nameAttrName = XmlUtil.Attr_Name;
        private const string scopeAttrName = XmlUtil.Attr_Scope;

        private XmlWriter m_writer;
        private bool m_ownsWriter;
    }
}
