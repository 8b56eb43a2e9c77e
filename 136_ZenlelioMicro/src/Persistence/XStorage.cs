using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

namespace Zenlelio.Micro
{
    /// <summary>The <see cref="IXStorage"/> over an <see cref="XElement"/>.</summary>
    public class XStorage : IXStorage
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private readonly XElement element;

        public XStorage(string name)
            : this(new XElement(name))
        {
        }

        public XStorage(XElement element)
        {
            this.element = element ?? throw new ArgumentNullException(nameof(element));
        }

        public static XStorage Parse(string xml)
        {
            return new XStorage(XElement.Parse(xml));
        }

        public XElement Element => this.element;

        public string Name => this.element.Name.LocalName;

        public string Value
        {
            get => this.element.HasElements ? string.Concat(this.element.Nodes().OfType<XText>().Select(t => t.Value)) : this.element.Value;
            set => this.element.Value = value ?? string.Empty;
        }

        public string InnerText => this.element.Value;

        public object StorageElement => this.element;

        public bool IsFullSave { get; set; }

        public T GetValue<T>(T defaultValue) => FromString(this.element.Value, defaultValue);

        public T GetConvertedValue<T>(T defaultValue) => FromString(this.element.Value, defaultValue);

        public bool HasAttribute(string name) => this.element.Attribute(name) != null;

        public T GetAttributeValue<T>(string name, T defaultValue)
        {
            var attribute = this.element.Attribute(name);
            return attribute == null ? defaultValue : FromString(attribute.Value, defaultValue);
        }

        public T GetConvertedAttributeValue<T>(string name, T defaultValue) => GetAttributeValue(name, defaultValue);

        public void SetAttributeValue(string name, object value)
        {
            this.element.SetAttributeValue(name, value == null ? null : ToString(value));
        }

        public void SetConvertedAttributeValue<T>(string name, T value) => this.SetAttributeValue(name, value);

        public bool HasElements => this.element.HasElements;

        public bool HasAttributes => this.element.HasAttributes;

        public bool IsEmpty => !this.element.HasElements && !this.element.HasAttributes && string.IsNullOrEmpty(this.element.Value);

        public bool HasElement(string name) => this.element.Element(name) != null;

        public IXStorage GetElement(string name)
        {
            var child = this.element.Element(name);
            return child == null ? null : this.Wrap(child);
        }

        public IXStorage[] GetElements(string name)
        {
            var children = name == null ? this.element.Elements() : this.element.Elements(name);
            return children.Select(this.Wrap).ToArray();
        }

        public IXStorage OpenElement(string name)
        {
            return this.GetElement(name) ?? this.AddElement(name);
        }

        public IXStorage AddElement(string name)
        {
            var child = new XElement(name);
            this.element.Add(child);
            return this.Wrap(child);
        }

        public IXStorage SetElement(IXStorage element)
        {
            var copy = new XElement(ToXElement(element));
            var existing = this.element.Element(copy.Name);
            if (existing != null)
            {
                existing.ReplaceWith(copy);
            }
            else
            {
                this.element.Add(copy);
            }

            return this.Wrap(copy);
        }

        public void RemoveElement(string name)
        {
            this.element.Elements(name).Remove();
        }

        public void RemoveNodes()
        {
            this.element.RemoveNodes();
        }

        public T GetElementValue<T>(string name, T defaultValue)
        {
            var child = this.element.Element(name);
            return child == null ? defaultValue : FromString(child.Value, defaultValue);
        }

        public T GetConvertedElementValue<T>(string name, T defaultValue) => GetElementValue(name, defaultValue);

        public double[] GetConvertedDoubleArrayElementValue(string name)
        {
            var child = this.element.Element(name);
            if (child == null)
            {
                return new double[0];
            }

            return child.Value.Split(new[] { ' ', ',', ';', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => double.Parse(v, NumberStyles.Float, Inv)).ToArray();
        }

        public IXStorage SetElementValue(string name, object value)
        {
            var child = this.OpenElement(name);
            child.Value = value == null ? string.Empty : ToString(value);
            return child;
        }

        public IXStorage SetConvertedElementValue<T>(string name, T value) => this.SetElementValue(name, value);

        public IXStorage AddElementValue(string name, object value)
        {
            var child = this.AddElement(name);
            child.Value = value == null ? string.Empty : ToString(value);
            return child;
        }

        public IXStorage SetFormattedElementValue(string name, double value, int decimals = 3)
        {
            return this.SetElementValue(name, Math.Round(value, decimals).ToString("R", Inv));
        }

        public IXStorage SetFormattedElementValue(string name, Point value, int decimals = 3)
        {
            return this.SetElementValue(name, new Point(Math.Round(value.X, decimals), Math.Round(value.Y, decimals)));
        }

        public IXStorage SetFormattedElementValue(string name, Size value, int decimals = 3)
        {
            return this.SetElementValue(name, new Size(Math.Round(value.Width, decimals), Math.Round(value.Height, decimals)));
        }

        public void LoadElementData(IXPersistable data)
        {
            data?.LoadFromXml(this);
        }

        public bool LoadElementData(string name, IXPersistable data)
        {
            var child = this.GetElement(name);
            if (child == null || data == null)
            {
                return false;
            }

            data.LoadFromXml(child);
            return true;
        }

        public IXStorage SaveElementData(string name, IXPersistable data)
        {
            var child = this.OpenElement(name);
            child.RemoveNodes();
            ((XElement)child.StorageElement).RemoveAttributes();
            data?.SaveToXml(child);
            return child;
        }

        public IXStorage SaveAddElementData(string name, IXPersistable data)
        {
            var child = this.AddElement(name);
            data?.SaveToXml(child);
            return child;
        }

        public void SaveElementDataOrRemoveElement(string name, IXPersistable data)
        {
            if (data == null)
            {
                this.RemoveElement(name);
            }
            else
            {
                this.SaveElementData(name, data);
            }
        }

        public void MergeXmlContent(IXStorage source)
        {
            var from = ToXElement(source);
            if (from == null || from == this.element)
            {
                return;
            }

            foreach (var attribute in from.Attributes())
            {
                this.element.SetAttributeValue(attribute.Name, attribute.Value);
            }

            foreach (var child in from.Elements().ToList())
            {
                this.element.Elements(child.Name).Remove();
            }

            foreach (var child in from.Elements().ToList())
            {
                this.element.Add(new XElement(child));
            }

            if (!from.HasElements && !string.IsNullOrEmpty(from.Value) && !this.element.HasElements)
            {
                this.element.Value = from.Value;
            }
        }

        public void MergeAddXmlContent(IXStorage source)
        {
            var from = ToXElement(source);
            if (from == null || from == this.element)
            {
                return;
            }

            foreach (var attribute in from.Attributes())
            {
                this.element.SetAttributeValue(attribute.Name, attribute.Value);
            }

            foreach (var child in from.Elements().ToList())
            {
                this.element.Add(new XElement(child));
            }
        }

        public override string ToString() => this.element.ToString();

        private IXStorage Wrap(XElement child) => new XStorage(child) { IsFullSave = this.IsFullSave };

        internal static XElement ToXElement(IXStorage storage) => storage?.StorageElement as XElement;

        /// <summary>The invariant text of a value: numbers round-trip, booleans in lower case, other types through their type converter.</summary>
        internal static string ToString(object value)
        {
            switch (value)
            {
                case string s:
                    return s;
                case bool b:
                    return b ? "true" : "false";
                case double d:
                    return d.ToString("R", Inv);
                case float f:
                    return f.ToString("R", Inv);
                case DateTime dt:
                    return XmlConvert.ToString(dt, XmlDateTimeSerializationMode.RoundtripKind);
                case Enum e:
                    return e.ToString();
                case double[] da:
                    return string.Join(" ", da.Select(v => v.ToString("R", Inv)));
                case IFormattable fo:
                    var converter = TypeDescriptor.GetConverter(value.GetType());
                    if (converter.CanConvertTo(typeof(string)) && converter.GetType() != typeof(TypeConverter))
                    {
                        return converter.ConvertToInvariantString(value);
                    }

                    return fo.ToString(null, Inv);
                default:
                    return TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
            }
        }

        /// <summary>Reads a value written by <see cref="ToString(object)"/>; a text that does not convert gives the default.</summary>
        internal static T FromString<T>(string text, T defaultValue)
        {
            if (text == null)
            {
                return defaultValue;
            }

            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(string))
            {
                return (T)(object)text;
            }

            if (type == typeof(object))
            {
                return (T)(object)text;
            }

            try
            {
                object result;
                if (type.IsEnum)
                {
                    result = Enum.Parse(type, text.Trim(), true);
                }
                else if (type == typeof(bool))
                {
                    var t = text.Trim();
                    result = t == "1" || string.Equals(t, "true", StringComparison.OrdinalIgnoreCase);
                    if (!(bool)result && t != "0" && !string.Equals(t, "false", StringComparison.OrdinalIgnoreCase))
                    {
                        return defaultValue;
                    }
                }
                else if (type == typeof(DateTime))
                {
                    result = XmlConvert.ToDateTime(text.Trim(), XmlDateTimeSerializationMode.RoundtripKind);
                }
                else if (type == typeof(Guid))
                {
                    result = new Guid(text.Trim());
                }
                else if (type.IsPrimitive || type == typeof(decimal))
                {
                    if (text.Trim().Length == 0)
                    {
                        return defaultValue;
                    }

                    result = Convert.ChangeType(text.Trim(), type, Inv);
                }
                else if (type == typeof(double[]))
                {
                    result = text.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, NumberStyles.Float, Inv)).ToArray();
                }
                else
                {
                    result = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
                }

                return (T)result;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException || ex is NotSupportedException)
            {
                return defaultValue;
            }
        }
    }

    /// <summary>Helpers over <see cref="IXStorage"/>.</summary>
    public static class XStorageExtensions
    {
        /// <summary>Element names compare by ordinal.</summary>
        public static readonly StringComparer NameComparer = StringComparer.Ordinal;

        /// <summary>Saves the object when <paramref name="save"/> is true and the object is set, else removes the element.</summary>
        public static void SaveElementDataOrRemoveElement(this IXStorage storage, string name, IXPersistable data, bool save)
        {
            if (save && data != null)
            {
                storage.SaveElementData(name, data);
            }
            else
            {
                storage.RemoveElement(name);
            }
        }

        public static void SaveElementDataOrRemoveElement(IXStorage storage, string name, IXPersistable data)
        {
            storage.SaveElementDataOrRemoveElement(name, data);
        }

        public static void MergeAddXmlContent(IXStorage storage, IXStorage source)
        {
            storage.MergeAddXmlContent(source);
        }
    }
}
