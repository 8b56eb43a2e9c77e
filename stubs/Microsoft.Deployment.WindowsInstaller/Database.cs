// Stand-in for Microsoft.Deployment.WindowsInstaller (WiX DTF), which is not served here. The real
// Database reads an .msi through msi.dll (Windows Installer). On a machine without it, opening a
// database fails as it would with a broken installer: the constructor checks the file and every
// query throws InstallerException.
using System;
using System.IO;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class InstallerException : Exception
    {
        public InstallerException(string message) : base(message)
        {
        }
    }

    public class Database : IDisposable
    {
        public Database(string filePath)
        {
            if (!File.Exists(filePath))
                throw new InstallerException($"The installer database '{filePath}' could not be opened.");
            FilePath = filePath;
        }

        public string FilePath { get; }

        public object ExecuteScalar(string sql)
        {
            throw new InstallerException("Windows Installer (msi.dll) is not available to query " + FilePath + ".");
        }

        public void Dispose()
        {
        }
    }
}
