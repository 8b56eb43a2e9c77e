/*
 * Creates the window for a view model from the mappings of all providers. The constructor flattens
 * every provider's pairs once into a lookup keyed by view model type. Compose creates the mapped
 * window and sets the view model as its DataContext. It returns null when no mapping yields a
 * Window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NLog;
using Zenlelio.PA.App.UI.ViewModels;
using Zenlelio.PA.App.UI.ViewModels.Properties;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;

namespace Zenlelio.PA.App.UI.Dependencies
{
    public class WindowComposer : IWindowComposer
    {
        private static readonly ILogger Log = LogManager.GetLogger("WindowComposer");

        private readonly ILookup<Type, (Type viewModelType, Type viewType)> _mappingLookup;

        public WindowComposer([NotNull] IEnumerable<IViewModelMappingProvider> mappingProviders)
        {
            if(mappingProviders == null)
            {
                throw new ArgumentNullException(nameof(mappingProviders));
            }

            _mappingLookup = mappingProviders
                .SelectMany(d => d.GetMappings())
                .ToLookup(tuple => tuple.viewModelType);
        }

        public Window Compose(IWindowViewModel viewModel)
        {
            Window window = null;
            // Looks up by exact runtime type; an unknown type gives an empty sequence, not an
            // exception.
            foreach (var classMapping in _mappingLookup[viewModel.GetType()])
            {
                if (window != null)
                {
                    Log.Warn("Ambigious mapping for {From}. There are multiple types which register as Window representation of {To}",
                        classMapping.viewModelType, classMapping.viewType);
                }

                // The first mapping, in provider order, whose type creates a Window wins. A type
                // that is not a Window yields null here, so the next mapping is tried.
                // CreateInstance needs a parameterless constructor.
                window = window ?? Activator.CreateInstance(classMapping.viewType) as Window;
            }

            if (window != null)
            {
                window.DataContext = viewModel;
            }
            return window;
        }
    }
}
