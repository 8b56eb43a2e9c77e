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
