using System.Diagnostics;
using System.Reflection;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// The running program: its product name, version and company, taken from the entry assembly
    /// (this library when there is none). Metadata paths starting with "ApplicationInfo." read it.
    /// </summary>
    public sealed class ApplicationInfo
    {
        private static readonly Lazy<ApplicationInfo> lazy = new Lazy<ApplicationInfo>(() => new ApplicationInfo(Assembly.GetEntryAssembly() ?? typeof(ApplicationInfo).Assembly));

        private ApplicationInfo(Assembly assembly)
        {
            var name = assembly.GetName();
            Product = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? name.Name;
            Company = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;
            Version = name.Version ?? new Version(0, 0);
            var location = assembly.Location;
            FileVersion = string.IsNullOrEmpty(location) ? Version.ToString() : FileVersionInfo.GetVersionInfo(location).FileVersion ?? Version.ToString();
        }

        public static ApplicationInfo Instance => lazy.Value;

        public string Product { get; }

        public string Company { get; }

        public Version Version { get; }

        public string FileVersion { get; }
    }
}
