using System;
using System.Collections.Generic;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    /// <summary>
    /// Provides Update Signatures
    /// </summary>
    public interface IUpdateSignatureProvider
    {
        /// <summary>
        /// Gets Valid Update Signatures
        /// </summary>
        Dictionary<string, DateTime> GetOTACValidSignatures();
    }
}
