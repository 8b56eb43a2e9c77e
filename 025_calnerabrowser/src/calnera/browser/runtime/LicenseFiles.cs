using System.Collections.Generic;

namespace calnera.browser.runtime
{
    /// <summary>A legal-notes file that ships with the program or a plug-in.</summary>
    public class LicenseFile
    {
        public LicenseFile(string name, string url)
        {
            Name = name;
            Url = url;
        }

        /// <summary>The name the file is listed under.</summary>
        public string Name { get; }

        /// <summary>The path of the file.</summary>
        public string Url { get; }
    }

    /// <summary>Lists the legal-notes files of a part of the program.</summary>
    public interface ILicenseFileProvider
    {
        IEnumerable<LicenseFile> GetLicenseFiles();
    }
}
