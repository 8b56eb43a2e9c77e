/*
 * Implements the Machine Learning preference page, which lets the user turn CUDA GPU computation
 * on or off and pick a GPU. MLPreferencePage builds an MLPreferenceModel the first time its
 * control is requested, loads it from the stored CudaPreferences, and hosts the WPF
 * MLPreferencesControl inside a WinForms ElementHost with the model as its DataContext. On apply,
 * the page may ask for confirmation and then calls the model's SaveSettings, which writes the
 * preferences and the computation method. Closing the page throws away both the control and the
 * model, so the next opening reads the settings again.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Forms.Integration;
using System.Windows.Markup;
using calnera.analysis;
using calnera.analysis.utils;
using calnera.analysis.classifier;
using calnera.analysis.preferences;
using calnera.cudaManagement;
using static calnera.cudaManagement.CudaSupport;
using calnera.imageCore;
using analysisoperations.classifier;
using Microsoft.Extensions.Logging;
using System.Windows.Controls;
using BrowserControls;

namespace calnera.browser.MachineLearningPalette.palettes
{
    /// <summary>
    /// Simple ToolStripButton with fixed size.
    /// 
    /// Works around margin and padding properties not working when setting the backgound color for the ToolStripButton
    /// See: http://stackoverflow.com/questions/3231919/size-of-toolstripmenuitem-cant-be-changed-with-setbounds-in-onpaint
    /// </summary>
    [System.ComponentModel.DesignerCategory("Generic")]
    class SimpleToolStripButton : ToolStripButton
    {
        public SimpleToolStripButton()
            : base()
        { }

        public SimpleToolStripButton(System.Drawing.Image image)
            : base(image)
        { }

        /// <summary>
        /// Returns 22x22 whatever constrainingSize is, so the button never grows or shrinks with
        /// its layout.
        /// </summary>
        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size constrainingSize)
        {
            return new System.Drawing.Size(22, 22);
        }
    }

    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public sealed class BooleanVisibilityConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// ProvideValue returns this one shared instance, so every XAML use of the extension gets
        /// the same converter object.
        /// </summary>
        public static readonly BooleanVisibilityConverter Instance = new BooleanVisibilityConverter();

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Any value that is not a bool, including null, stays false and so maps to Collapsed.
            bool bValue = false;
            if (value is bool) { bValue = (bool)value; }
            else if (value is bool?)
            {
                bool? tmp = (bool?)value;
                bValue = tmp.HasValue ? tmp.Value : false;
            }

            return bValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Visible converts back to true; Hidden, Collapsed and non-Visibility values all
            // give false.
            if (value is Visibility) return ((Visibility)value == Visibility.Visible);
            return false;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Instance;
        }
    }

    internal class MLPreferenceModel : Vision.Wpf.Controls.PropertyChangedModel
    {
        /// <summary>
        /// Holds the devices shown in the drop-down. LoadSettings fills it, and it is left empty
        /// when verification fails.
        /// </summary>
        private CudaDevice[] m_cudaDevices;
        private VerificationResult m_cudaVerification;

        private bool m_onnxCudaRuntimeInstalled;

        private bool m_compatibleCudaDlls;

        private bool m_onnxCudaCompatible;

        private bool m_cudaEnabled = false;

        public bool CudaEnabled
        {
            get => m_cudaEnabled; set
            {
                // Besides the property itself, this notifies the two derived flags that read
                // CudaEnabled, so bound views refresh them too.
                if (m_cudaEnabled != value)
                {
                    m_cudaEnabled = value;
                    OnPropertyChanged(nameof(CudaEnabled));
                    OnPropertyChanged(nameof(CudaONNXSupportMissing));
                    OnPropertyChanged(nameof(OnnxCudaRuntimeRequired));
                }
            }
        }

        public string GpuSupportDownloadUrl
        {
            get
            {
                return "https://downloads.vendor.example/product/4.6/GPUSupport";
            }
        }

        private int m_selectedCudaDevice;

        public int SelectedCudaDeviceIndex
        {
            get => m_selectedCudaDevice; set
            {
                if (m_selectedCudaDevice != value)
                {
                    // Used by SaveSettings as a direct index into m_cudaDevices.
                    m_selectedCudaDevice = value;
                    OnPropertyChanged(nameof(SelectedCudaDeviceIndex));
                    OnPropertyChanged(nameof(CudaONNXSupportMissing));
                }
            }
        }

        /// <summary>
        /// True when CUDA is on, the ONNX compute check did not fail, and either the ONNX CUDA
        /// runtime is missing or the CUDA DLLs are reported incompatible.
        /// </summary>
        public bool OnnxCudaRuntimeRequired =>
            CudaEnabled && !CudaONNXSupportMissing && (!m_onnxCudaRuntimeInstalled || !m_compatibleCudaDlls);

        public bool HasCudaSupport => m_cudaVerification == VerificationResult.Success;

        /// <summary>
        /// The ONNX compute check is done in LoadSettings against the device UUID stored in
        /// preferences, not against the device selected on the page.
        /// </summary>
        public bool CudaONNXSupportMissing => CudaEnabled && HasCudaSupport && !m_onnxCudaCompatible;

        public string[] CudaDeviceItems
        {
            get
            {
                // For example, a device with 8589934592 bytes of GlobalMemory gives 8589934592 /
                // 1048576 = 8192, shown as "Name (8192Mb VRAM)".
                double oneMB = 1024.0 * 1024.0;
                return [.. m_cudaDevices.Select(x => $"{x.Name} ({(int)(Math.Round(x.GlobalMemory / oneMB))}Mb VRAM)")];
            }
        }

        public string VerificationMessage => GetVerificationMessage(m_cudaVerification, null);

        public void LoadSettings()
        {
            var pref = AnalysisCore.Preferences.GetPreferences<CudaPreferences>();
            var logger = LogManager.GetLogger(typeof(CudaSupport));
            // All four checks run before CudaEnabled is assigned, so the derived properties raised
            // by its setter already see the current results.
            m_cudaVerification = CudaSupport.Verify(logger);
            m_onnxCudaRuntimeInstalled = CudaSupport.CheckOnnxCudaRuntimeAvailable(logger);
            m_compatibleCudaDlls = CudaSupport.CheckCudaDllsCompatibility(logger);
            m_onnxCudaCompatible = CudaSupport.CheckCudaComputeCompatibility(pref.CudaDeviceUuid, CudaSupport.RequiredONNXComputeCapabilities, logger);

            CudaEnabled = pref.CudaEnabled;

            if (HasCudaSupport)
            {
                m_cudaDevices = CudaSupport.EnumerateDevices(CudaSupport.RequiredDefaultComputeCapabilities, logger).ToArray();
                // When no device meets the required compute capability, verification is
                // downgraded, which turns HasCudaSupport false for the final check below.
                if (m_cudaDevices.Length == 0) { m_cudaVerification = VerificationResult.NoMatchingGPU; }
                else
                {
                    if (pref.CudaDeviceUuid is Guid deviceUuid)
                    {
                        // Without a stored UUID the index keeps its current value. With one, it
                        // starts at 0 and stays there if no enumerated device has that UUID.
                        SelectedCudaDeviceIndex = 0;
                        for (int i = 0; i < m_cudaDevices.Length; i++)
                        {
                            if (m_cudaDevices[i].Uuid == deviceUuid) { SelectedCudaDeviceIndex = i; break; }
                        }
                    }
                }
            }
            else { m_cudaDevices = new CudaDevice[0]; }

            // Runs after enumeration so that it also covers the NoMatchingGPU downgrade above, and
            // not only a failed Verify.
            if (!HasCudaSupport) { CudaEnabled = false; }
        }

        public void SaveSettings()
        {
            var pref = AnalysisCore.Preferences.GetPreferences<CudaPreferences>();
            // Stores false whenever support is missing, even if the checkbox state says otherwise.
            pref.CudaEnabled = CudaEnabled && HasCudaSupport;
            if (HasCudaSupport && m_cudaDevices.Length > 0)
            {
                pref.CudaDeviceUuid = m_cudaDevices[SelectedCudaDeviceIndex].Uuid;
            }
            else { pref.CudaDeviceUuid = null; }

            // The preference values are set first and only then synced. The ML computation method
            // is chosen from CudaEnabled alone.
            pref.RequestSync();

            if (CudaEnabled)
            {
                MachineLearningPreferencens.PreferenceCudaComputation = MLComputationMethod.CUDA;
            }
            else { MachineLearningPreferencens.PreferenceCudaComputation = MLComputationMethod.ISPC; }
        }
    }

    internal class MLPreferencePage : PreferencePage
    {
        public const string Path = "Analysis/Machine Learning";

        System.Windows.Forms.Control m_control;
        MLPreferenceModel m_model;

        public virtual string getPreferencePagePath()
        {
            return Path;
        }

        public virtual System.Windows.Forms.Control getPreferencePageControl()
        {
            // Model and control are created only once and reused until onPreferencePageClose
            // clears them.
            if (m_control == null)
            {
                m_model = new MLPreferenceModel();
                m_model.LoadSettings();

                m_control = new ElementHost
                {
                    Child = new MLPreferencesControl()
                    {
                        DataContext = m_model,
                    }
                };
                // F1 on the hosted control shows context help 4009 and marks the event handled.
                m_control.HelpRequested += static (s, e) => { ContextHelpProvider.ShowHelp(4009); e.Handled = true; };
            }

            return m_control;
        }

        public virtual void onPreferencePageClose()
        {
            // With both fields cleared, the next getPreferencePageControl call builds a new model
            // that reloads the stored settings.
            m_control?.Dispose(); m_control = null;
            m_model = null;
        }

        public virtual void onPreferencePageApply()
        {
            AiModelSupport support = AiModelSupportProvider.AiModelSupport;
            // The prompt appears only when AI model support is initialized and has running
            // containers or an active download. Otherwise the settings are saved straight away.
            if (support.IsInitialized)
            {
                if (support.HasRunningContainers || support.ActiveDownload != null)
                {
                    string message = "Changing the configuration may cancel any running/queued AI model downloads and analysis operations. Do you want to apply the changes?" ;
                    string title = "Changing Configuration";
                    if (System.Windows.MessageBox.Show(message, title, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        // Answering No leaves the stored preferences unchanged.
                        return;
                    }
                }
            }
            // Does nothing after the page has been closed, because m_model is then null.
            m_model?.SaveSettings();
        }
    }

    /// <summary>
    /// Interaction logic for MLPreferencesControl.xaml
    /// </summary>
    public partial class MLPreferencesControl : System.Windows.Controls.UserControl
    {
        public MLPreferencesControl()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The Process.Start method is used to launch the hyperlink URL in the default web browser.
                Process.Start(new ProcessStartInfo
                {
                    FileName = e.Uri.AbsoluteUri,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                ILogger logger = LogManager.GetLogger(typeof(MLPreferenceModel));
                // A failed launch is only logged, and the event is still marked handled below.
                logger.Error("Process.Start failed", ex);
            }

            // Mark the event as handled, so-as to prevent the browser-related application deactivation behavior.
            e.Handled = true;
        }

        private void CommandBinding_OpenHelp(object sender, ExecutedRoutedEventArgs e)
        {
            // Shows help only when the DataContext is a CudaPreferences. In any other case the
            // command is not marked handled and keeps routing.
            if (DataContext is CudaPreferences)
            {
                ContextHelpProvider.ShowHelp(4009);
                e.Handled = true;
            }
        }
    }
}
