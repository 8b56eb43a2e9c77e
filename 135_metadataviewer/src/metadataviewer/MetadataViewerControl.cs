/*
 * Hosts a WPF Viewer inside a Windows Forms ElementHost and exposes it to the browser as a
 * ViewerControl. Initialize must run before the control is used: it creates the MetadataViewModel
 * and hands it to the Viewer. Close detaches the model and disposes it. MetadataViewerFactory
 * builds, initializes and disposes these controls and supplies a separate StackViewModel.
 */
using calnera;
using calnera.browser;
using calnera.ImageAbstraction.Sis;
using BrowserControls;
using imagecore;
using imagecore.interop;
using metadataviewer.viewer;
using System.Windows;
using System.Windows.Forms.Integration;
using Viewer = metadataviewer.viewer.Viewer;

namespace metadataviewer
{
    class MetadataViewerControl : System.Windows.Forms.Integration.ElementHost, ViewerControl
    {
        MetadataViewModel m_viewModel;

        public MetadataViewerControl() 
        {
            this.Child = new Viewer();
            this.Child.AllowDrop = true;
            // The drop is handled through BrowserUI.RunAsync. It is ignored when no view model is
            // attached, which is the case before Initialize and after Close.
            this.Child.Drop += (sender, e) => BrowserUI.RunAsync(() =>
            {
                if (m_viewModel == null) { return; }
                FindForm().Activate();
                BrowserUI.ExtensionRegistry.FileDragDropRegistry.HandleFileDropRequest(m_viewModel.ViewerContext, e);

            });

        }

        public void Initialize(ViewerContext viewerContext)
        {
            m_viewModel = new MetadataViewModel();
            m_viewModel.SetViewerContext(viewerContext);
          
            (this.Child as Viewer).SetViewModel(m_viewModel);
        }

        #region IViewerControl implementation MVVM

        public void Close()
        {
            (this.Child as Viewer).SetViewModel(null);
            m_viewModel.Dispose();
            m_viewModel = null;
        }

        #endregion IViewerControl implementation


        /// <summary>
        /// The host serves as the main, key and mouse control. It provides no layered pane.
        /// </summary>
        public System.Windows.Forms.Control getControl() { return this; }

        public System.Windows.Forms.Control getKeyControl() { return this; }

        public calnera.browser.drawing.LayeredPane getLayeredPane() { return null; }

        public System.Windows.Forms.Control getMouseControl() { return this; }

        protected override void OnHelpRequested(System.Windows.Forms.HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(9003);
            // Marking the event handled stops the request from going on to parent controls.
            hevent.Handled = true;
        }
        
        public object GetViewerSettings()
        {
            return null;
        }
    }

    class MetadataViewerFactory : ViewerFactory
    {
        public MetadataViewerFactory()
        {
            this.Id = "infoview.viewer.info";
            this.Label = "Info Viewer";
            this.ShortLabel = "Info Viewer";
            this.ShowInFileMenu = true;
            this.ShowInViewMenu = true;
            this.ShowInViewToolbar = true;
            // Registers the viewer in the file menu, the view menu and the view toolbar, under
            // this id and label.
            this.image = new MultiresolutionImage(metadataviewer.Properties.Resources.MetadataViewer);
        }

        public override ViewerControl createViewerControl(ViewerContext viewerContext)
        {
            var control = new MetadataViewerControl();
            // Initialize is called before the control is returned, so callers get it with a model
            // already attached.
            control.Initialize(viewerContext);
            return control;
        }

        public override ViewModel createViewModel(ViewModelEventHandler viewModelEventHandler)
        {
            var model = new StackViewModel(viewModelEventHandler);
            // Returns a StackViewModel with no features. This is separate from the
            // MetadataViewModel created inside the control.
            model.SupportedFeatures = StackViewModel.ViewModelFeatures.Empty;
            return model;
        }

        public override void disposeViewerControl(ViewerControl viewerControlToDispose)
        {
            MetadataViewerControl metadataViewerControl = viewerControlToDispose as MetadataViewerControl;
            // Expects a control made by createViewerControl. Close runs before Dispose so the WPF
            // model is released first.
            metadataViewerControl.Close();
            metadataViewerControl.Dispose();
        }

        public override void disposeViewModel(ViewModel viewModelToDispose)
        {
            StackViewModel metadataViewModel = viewModelToDispose as StackViewModel;
            metadataViewModel.Free();
        }
    }
}
