using System.Collections.Generic;
using System.Windows;

namespace Zenlelio.Micro
{
    /// <summary>A node of the XML exchange format: an element with attributes, a value and child elements.</summary>
    public interface IXStorage
    {
        /// <summary>The element name.</summary>
        string Name { get; }

        /// <summary>The text value of the element.</summary>
        string Value { get; set; }

        /// <summary>The underlying node (an <see cref="System.Xml.Linq.XElement"/>).</summary>
        object StorageElement { get; }

        /// <summary>True when every value is written, also the ones equal to their defaults.</summary>
        bool IsFullSave { get; set; }

        T GetValue<T>(T defaultValue);

        T GetConvertedValue<T>(T defaultValue);

        bool HasAttribute(string name);

        T GetAttributeValue<T>(string name, T defaultValue);

        T GetConvertedAttributeValue<T>(string name, T defaultValue);

        void SetAttributeValue(string name, object value);

        void SetConvertedAttributeValue<T>(string name, T value);

        /// <summary>True when the element has child elements.</summary>
        bool HasElements { get; }

        bool HasAttributes { get; }

        /// <summary>True when the element has no child elements, attributes or value.</summary>
        bool IsEmpty { get; }

        bool HasElement(string name);

        IXStorage GetElement(string name);

        /// <summary>The child elements of the given name; all child elements for null.</summary>
        IXStorage[] GetElements(string name = null);

        /// <summary>The first child element of the given name, created when missing.</summary>
        IXStorage OpenElement(string name);

        /// <summary>Appends a new child element.</summary>
        IXStorage AddElement(string name);

        /// <summary>Replaces the child element of the same name by a copy of the given element (appends it when missing).</summary>
        IXStorage SetElement(IXStorage element);

        void RemoveElement(string name);

        /// <summary>Removes all child nodes.</summary>
        void RemoveNodes();

        T GetElementValue<T>(string name, T defaultValue);

        T GetConvertedElementValue<T>(string name, T defaultValue);

        double[] GetConvertedDoubleArrayElementValue(string name);

        IXStorage SetElementValue(string name, object value);

        IXStorage SetConvertedElementValue<T>(string name, T value);

        IXStorage AddElementValue(string name, object value);

        IXStorage SetFormattedElementValue(string name, double value, int decimals = 3);

        IXStorage SetFormattedElementValue(string name, Point value, int decimals = 3);

        IXStorage SetFormattedElementValue(string name, Size value, int decimals = 3);

        /// <summary>Loads the persistable object from this element.</summary>
        void LoadElementData(IXPersistable data);

        /// <summary>Loads the persistable object from the child element of the given name; returns false (and leaves the object) when there is none.</summary>
        bool LoadElementData(string name, IXPersistable data);

        /// <summary>Saves the persistable object into the child element of the given name (created when missing, emptied first).</summary>
        IXStorage SaveElementData(string name, IXPersistable data);

        /// <summary>Saves the persistable object into a new child element of the given name.</summary>
        IXStorage SaveAddElementData(string name, IXPersistable data);

        /// <summary>Saves the object, or removes the element for null.</summary>
        void SaveElementDataOrRemoveElement(string name, IXPersistable data);

        /// <summary>Copies the attributes and child elements of the source into this element, replacing the ones of the same name.</summary>
        void MergeXmlContent(IXStorage source);

        /// <summary>Appends copies of the attributes and child elements of the source to this element.</summary>
        void MergeAddXmlContent(IXStorage source);
    }

    /// <summary>An object that loads and saves itself through an <see cref="IXStorage"/>.</summary>
    public interface IXPersistable
    {
        void LoadFromXml(IXStorage st);

        void SaveToXml(IXStorage st);
    }

    /// <summary>An object that makes a deep copy of itself.</summary>
    public interface IDeepCloneable
    {
        IDeepCloneable DeepClone();
    }

    /// <summary>A persistable object that makes a deep copy of itself.</summary>
    public interface IDeepCloneablePersistable : IDeepCloneable, IXPersistable
    {
        new IDeepCloneablePersistable DeepClone();
    }

    /// <summary>An object that writes itself as one XML element.</summary>
    public interface IXmlSerializableElement
    {
        void WriteElement(System.Xml.XmlWriter writer);
    }
}

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>Gives the guid under which an object is persisted.</summary>
    public interface IGetPersistenceGuid
    {
        System.Guid GetGuid();
    }
}
