using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Zenlelio.PA.Toolkit.Common.Utility
{
    /// <summary>
    /// Reads files embedded in an assembly's manifest by their name below a namespace prefix, e.g.
    /// prefix "A.B" and name "Features.licenses.csv" read the resource "A.B.Features.licenses.csv".
    /// </summary>
    public class ManifestFileLoader
    {
        private readonly Assembly _assembly;
        private readonly string _prefix;

        public ManifestFileLoader(Assembly assembly, string prefix)
        {
            _assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
            _prefix = prefix ?? string.Empty;
        }

        /// <summary>Throws FileNotFoundException when the assembly holds no such resource.</summary>
        public Stream GetStream(string name)
        {
            var resourceName = _prefix.Length == 0 ? name : _prefix + "." + name;
            return _assembly.GetManifestResourceStream(resourceName)
                   ?? throw new FileNotFoundException($"The assembly {_assembly.GetName().Name} has no embedded file {resourceName}.", resourceName);
        }

        public StreamReader GetReader(string name)
        {
            return new StreamReader(GetStream(name), Encoding.UTF8, true);
        }
    }
}
