/*
 * Hosts the trainer UI for one viewer. It binds an ObjectClassificationViewModel to a controller,
 * follows the viewer context through sub-view changes and hides itself when the viewer's document
 * goes away. When Product.IsVR is true, the controller comes from SingleInstanceClassification,
 * which shares one controller and returns null if the context, its document or its scope is
 * missing; otherwise each panel creates its own controller.
 */
using static calnera.Browser;
using static calnera.BrowserUI;
using calnera.browser.objectclassification.model;
// using calnera.TableAbstraction;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace calnera.browser.objectclassification.ui
{
    public partial class ObjectClassificationPanel : UserControl
    {
        private ViewerContext viewerContext = null;

        public ObjectClassificationController Controller { get; set; }

        public ObjectClassificationPanel(ViewerContext viewerContext)
        {
            InitializeComponent();
            if(Product.IsVR) //only for VR application a shared instance is requiered
            {
                Controller = SingleInstanceClassification.GetInstance(viewerContext);
            }
            else
            {
                Controller = new ObjectClassificationController(viewerContext);
            }

            ObjectClassificationViewModel viewModel = new ObjectClassificationViewModel(Controller);
            DataContext = viewModel;

            // The field is still null here, so in VR this calls GetInstance again, which gives the
            // same result as the call above.
            SetViewerContext(viewerContext);
        }

        public void SubViewChanged(ViewerContext newSubViewer)
        {
            SetViewerContext(newSubViewer);
        }

        public void SetViewerContext(ViewerContext newContext)
        {
            // Moves the DocumentChanged subscription from the old context to the new one, so only
            // document changes in the current context reach this panel.
            if(viewerContext != null)
            {
                viewerContext.DocumentChanged -= OnDocumentChanged;
            }
            if (newContext != null)
            {
                newContext.DocumentChanged += OnDocumentChanged;
            }

            if (Product.IsVR)
            { //if we use a shared instance between all viewer we have to change the instance by setting the context
                // The shared controller is fetched again only when the context actually changes.
                if (viewerContext != newContext )
                {
                    Controller = SingleInstanceClassification.GetInstance(newContext);
                }
                viewerContext = newContext;
            }
            else
            {
                viewerContext = newContext;
                Controller.ViewerContext = newContext;
            }

            return;
        }

        private void OnDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            // A null new document means the viewer's document is gone, so the panel is hidden.
            if (args.NewDocument == null)
            {
                calnera.BrowserUI.ViewerManager.HideViewPanel(viewerContext, ObjectClassificationDescriptor.ML_OC_VIEWPANEL_ID);
            }
        }

        void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            calnera.browser.objectclassification.ui.ViewPanel.OnHelp(sender, EventArgs.Empty);
        }

    }
}
