/*
 * Base for editor factories whose views are WPF FrameworkElements. CreateView builds the model,
 * then the view, and stores the model as the view's DataContext. GetAdapter reads that DataContext
 * back to resolve adapters from the model.
 */
using System.Windows;
using calnera.analysis.core;
using calnera.ImageAbstraction;

namespace calnera.analysis.ui
{
    public abstract class FrameworkElementOperatorEditorFactory<TModel> : IOperationEditorFactory
        where TModel: class
    {
        public abstract bool SupportsOperation (OperationAdapter operationAdapter);

        protected abstract TModel CreateViewModel(Experiment experiment, Operation operation);
        protected abstract FrameworkElement CreateView(Experiment experiment, Operation operation, TModel viewModel);

        public object CreateView(Experiment experiment, Operation operation)
        {
            TModel model = CreateViewModel(experiment, operation);
            var view = CreateView(experiment, operation, model);
            // When the view is null, null is returned and the model is discarded.
            if (view != null)
            {
                view.DataContext = model;
            }
            return view;
        }

        public T GetAdapter<T>(Experiment experiment, Operation operation, object view)
            where T: class
        {
            var fe = view as FrameworkElement;
            if (fe != null)
            {
                // A view whose DataContext is not a TModel still reaches the overload, but with a
                // null model.
                var model = fe.DataContext as TModel;
                return GetAdapter<T>(view, model);
            }

            return null;
        }

        protected virtual T GetAdapter<T>(object view, TModel model)
            where T: class
            => Adaptable.GetAdapter<T>(model);
    }
}
