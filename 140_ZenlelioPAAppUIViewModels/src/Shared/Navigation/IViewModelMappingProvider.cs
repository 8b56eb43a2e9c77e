using System;
using System.Collections.Generic;

namespace Zenlelio.PA.App.UI.ViewModels.Shared.Navigation
{
    public interface IViewModelMappingProvider
    {
        /// <summary>
        /// Pairs each view type with its view model type.
        /// </summary>
        IEnumerable<(Type view, Type viewModel)> GetMappings();
    }
}
