/*
 * Declares which window type displays each window view model. WindowComposer collects these pairs
 * and matches them against the exact runtime type of a view model. A subclass of a listed view
 * model therefore finds no window.
 */
using System;
using System.Collections.Generic;
using Zenlelio.PA.App.UI.ViewModels.Features.Legal;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;
using Zenlelio.PA.App.UI.ViewModels.Features.Settings;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;
using Zenlelio.PA.App.UI.Views.Features.Legal;
using Zenlelio.PA.App.UI.Views.Features.Notification;
using Zenlelio.PA.App.UI.Views.Features.Settings;

namespace Zenlelio.PA.App.UI.Dependencies
{
    public class ViewModelMappings : IViewModelMappingProvider
    {
        public IEnumerable<(Type viewModelType, Type viewType)> GetMappings()
        {
            yield return (typeof(NotificationHostViewModel), typeof(NotificationHostWindow));
            yield return (typeof(SettingsWindowViewModel), typeof(SettingsWindow));
            yield return (typeof(PdfConfirmWindowViewModel), typeof(PdfConfirmWindow));
        }
    }
}
