/*
 * Reads, writes and splits application settings; FileUploadQueue calls ReadAppSettings on
 * settings.json to get its queue limit. The Extract methods derive the setting, XRM, app key and
 * proxy sections from a single AppSettings.
 */
using Zenlelio.PA.TWX.Shared.Domain.Configuration;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using Zenlelio.PA.TWX.Shared.Settings;

namespace Zenlelio.PA.TWX.Shared
{
    /// <summary>
    /// Interface for application settings file interactions
    /// </summary>
    public interface IAppSettingsIO
    {
        AppSettings ReadAppSettings(string fileName);
        bool WriteSettingsFile(Setting setting);
        bool WriteSettingsFile(Setting setting, string settingsFile);
        bool WriteAppKeyData(AppKeySettings appKeySettings);
        Setting ExtractSetting(AppSettings appSettings);
        XrmSetting ExtractXRMSettings(AppSettings appSettings);
        AppKeySettings ExtractAppKeyData(AppSettings appSettings);
        ProxySettings ExtractProxySettings(AppSettings appSettings);
        Setting ReadSettingsFile(string settingsFile);
    }
}
