/*
 * Text state whose message, icon and button switches all come from the caller, with the icon fixed
 * at construction.
 */
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification.States
{
    public class GenericIconWithTextState : InteractiveConnectionTextState
    {
        /// <summary>
        /// The settings flag comes before the close flag. OfflineState passes false, true, which
        /// disables settings and allows closing.
        /// </summary>
        public GenericIconWithTextState(string messageText, TrayIconState state, bool settingsEnabled, bool closeEnabled) : base(messageText)
        {
            Icon = state;
            AllowsClosing = closeEnabled;
            AllowsSettings = settingsEnabled;

        }

        public override TrayIconState Icon { get; }

    }
}
