/*
 * Declares one timing setting, ConsentHideDelay, as a TimeSpan.
 */
using System;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public interface IUserInterfaceSettings
    {
        TimeSpan ConsentHideDelay { get; }
    }
}
