/*
 * Declares the source that lists the settings tabs.
 */
using System.Collections.Generic;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Settings
{
    public interface ISettingsTabProvider
    {
        IEnumerable<ISettingsTab> GetTabs();
    }
}
