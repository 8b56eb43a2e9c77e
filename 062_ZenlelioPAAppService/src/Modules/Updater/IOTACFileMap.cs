using System.Collections.Generic;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    /// <summary>
    /// Over The Air Config File Map interface
    /// </summary>
    public interface IOTACFileMap
    {

        /// <summary>
        /// Gets the collection of all the targets for specific source file received from the server.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>Returns the targets collection of the file.</returns>
        IEnumerable<string> GetTargetsForFile(string file);
    }
}
