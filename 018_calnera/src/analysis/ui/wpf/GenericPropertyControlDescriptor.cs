/*
 * Connects one operation type to its settings UI through a caller-supplied view-model factory.
 * CreateSettingsControl builds a complete Windows Forms control around a new view model.
 * CreateViewModel and CreateView serve the WPF editor factory base class instead. Every entry
 * point first checks that the operation is a TOperation and returns null otherwise. The control
 * class is chosen with preview awareness checked first, then whether the view model offers a
 * context menu.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysis.ui.wpf.deprecated;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Descriptor to create <see cref="GenericControl"/>s or <see cref="BasicPropertyOperationControl{TOperation}"/>s.
    /// </summary>
    /// <typeparam name="TOperation"></typeparam>
    public class GenericPropertyControlDescriptor<TOperation> : FrameworkElementOperatorEditorFactory<GenericViewModelBase<TOperation>>, IOperationSettingsDescriptor
        where TOperation : Operation
    {
        /// <summary>
        /// Required: both constructors throw ArgumentNullException when it is null.
        /// </summary>
        readonly Func<Experiment, TOperation, GenericViewModelBase<TOperation>> m_viewModelCreationFunc;

        /// <summary>
        /// Optional: when it is null, CreateView falls back to a plain GenericControl.
        /// </summary>
        readonly Func<GenericViewModelBase<TOperation>, FrameworkElement> m_wpfViewCreationFunc;

        /// <summary>
        /// Create a <see cref="GenericPropertyControlDescriptor{TOperation}"/> with
        /// <see cref="GenericControl"/> as <see cref="UserControl"/>.
        /// </summary>
        /// <param name="viewModelCreationFunc"></param>
        public GenericPropertyControlDescriptor(Func<Experiment, TOperation, GenericViewModelBase<TOperation>> viewModelCreationFunc)
        {
            m_viewModelCreationFunc = viewModelCreationFunc ?? throw new ArgumentNullException(nameof(viewModelCreationFunc));

            m_wpfViewCreationFunc = null;
        }

        /// <summary>
        /// Create a <see cref="GenericPropertyControlDescriptor{TOperation}"/> with
        /// custom WPF view elements.
        /// </summary>
        /// <param name="viewModelCreationFunc"></param>
        /// <param name="wpfViewCreationFunc"></param>
        public GenericPropertyControlDescriptor(Func<Experiment, TOperation, GenericViewModelBase<TOperation>> viewModelCreationFunc, Func<GenericViewModelBase<TOperation>, FrameworkElement> wpfViewCreationFunc)
        {
            m_viewModelCreationFunc = viewModelCreationFunc ?? throw new ArgumentNullException(nameof(viewModelCreationFunc));

            m_wpfViewCreationFunc = wpfViewCreationFunc;
        }

        /// <summary>
        /// Creates a new view model on every call, so repeated calls do not share state between
        /// controls.
        /// </summary>
        public Control CreateSettingsControl(Experiment experiment,
            Operation operation)
        {
            if (operation is TOperation genericOperation)
            {
                var viewModel = m_viewModelCreationFunc(experiment, genericOperation);

                BasicPropertyOperationControl<TOperation> control;

                // This check comes first, so a preview-aware operation gets
                // PropertyOperationControl even when its view model also implements
                // IContextMenuViewModel.
                if (operation is calnera.analysis.preview.IPreviewAwareOperation)
                {
                    control = new PropertyOperationControl<TOperation>();
                }
                else if (viewModel is IContextMenuViewModel)
                {
                    control = new ToolContextMenuPropertyOperationControl<TOperation>();
                }
                else
                {
                    control = new BasicPropertyOperationControl<TOperation>();
                }

                // The control receives the experiment, the typed operation and the new view model
                // before it is returned.
                control.SetOperation(experiment, genericOperation, viewModel, null);

                return control;
            }

            return null;
        }

        public override bool SupportsOperation(OperationAdapter operationAdapter)
        {
            // Support depends only on the runtime type of the adapter's operation.
            return operationAdapter.Operation is TOperation;
        }

        protected override GenericViewModelBase<TOperation> CreateViewModel(Experiment experiment, Operation operation)
        {
            if (operation is TOperation genericOperation)
            {
                // Each call builds a separate view model; the base factory passes it on to
                // CreateView.
                return m_viewModelCreationFunc(experiment, genericOperation);
            }

            return null;
        }

        protected override FrameworkElement CreateView(Experiment experiment, Operation operation, GenericViewModelBase<TOperation> viewModel)
        {
            if (operation is TOperation)
            {
                // A custom view function receives the view model it is given. The fallback
                // GenericControl is created without it.
                if (m_wpfViewCreationFunc != null)
                {
                    return m_wpfViewCreationFunc(viewModel);
                }
                else
                {
                    return new GenericControl();
                }
            }

            return null;
        }
    }
}
