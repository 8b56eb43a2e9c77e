/*
 * Supplies fixed UI timings; the consent hide delay is always two minutes.
 */
using System;
using Zenlelio.PA.App.UI.ViewModels.Shared;

namespace Zenlelio.PA.App.UI.Dependencies
{
    public class UserInterfaceSettings : IUserInterfaceSettings
    {
        public TimeSpan ConsentHideDelay => TimeSpan.FromMinutes(2);
    }
}
