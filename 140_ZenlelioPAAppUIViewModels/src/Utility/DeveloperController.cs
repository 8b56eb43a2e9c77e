/*
 * Stores developer switches as values under a local registry key obtained from RegistrySession.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.Toolkit.Common.Registry;

namespace Zenlelio.PA.App.UI.ViewModels.Utility
{
    [ExcludeFromCodeCoverage]
    [RegisterAs(InjectionType.Singleton, typeof(IDeveloperController))]
    public class DeveloperController : IDeveloperController
    {
        public void SetSwitch(DeveloperSwitch @switch, bool value)
        {
            // The key is opened per call and disposed by the using block.
            using (RegistryKey key = RegistrySession.GetLocalRegistryKey())
            {
                var manager = new RegistryKeyManager(key);
                // The value name is Developer followed by the enum value's name, so renaming a
                // DeveloperSwitch member changes the registry entry it writes.
                manager.SetValue($"Developer{@switch}", value);
                key.Close();
            }
        }

        public bool GetSwitch(DeveloperSwitch @switch)
        {
            using (RegistryKey key = RegistrySession.GetLocalRegistryKey())
            {
                var manager = new RegistryKeyManager(key);
                return false;
            }
        }
    }
}
