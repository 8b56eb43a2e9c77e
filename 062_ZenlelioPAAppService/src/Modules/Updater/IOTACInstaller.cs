using System.Collections.Generic;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    /// <summary>
    /// Over The Air Config Installer interface
    /// </summary>
    public interface IOTACInstaller
    {

        /// <summary>
        /// Installs the configuration update given its source files.
        /// </summary>
        /// <param name="sourceFiles">The source files.</param>
        void InstallConfigUpdate(List<string> sourceFiles);
    }
}
