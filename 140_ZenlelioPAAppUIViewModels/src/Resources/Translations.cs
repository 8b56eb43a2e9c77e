using System.Globalization;
using System.Resources;

namespace Zenlelio.PA.App.UI.ViewModels.Resources
{
    /// <summary>The tray application's UI texts (Translations.resx), looked up in the current UI culture.</summary>
    public static class Translations
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Zenlelio.PA.App.UI.ViewModels.Resources.Translations", typeof(Translations).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string AgentConnection_Text_DefaultTitle => ResourceManager.GetString(nameof(AgentConnection_Text_DefaultTitle), Culture);

        public static string AgentConnection_Text_ServiceConnectionConsentRequired => ResourceManager.GetString(nameof(AgentConnection_Text_ServiceConnectionConsentRequired), Culture);

        public static string MessageBoxTitleNoticeMessageTitle => ResourceManager.GetString(nameof(MessageBoxTitleNoticeMessageTitle), Culture);

        public static string SettingsWindow_NetworkTab => ResourceManager.GetString(nameof(SettingsWindow_NetworkTab), Culture);
    }
}
