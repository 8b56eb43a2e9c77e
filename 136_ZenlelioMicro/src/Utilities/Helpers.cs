using System.IO;
using System.Linq;
using System.Reflection;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>General helpers.</summary>
    public static class Helpers
    {
        /// <summary>
        /// Creates an object from a source text "AssemblyName;Full.Type.Name" (or just a type name) with the type's
        /// parameterless constructor. The type is looked up in the named assembly, then in the loaded assemblies.
        /// </summary>
        public static object ObjectFromSource(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                throw new ArgumentNullException(nameof(source));
            }

            string assemblyName = null;
            string typeName = source.Trim();
            int separator = typeName.IndexOf(';');
            if (separator >= 0)
            {
                assemblyName = typeName.Substring(0, separator).Trim();
                typeName = typeName.Substring(separator + 1).Trim();
            }

            Type type = null;
            if (!string.IsNullOrEmpty(assemblyName))
            {
                try
                {
                    type = Assembly.Load(assemblyName).GetType(typeName, false);
                }
                catch (Exception ex) when (ex is FileNotFoundException || ex is FileLoadException || ex is BadImageFormatException)
                {
                    type = null;
                }
            }

            type ??= Type.GetType(typeName, false)
                     ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName, false)).FirstOrDefault(t => t != null);
            if (type == null)
            {
                throw new TypeLoadException("The type \"" + typeName + "\" of the source \"" + source + "\" was not found.");
            }

            return Activator.CreateInstance(type, true);
        }
    }
}
