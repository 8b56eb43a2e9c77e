/*
 * Registers the 4D viewer with the browser: its id, labels, icon, default tool and palette. It
 * also creates and tears down the model and control for each viewer. createViewModel probes the
 * GPU with a temporary form, warns about unsupported hardware, turns off dynamic level of detail
 * where the GPU lacks it, and sets up the global voxel cache before building the EveViewerModel.
 * disposeViewerControl disposes the control, frees its model and balances the profiling count that
 * createViewModel raised. disposeViewModel does nothing, because the model is freed together with
 * its control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using calnera.browser;
using calnera.eve;
using calnera.eve.model;
using calnera.eve.session;
using calnera.eveviewer.preferences;
using calnera.eveviewer.scripting;
using BrowserControls;
using imagecore.license;
using Microsoft.Extensions.Logging;

namespace calnera.eveviewer.viewer
{
    class EveViewerFactory : ViewerFactory
    {
        GpuProperties m_gpuProperties;

        public static string ID
        {
            get
            {
                return "eveviewerplugin.viewer.eve";
            }
        }

        public EveViewerFactory()
        {
            Id = ID;
            Label = "4D Viewer";
            // The "020-" prefix sets where this viewer sorts among the others, while Label stays
            // the visible text.
            SortLabel = "020-" + Label;
            ShortLabel = "4D";
            ShowInFileMenu = true;
            ShowInViewMenu = true;
            ShowInViewToolbar = true;
            image = new MultiresolutionImage(Properties.Resources.eve_viewer_icon_16, [
                Properties.Resources.eve_viewer_icon_32,
                Properties.Resources.eve_viewer_icon_64
            ]);
        }

        public override string GetDefaultToolID()
        {
            return "eveviewer.interactor.selection";
        }

        public override string[] getDefaultViewerPalettes()
        {
            return [
                "eveviewer.palette.channels",
            ];
        }

        public override ViewModel createViewModel(ViewModelEventHandler viewModelEventHandler)
        {
            // The same session key is used to collect GPU information and to build the view model.
            byte[] sessionKey = LicenseHelper.CreateSessionKey("evecore");

            // The form exists only to supply a window handle to the GPU collector and is disposed
            // as soon as collection ends.
            using (Form dummyForm = new Form { Width = 100, Height = 100 })
            {
                m_gpuProperties = calnera.eve.Rendering.Interfacing.GpuPropertiesCollector.CollectFullGpuInfo(sessionKey, dummyForm);  // using UI handle might throw an exception
            }
            if (!string.IsNullOrEmpty(m_gpuProperties.ErrorMessage))
            {
                LogManager.GetLogger(typeof(EveViewerPlugin)).Error(m_gpuProperties.ErrorMessage);
            }

            // A null name counts as empty, and the check ignores case, so any GPU name without
            // "nvidia" in it gets the warning dialog.
            if (!(m_gpuProperties.Name ?? string.Empty).ToLowerInvariant().Contains("nvidia"))
            {
                BrowserControls.MessageBox dialog = new BrowserControls.MessageBox(
                    string.Empty,
                    "calnera Pro is currently utilizing an unsupported graphics card.\n" + "Correct functionality of the 4D viewer is not guaranteed.",
                    "Unsupported graphics card detected",
                    null,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    2003);
                BrowserUI.WindowManager.showDialog(dialog);
            }

            EvePreferences.LastStartupGpu = m_gpuProperties.Name;

            // Only turns the preference off; support is checked again every time a model is
            // created.
            if (EvePreferences.UseDynLod && !m_gpuProperties.SupportsDynamicLod)
            {
                var gpuName = string.IsNullOrEmpty(m_gpuProperties.Name) ? "Unknown GPU" : m_gpuProperties.Name;
                System.Windows.Forms.MessageBox.Show($"Dynamic level of detail is not supported on the current hardware ({gpuName}) and has been disabled. Please refer to the system requirements for more information.", Browser.Product.GetApplicationName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                EvePreferences.UseDynLod = false;
            }

            EvePreferences.InitGlobalVoxelCache();
            // Paired with ViewModelRemoved in disposeViewerControl.
            profiling.ProfilingManager.Instance.ViewModelAdded();

            return new EveViewerModel(viewModelEventHandler, sessionKey)
            {
                SupportedFeatures = 0,
            };
        }

        public override ViewerControl createViewerControl(ViewerContext viewerContext)
        {
            return new EveViewer(viewerContext.getViewModel() as EveViewerModel)
            {
                BackColor = Color.Gray
            };
        }

        /// <summary>
        /// Left empty because disposeViewerControl already frees the model through
        /// EveViewerModel.Free.
        /// </summary>
        public override void disposeViewModel(ViewModel viewModelToDispose)
        {
        }

        public override void disposeViewerControl(ViewerControl viewerControlToDispose)
        {
            EveViewer eveViewer = viewerControlToDispose as EveViewer;

            EveViewerModel eveViewModel = eveViewer.ViewModel;

            if (eveViewer is not null)
                eveViewer.Dispose();

            if (eveViewModel is not null)
                eveViewModel.Free();

            profiling.ProfilingManager.Instance.ViewModelRemoved();
        }

        public override calnera.browser.scripting.PyViewer getPythonViewerObject(Viewer viewer)
        {
            // If the model is not an IAdaptable, a PyViewer4D is still returned, just with a null
            // model.
            var viewModel = (viewer.getViewerContext().getViewModel() as ImageAbstraction.IAdaptable);
            if (viewModel != null)
                return new PyViewer4D(viewModel);
            else
                return new PyViewer4D(null);
        }
    }
}
