using System;
using System.Collections.Generic;

namespace Zenlelio.PA.App.UI.ViewModels.Shared.Navigation
{
    public interface IViewModelMappingProvider
    {
        /// <summary>
        /// Pairs each view model type with its view type.
        /// </summary>
        IEnumerable<(Type viewModelType, Type viewType)> GetMappings();
    }
}
