using System.Xml.Linq;

namespace Zenlelio.Micro
{
    /// <summary>Reads of <see cref="IXStorage"/> by path, by id and by name alone, and its copy.</summary>
    public static class XStorageStringExtensions
    {
        /// <summary>The text of the child element of the given name, or the default.</summary>
        public static string GetElementValue(this IXStorage storage, string name, string defaultValue)
        {
            return storage.GetElementValue<string>(name, defaultValue);
        }

        /// <summary>The text of the child element of the given name; null when there is none.</summary>
        public static object GetElementValue(this IXStorage storage, string name)
        {
            return storage.HasElement(name) ? storage.GetElementValue<string>(name, null) : null;
        }

        /// <summary>The element at the path of element names separated by '/'; null when one of them is missing.</summary>
        public static IXStorage FindPath(this IXStorage storage, string path)
        {
            var current = storage;
            foreach (var name in SplitPath(path))
            {
                current = current.HasElement(name) ? current.GetElement(name) : null;
                if (current == null)
                {
                    return null;
                }
            }

            return current;
        }

        /// <summary>The element at the path of element names separated by '/', created where missing.</summary>
        public static IXStorage OpenPath(this IXStorage storage, string path)
        {
            var current = storage;
            foreach (var name in SplitPath(path))
            {
                current = current.OpenElement(name);
            }

            return current;
        }

        /// <summary>The first child element whose Id attribute is the given id; null when there is none.</summary>
        public static IXStorage FindElementById(this IXStorage storage, string id)
        {
            return storage.GetElements(null).FirstOrDefault(e => e.HasAttribute("Id") && e.GetAttributeValue<string>("Id", null) == id);
        }

        /// <summary>A deep copy of the element.</summary>
        public static IXStorage Clone(this IXStorage storage)
        {
            return new XStorage(new XElement((XElement)storage.StorageElement));
        }

        private static string[] SplitPath(string path)
        {
            return (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
