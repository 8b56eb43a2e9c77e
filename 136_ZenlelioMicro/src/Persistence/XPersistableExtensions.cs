using System;
using System.IO;
using System.Xml.Linq;
using Zenlelio.Micro.Storage;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Loads and saves persistable objects as XML files.
    /// </summary>
    public static class XPersistableExtensions
    {
        /// <summary>The object saved under an element of the given name, as indented XML text.</summary>
        /// <summary>Copies the object into the target by saving it to XML and loading the target from that.</summary>
        public static void CopyViaXml(this IXPersistable source, IXPersistable target)
        {
            var storage = new XStorage("Copy");
            source.SaveToXml(storage);
            target.LoadFromXml(storage);
        }

        /// <summary>Appends a copy of the element as a child; returns the copy.</summary>
        public static IXStorage AddElement(this IXStorage storage, IXStorage element)
        {
            var copy = new System.Xml.Linq.XElement((System.Xml.Linq.XElement)element.StorageElement);
            ((System.Xml.Linq.XElement)storage.StorageElement).Add(copy);
            return new XStorage(copy);
        }

        /// <summary>Saves the object into this element; returns the element.</summary>
        public static IXStorage SaveElementData(this IXStorage storage, IXPersistable data)
        {
            data.SaveToXml(storage);
            return storage;
        }

        public static string GetXmlString(this IXPersistable persistable, string rootName)
        {
            XStorage storage = new XStorage(rootName);
            persistable.SaveToXml(storage);
            return ((XElement)storage.StorageElement).ToString(SaveOptions.None);
        }

        /// <summary>The object saved under an element of the given name, as XML text without indentation.</summary>
        public static string GetUnformattedXmlString(this IXPersistable persistable, string rootName)
        {
            XStorage storage = new XStorage(rootName);
            persistable.SaveToXml(storage);
            return ((XElement)storage.StorageElement).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Loads the object from XML text; empty text leaves it as it is.</summary>
        public static void LoadFromXmlString<T>(this T persistable, string xml) where T : IXPersistable
        {
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }

            persistable.LoadFromXml(new XStorage(XElement.Parse(xml)));
        }

        /// <summary>Sets the element's value from the object, converted as element values are.</summary>
        public static void SetValue(this IXStorage storage, object value)
        {
            storage.Value = value == null ? string.Empty : XStorage.ToString(value);
        }

        /// <summary>Writes the object's XML (the attributes and child nodes of its element) into the writer.</summary>
        public static void WriteXmlContent(this IXPersistable persistable, System.Xml.XmlWriter writer)
        {
            XStorage storage = new XStorage("Content");
            persistable.SaveToXml(storage);
            XElement element = (XElement)storage.StorageElement;
            foreach (XAttribute attribute in element.Attributes())
            {
                writer.WriteAttributeString(attribute.Name.LocalName, attribute.Name.NamespaceName, attribute.Value);
            }

            foreach (XNode node in element.Nodes())
            {
                node.WriteTo(writer);
            }
        }

        /// <summary>Reads the element the reader stands on and loads the object from it.</summary>
        public static void ReadXmlContent(this IXPersistable persistable, System.Xml.XmlReader reader)
        {
            reader.MoveToContent();
            XElement element = (XElement)XNode.ReadFrom(reader);
            persistable.LoadFromXml(new XStorage(element));
        }

        public static void LoadFromXmlFile(this IXPersistable persistable, IStorageItem storageItem)
        {
            LoadFromXmlFile(persistable.LoadFromXml, storageItem);
        }

        public static void LoadFromXmlFile(this IXPersistable persistable, string fileName)
        {
            LoadFromXmlFile(persistable.LoadFromXml, new FileStorageItem(fileName));
        }

        /// <summary>Reads the XML of the item and hands its root element to <paramref name="load"/>.</summary>
        public static void LoadFromXmlFile(Action<IXStorage> load, IStorageItem storageItem)
        {
            using (Stream stream = storageItem.OpenStream(StreamOpenMode.Read))
            {
                load(new XStorage(XDocument.Load(stream).Root));
            }
        }

        /// <summary>Writes the object as an XML file whose root element is <paramref name="rootName"/>.</summary>
        public static void SaveToXmlFile(this IXPersistable persistable, string rootName, IStorageItem storageItem)
        {
            var st = new XStorage(rootName);
            persistable.SaveToXml(st);
            using (Stream stream = storageItem.OpenStream(StreamOpenMode.Write))
            {
                new XDocument(new XDeclaration("1.0", "utf-8", null), (XElement)st.StorageElement).Save(stream);
            }
        }

        public static void SaveToXmlFile(this IXPersistable persistable, string rootName, string fileName)
        {
            SaveToXmlFile(persistable, rootName, new FileStorageItem(fileName));
        }
    }
}
