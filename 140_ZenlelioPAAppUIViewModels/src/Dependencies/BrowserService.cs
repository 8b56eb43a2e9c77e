/*
 * Opens a URL in an external program for callers of IBrowserService, and reports through its bool
 * result whether a launch attempt got through without throwing.
 */
using System;
using System.Diagnostics;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.Toolkit.Common.Utility;

namespace Zenlelio.PA.App.UI.ViewModels.Dependencies
{
    [RegisterAs(InjectionType.Singleton, typeof(IBrowserService))]
    public class BrowserService: IBrowserService
    {
        private static readonly NLog.ILogger Log = NLog.LogManager.GetLogger(nameof(BrowserService));
        
        /// <summary>
        /// A null uri throws before the try block, so it is neither logged nor swallowed. Otherwise
        /// the first Process.Start call that does not throw returns true.
        /// </summary>
        public bool OpenUrl(string uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            
            try
            {
                Process.Start("explorer", uri);
                return true;
            }
            catch (Exception e)
            {
                // Reached only if launching "explorer" throws. IExplorer.exe is then tried with
                // the same uri, and false is returned only when that throws as well.
                Log.Error(e, "Attempt to open url {Url} with Process.Start", uri);
                
                try
                {
                    Process.Start("IExplorer.exe", uri);
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Attempt to open url {Url} with IExplorer.exe", uri);
                    return false;
                }
            }
        }
    }
}
