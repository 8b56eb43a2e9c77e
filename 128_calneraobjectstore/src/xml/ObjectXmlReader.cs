/*
 * Parses XML in the layout ObjectXmlWriter produces back into StorageObject instances, lazily and
 * one object at a time. ReadAll walks the StorageObject children of the root and hands each one,
 * as a subtree reader, to ReadObject, which creates the object through StorageObjectFactory from
 * its type attribute, fills it from the other attributes and then routes its Tags, Geometries and
 * Layout children to their own readers. Bounds arrive as comma-separated integers and binary
 * payloads as base64 text. The owning flag given to the constructor decides whether Dispose also
 * disposes the wrapped XmlReader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.geometry;
using System.Xml;

namespace calnera.objectstore.xml
{
    public class ObjectXmlReader : IDisposable
    {

        public ObjectXmlReader(System.Xml.XmlReader xmlReader, bool ownsReader)
        {
            m_reader = xmlReader;
            m_ownsReader = ownsReader;
        }

        /// <summary>
        /// The returned instance owns the file reader and closes it on Dispose.
        /// </summary>
        public static ObjectXmlReader Create (string inputFilename)
        {
            System.Xml.XmlReader reader = System.Xml.XmlReader.Create(inputFilename);
            return new ObjectXmlReader(reader, true);
        }

        /// <summary>
        /// Being an iterator, this opens the file only when enumeration starts and closes it when
        /// enumeration completes or the enumerator is disposed, so ending a foreach early still
        /// closes it.
        /// </summary>
        public static IEnumerable<StorageObject> ReadDocument(string inputFilename)
        {
            using (ObjectXmlReader objReader = ObjectXmlReader.Create(inputFilename))
            {
                foreach (var obj in objReader.ReadAll())
                {
                    yield return obj;
                }
            }
        }

        public IEnumerable<StorageObject> ReadAll ()
        {
            // IsStartElement first skips the declaration, whitespace and comments, so a reader
            // fresh from Create works; any other root element yields nothing.
            if (!m_reader.IsStartElement(objectListElementName))
            {
                yield break;
            }
            m_reader.GetAttribute(versionAttrName);
            m_reader.MoveToElement();

            // Each object is read in full before it is yielded, but the parent reader is only
            // advanced past it by Close once the caller asks for the next item, and the parent
            // must not be moved while the subtree reader is open.
            if (m_reader.ReadToDescendant(objectElementName))
            {
                do
                {
                    XmlReader subReader = m_reader.ReadSubtree();

                    yield return ReadObject(subReader);
                    subReader.Close();
                } while (m_reader.ReadToNextSibling(xml.XmlUtil.Element_StorageObject));
            }
        }

        private StorageObject ReadObject(XmlReader reader)
        {
            // A subtree reader starts before its element; IsStartElement moves it onto
            // StorageObject.
            if (!reader.IsStartElement(objectElementName)) return null;

            // A missing type attribute reads as 0; when the factory gives null for the type,
            // ReadObject returns null and ReadAll yields that null as an item.
            int typeId = GetAttributeInt(reader, typeAttrName);
            StorageObject obj = StorageObjectFactory.CreateOrDefault(typeId);
            if (obj == null) return null;

            obj.Bounds = GetAttributeObjectBounds(reader, boundsAttrName);
            obj.Color = GetAttributeInt(reader, colorAttrName);
            obj.Id = GetAttributeLong(reader, idAttrName);
            obj.Name = GetAttributeString(reader, nameAttrName);
            obj.InternalScopeId = GetAttributeLong(reader, scopeAttrName);

            // The reader still sits on the last attribute read; ReadStartElement moves back to the
            // element and steps inside it.
            reader.ReadStartElement(); // StorageObject


            while (reader.IsStartElement())
            {
                string nodeName = reader.LocalName;
                // Children with other names are wrapped in a subtree and closed unparsed, which
                // skips them.
                XmlReader subReader = reader.ReadSubtree();

                if (nodeName == tagListElementName)
                {
                    this.ReadTags(subReader, obj);
                }

                if (nodeName == geometryListElementName)
                {
                    this.ReadGeometries(subReader, obj);
                }

                if (nodeName == trackLayoutElementName)
                {
                    if (obj is TrackObject trackObj)
                        this.ReadTrackLayout(subReader, trackObj);
                }
                subReader.Close();

                // Reading a child through a subtree can leave the reader on that child's end tag,
                // or on the child itself when it is empty; stepping past it lets IsStartElement see
                // the next sibling.
                if (reader.NodeType == XmlNodeType.EndElement || reader.IsEmptyElement)
                    reader.Read();
            }
            return obj;
        }

        private void ReadTags(XmlReader reader, StorageObject storageObject)
        {
            List<ObjectTag> tags = new List<ObjectTag>();

            // With no T element the object's Tags are left as the factory created them.
            if (!reader.ReadToDescendant(tagElementName))
            {
                return;
            }

            do
            {
                var name = reader.ReadElementContentAsString();
                // Tags take the object's ScopeID as it stands after the attributes above were
                // applied, since the XML stores only tag names.
                ObjectTag tag = new ObjectTag() { Name = name, ScopeID = storageObject.ScopeID };
                tags.Add(tag);
            } while (reader.IsStartElement(tagElementName) || reader.ReadToNextSibling(tagElementName));

            storageObject.Tags = tags;
        }

        private void ReadGeometries(XmlReader subReader, StorageObject storageObject)
        {
            List<calnera.objectstore.geometry.Geometry> geometries = new List<calnera.objectstore.geometry.Geometry>();

            if (!subReader.ReadToDescendant(geometryElementName))
            {
                return;
            }

            do
            {
                int type = GetAttributeInt(subReader, XmlUtil.Attr_Type);
                GetAttributeLong(subReader, XmlUtil.Attr_Id);
                GeometryBounds bounds = GetAttributeGeometryBounds(subReader, XmlUtil.Attr_Bounds);
                // The attribute reads left the reader on an attribute; ReadData needs it back on
                // the G element.
                subReader.MoveToElement();

                byte[] data = ReadData(subReader);

                // Geometries for which the factory gives null are dropped from the list.
                calnera.objectstore.geometry.Geometry geometry = GeometryFactory.CreateOrDefault(type, 0, bounds, data);

                if (geometry != null)
                {
                    geometries.Add(geometry);
                }

            } while (subReader.IsStartElement(geometryElementName) || subReader.ReadToNextSibling(geometryElementName));

            storageObject.Geometries = geometries;
        }

        private void ReadTrackLayout(XmlReader reader, TrackObject trackObject)
        {
            // The subtree reader starts before its element, so IsStartElement is what positions it
            // on Layout.
            if (reader.IsStartElement() && reader.LocalName == trackLayoutElementName)
            {
                byte[] data = ReadData(reader);
                trackObject.Layout = new TrackLayout() { Data = data };
            }
        }

        /// <summary>
        /// Decodes base64 content in 64 KiB chunks until a read returns 0, which also moves the
        /// reader past the element; e.g. 150 KiB of data arrives as 64, 64 and 22 KiB. An empty
        /// element gives a zero-length array.
        /// </summary>
        private static byte[] ReadData(XmlReader reader)
        {
            byte[] buffer = new byte[64 * 1024];

            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            int bytesRead = 0;
            while ((bytesRead = reader.ReadElementContentAsBase64(buffer, 0, 64 * 1024)) > 0)
            {
                ms.Write(buffer, 0, bytesRead);
            }

            return ms.ToArray();
        }


        private static long GetAttributeLong(XmlReader reader, string name)
        {
            // A missing attribute gives 0, while a present value that is not a whole number makes
            // ReadContentAsLong throw.
            if (reader.MoveToAttribute(name))
            {
                return reader.ReadContentAsLong();
            }
            return 0;
        }


        private static int GetAttributeInt(XmlReader reader, string name)
        {
            // Same rules as GetAttributeLong, and a value outside the int range also throws.
            if (reader.MoveToAttribute(name))
            {
                return reader.ReadContentAsInt();
            }
            return 0;
        }

        private static string GetAttributeString(XmlReader reader, string name)
        {
            // A missing attribute gives null, not an empty string.
            if (reader.MoveToAttribute(name))
            {
                return reader.Value;
            }
            return null;
        }

        /// <summary>
        /// Indices 0 to 7 follow the X1, X2, Y1, Y2, Z1, Z2, T1, T2 order ObjectXmlWriter joins
        /// them in; missing trailing values become 0.
        /// </summary>
        private static ObjectBounds GetAttributeObjectBounds(XmlReader reader, string name)
        {
            var ints = GetAttributeIntArray(reader, name);
            return new ObjectBounds()
            {
                X1 = ValueOrDefault(ints, 0),
                X2 = ValueOrDefault(ints, 1),
                Y1 = ValueOrDefault(ints, 2),
                Y2 = ValueOrDefault(ints, 3),
                Z1 = ValueOrDefault(ints, 4),
                Z2 = ValueOrDefault(ints, 5),
                T1 = ValueOrDefault(ints, 6),
                T2 = ValueOrDefault(ints, 7),

            };

        }

        private static GeometryBounds GetAttributeGeometryBounds(XmlReader reader, string name)
        {
            var ints = GetAttributeIntArray(reader, name);
            return new GeometryBounds()
            {
                X1 = ValueOrDefault(ints, 0),
                X2 = ValueOrDefault(ints, 1),
                Y1 = ValueOrDefault(ints, 2),
                Y2 = ValueOrDefault(ints, 3),
                Z1 = ValueOrDefault(ints, 4),
                Z2 = ValueOrDefault(ints, 5),
            };

        }

        private static int[] GetAttributeIntArray(XmlReader reader, string name)
        {
            // A missing attribute turns into a single 0, and parts that fail to parse also become
            // 0 because TryParse writes 0 on failure, so "4,x,9" gives {4, 0, 9}.
            var str = GetAttributeString(reader, name) ?? string.Empty;
            var parts = str.Split(',');
            var ints = new int[parts.Length];
            for (int i = 0; i < parts.Length; ++i)
            {
                int.TryParse(parts[i], out ints[i]);
            }
            return ints;
        }

        private static int ValueOrDefault(int[] array, int index)
        {
            // Short arrays are padded with 0, and values past the requested index are ignored.
            if (array.Length <= index) return 0;
            return array[index];

        }

        public void Dispose()
        {
            // The field is cleared even when the reader is not owned, so this instance no longer
            // touches it after Dispose.
            if (m_ownsReader)
            {
                m_reader?.Dispose();
            }
            m_reader = null;
        }

        /// <summary>
        /// The names come from XmlUtil, the same source ObjectXmlWriter uses, so both sides agree
        /// on the format.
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

        private XmlReader m_reader;
        private bool m_ownsReader;
    }
}
