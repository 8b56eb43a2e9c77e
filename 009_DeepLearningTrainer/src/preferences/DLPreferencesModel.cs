/*
 * Holds the state behind the deep learning trainer preference page: Python environment paths, the
 * choice between a custom and the default environment, and the CUDA settings, all read from and
 * written back to DLTrainerPreferences. The constructor loads the path settings and wires up the
 * commands, and LoadSettings must then run to check CUDA and fill the device list before
 * CudaDeviceItems or SaveSettings are used. Validation schedules a TestPythonEnvJob whose finish
 * handler sets IsValid and shows a result dialog on the UI thread. Install and uninstall pass the
 * chosen environment to the script runner and report its result in a dialog.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using calnera.browser.jobs;
using calnera.cudaManagement;
using calnera.browser;
using calnera;
using DeepLearningTrainer.Resources;
using Microsoft.Extensions.Logging;
using TeltaTec.Scripting.PythonEnvironment;
using Vision.Wpf.Controls;

namespace DeepLearningTrainer.preferences
{
    /// <summary>
    /// A DataContext for the UI, mediates between GUI and db
    /// </summary>
    public class DLPreferencesModel : PropertyChangedModel
    {

        #region Private properties

        /// <summary>
        /// Null means no validation has finished yet; only Job_JobFinished changes it.
        /// </summary>
        private bool? m_isValid = null;

        private bool m_useCustom;

        private string m_customPythonPath;

        private bool m_cudaEnabled;

        /// <summary>
        /// Set only when CUDA verification succeeded but no enumerated device passed the filter. It
        /// picks the message shown and, through HasCudaSupport, turns CUDA off.
        /// </summary>
        private bool m_hasNoCompatibleDevice;
        /// <summary>
        /// Set by LoadSettings, to an empty array when verification fails. It stays null until
        /// LoadSettings runs.
        /// </summary>
        private CudaSupport.CudaDevice[] m_compatibleCudaDevices;
        private CudaSupport.VerificationResult m_cudaVerificationResult;

        /// <summary>
        /// Index into m_compatibleCudaDevices, not into the full device list. SaveSettings maps it
        /// back to a device UUID.
        /// </summary>
        private int m_selectedCudaDeviceIndex;

        private string m_cudaVerificationMessage;

        #endregion Private properties

        #region Public properties

        public ObservableCollection<string> PythonEnvironments { get; set; }

        /// <summary>
        /// The url from which to download the deep learning trainer.
        /// </summary>
        public string TrainerDownloadUrl =>
        "https://downloads.example/Pro/4.6/DeepLearningTraining";


        /// <summary>
        /// Like the other settable properties here, the setter raises PropertyChanged only when the
        /// value actually changes, so assigning the same path again does not refresh bindings.
        /// </summary>
        public string CustomPythonPath
        {
            get => m_customPythonPath;
            set
            {
                if (value != m_customPythonPath)
                {
                    m_customPythonPath = value;
                    OnPropertyChanged("CustomPythonPath");
                }
            }
        }

        /// <summary>
        /// Determines if the current environment is valid or not
        /// </summary>
        public bool? IsValid
        {
            get => m_isValid;
            set
            {
                if (value != m_isValid)
                {
                    m_isValid = value;
                    OnPropertyChanged("IsValid");
                }
            }
        }

        /// <summary>
        /// Determines if the default config is available
        /// </summary>
        public bool HasDefaultEnvironment { get; }

        public bool UseCustom
        {
            get => m_useCustom;
            set
            {
                if (value != m_useCustom)
                {
                    m_useCustom = value;
                    OnPropertyChanged("UseCustom");
                }
            }
        }

        /// <summary>
        /// True only when verification returned Ok and at least one compatible device was found. A
        /// failed verification already makes this false, so m_hasNoCompatibleDevice matters only in
        /// the Ok case.
        /// </summary>
        public bool HasCudaSupport => m_cudaVerificationResult == CudaSupport.VerificationResult.Ok && !m_hasNoCompatibleDevice;

        public bool CudaEnabled
        {
            get => m_cudaEnabled;
            set
            {
                if (m_cudaEnabled != value)
                {
                    m_cudaEnabled = value;
                    OnPropertyChanged(nameof(CudaEnabled));
                }
            }
        }

        /// <summary>
        /// Builds one label per compatible device, in the same order, so a combo box index lines up
        /// with SelectedCudaDeviceIndex.
        /// </summary>
        public string[] CudaDeviceItems
        {
            get
            {
                const double oneMB = 1024 * 1024;
                // Memory is divided by 1048576 and rounded; for example, a GlobalMemory of
                // 8589934592 is shown as "8192Mb VRAM".
                var items = m_compatibleCudaDevices.Select(x => $"{x.Name} ({System.Math.Round(x.GlobalMemory / oneMB)}Mb VRAM)").ToArray();
                return items;
            }
        }

        public int SelectedCudaDeviceIndex
        {
            get => m_selectedCudaDeviceIndex;
            set
            {
                if (m_selectedCudaDeviceIndex != value)
                {
                    m_selectedCudaDeviceIndex = value;
                    OnPropertyChanged(nameof(SelectedCudaDeviceIndex));
                }
            }
        }

        public string CudaVerificationMessage
        {
            get => m_cudaVerificationMessage;
            private set
            {
                if (m_cudaVerificationMessage != value)
                {
                    m_cudaVerificationMessage = value;
                    OnPropertyChanged(nameof(CudaVerificationMessage));
                }
            }
        }


        #endregion Public properties

        #region Commands

        /// <summary>
        /// Starts verification of the current environment
        /// </summary>
        public ICommand ValidateCommand { get; private set; }

        /// <summary>
        /// Opens a file dialog to select a python environment
        /// </summary>
        public ICommand BrowseCommand { get; private set; }

        /// <summary>
        /// Installs the required modules
        /// </summary>
        public ICommand InstallCalneraPackagesCommand { get; private set; }

        /// <summary>
        /// Uninstalls the deep learning packages
        /// </summary>
        public ICommand UninstallCalneraPackagesCommand { get; private set; }

        #endregion Commands

        /// <summary>
        /// Values are assigned through the property setters, so change notifications fire during
        /// construction. The CUDA fields keep their defaults until LoadSettings is called.
        /// </summary>
        public DLPreferencesModel()
        {
            // all possible env paths
            PythonEnvironments = new ObservableCollection<string>(DLTrainerPreferences.AllCustomPythonPaths);

            // current config
            CustomPythonPath = DLTrainerPreferences.CustomPythonPath;

            UseCustom = DLTrainerPreferences.UseCustom;

            // can we use the default config

            var defaultPath = DLTrainerPreferences.GetDefaultPythonPath();
            // Checked once here, so a default environment that appears or disappears later is not
            // noticed while the page is open.
            HasDefaultEnvironment = defaultPath != null;

            // Set up commands
            ValidateCommand = new RelayCommand(Validate_Execute);
            BrowseCommand = new RelayCommand(Browse_Execute);
            InstallCalneraPackagesCommand = new RelayCommand(InstallCalneraPackages);
            UninstallCalneraPackagesCommand = new RelayCommand(UninstallCalneraPackages);
        }


        /// <summary>
        /// Shows a file dialog limited to files named python.exe. A picked path is added to the
        /// list once, becomes the custom path, and is validated straight away.
        /// </summary>
        private void Browse_Execute(object obj)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "Python executable (*.exe)|python.exe"
            };

            var result = openFileDialog.ShowDialog() ?? false;
            if (result)
            {
                // Open document
                var filename = openFileDialog.FileName;

                // Prevents duplicate entries, which would otherwise be saved back into
                // AllCustomPythonPaths.
                if (!PythonEnvironments.Contains(filename))
                    PythonEnvironments.Add(filename);

                // Set current config to browsed value
                CustomPythonPath = filename;

                // Validation uses CustomPythonPath only if UseCustom is already true; otherwise it
                // tests the default environment.
                Validate_Execute();
            }
        }


        /// <summary>
        /// Takes an optional parameter so it can serve as the command handler and also be called
        /// directly from Browse_Execute. The outcome arrives later through Job_JobFinished, not
        /// from this method.
        /// </summary>
        private void Validate_Execute(object obj = null)
        {
            try
            {
                // The environment path is chosen by the same rule as install, uninstall and
                // SaveSettings: the custom path when UseCustom is set, otherwise the default path.
                var pythonEnvPath = UseCustom ? CustomPythonPath : DLTrainerPreferences.GetDefaultPythonPath();
                IPythonEnvironment pyEnv =
                    ScriptingSupport.Instance.PythonEnvironmentFactory.ForExternalPython(pythonEnvPath);
                // Set environment to be isolated.
                // This ensures non calnera packages installed in core site-packages don't conflict.
                pyEnv.Isolated = true;

                var jobTestPythonEnv = new TestPythonEnvJob(pyEnv, pythonEnvPath, UseCustom);
                // Subscribing before scheduling keeps a job that finishes quickly from completing
                // before the handler is attached.
                jobTestPythonEnv.JobFinished += Job_JobFinished;

                // "Normal" jobs cannot run here.
                // JobManager would move job to the deferred queue since the preference page is not part of the pipeline 
                // requirement of the "normal" job. Since the preference page is not eating up a job image nor does a job 
                // wait for the page to become available "ImageRW" flag is used.
                Browser.JobManager.schedule(jobTestPythonEnv, JobSchedulingFlags.JOB_FLAG_IMAGE_READWRITE);
            }
            catch (Exception e)
            {
                // If creating or scheduling the job throws, the error is only logged: IsValid
                // keeps its old value and no dialog appears.
                Microsoft.Extensions.Logging.Log4NetCompatibility.Error(LogManager.GetLogger(typeof(DLPreferencePage)),
                    "Validate Python environment failed.", e);
            }
        }

        /// <summary>
        /// Records whether the test job succeeded and shows its details in a dialog.
        /// </summary>
        private void Job_JobFinished(Job job)
        {
            // The job may finish on a non-UI thread
            BrowserUI.RunAsync(() =>
            {
                // A job result of fail returns without touching IsValid or showing a dialog.
                // Success sets IsValid true, and any other result sets it false and shows the
                // failure dialog.
                if (job.Result == JobResult.JOB_RESULT_FAIL)
                    return;

                IsValid = job.Result == JobResult.JOB_RESULT_SUCCESS;

                // IsValid is never null at this point, so GetValueOrDefault simply reads the value
                // just set.
                var result = IsValid.GetValueOrDefault()
                    ? ResourceStrings.DLPreference_Test_PythonEnv_Succeeded
                    : ResourceStrings.DLPreference_Test_PythonEnv_Failed;

                // report result to user
                var errorDialog = new BrowserControls.DetailsDialog()
                {
                    Text = Browser.Product.GetApplicationName() + " Python Test Result",
                    MessageHeader = result,
                    MessageDescription = null,
                    DetailsText = (job as TestPythonEnvJob).Details,
                    MessageIcon = IsValid.GetValueOrDefault() ? System.Drawing.SystemIcons.Information : System.Drawing.SystemIcons.Error
                };
                errorDialog.AddCustomButton("OK", System.Windows.Forms.DialogResult.OK);
                BrowserUI.WindowManager.showDialog(errorDialog);
            });
        }

        /// <summary>
        /// Installs packages into the environment chosen by UseCustom and reports the script
        /// runner's result. It has no exception handling of its own.
        /// </summary>
        private void InstallCalneraPackages(object obj = null)
        {
            var pythonEnvPath = UseCustom ? CustomPythonPath : DLTrainerPreferences.GetDefaultPythonPath();
            var pyEnv = ScriptingSupport.Instance.PythonEnvironmentFactory.ForExternalPython(pythonEnvPath);

            ScriptingSupport.Instance.ScriptRunner.InstallPythonPackage(pyEnv, true, PythonResult =>
            {
                // The result is shown through BrowserUI.RunUI because the dialog must be built on
                // the UI thread.
                BrowserUI.RunUI(() =>
                {
                    string header = PythonResult.Summary;
                    // The details read "Summary:", a new line, the summary, a blank line, then the
                    // details. The same summary is also the dialog header.
                    string trainDetails = $"Summary:{Environment.NewLine}{PythonResult.Summary}{Environment.NewLine}" +
                                               $"{Environment.NewLine}" +
                                               $"{PythonResult.Details}";
                    var trainDialog = new BrowserControls.DetailsDialog()
                    {
                        Text = Browser.Product.GetApplicationName() + " Python Package Installation",
                        MessageHeader = header,
                        MessageDescription = String.Empty,
                        DetailsText = trainDetails,
                        MessageIcon = PythonResult.OverallSuccess ? System.Drawing.SystemIcons.Information : System.Drawing.SystemIcons.Error
                    };
                    trainDialog.AddCustomButton("OK", System.Windows.Forms.DialogResult.OK);
                    // This dialog is shown directly with ShowDialog, whereas the validation result
                    // goes through BrowserUI.WindowManager.
                    trainDialog.ShowDialog();
                });
            });
        }

        /// <summary>
        /// Mirrors InstallCalneraPackages but calls UninstallPythonPackage. Environment choice,
        /// dialog layout and threading are the same.
        /// </summary>
        private void UninstallCalneraPackages(object obj = null)
        {
            var pythonEnvPath = UseCustom ? CustomPythonPath : DLTrainerPreferences.GetDefaultPythonPath();
            var pyEnv = ScriptingSupport.Instance.PythonEnvironmentFactory.ForExternalPython(pythonEnvPath);

            ScriptingSupport.Instance.ScriptRunner.UninstallPythonPackage(pyEnv, true, PythonResult =>
            {
                BrowserUI.RunUI(() =>
                {
                    string header = PythonResult.Summary;
                    string trainDetails = $"Summary:{Environment.NewLine}{PythonResult.Summary}{Environment.NewLine}" +
                                               $"{Environment.NewLine}" +
                                               $"{PythonResult.Details}";
                    var trainDialog = new BrowserControls.DetailsDialog()
                    {
                        Text = Browser.Product.GetApplicationName() + " Python Package Uninstallation",
                        MessageHeader = header,
                        MessageDescription = String.Empty,
                        DetailsText = trainDetails,
                        MessageIcon = PythonResult.OverallSuccess ? System.Drawing.SystemIcons.Information : System.Drawing.SystemIcons.Error
                    };
                    trainDialog.AddCustomButton("OK", System.Windows.Forms.DialogResult.OK);
                    trainDialog.ShowDialog();
                });
            });
        }

        /// <summary>
        /// Writes the page state back to DLTrainerPreferences. It reads m_compatibleCudaDevices, so
        /// LoadSettings must have run first.
        /// </summary>
        public void SaveSettings()
        {
            DLTrainerPreferences.AllCustomPythonPaths = PythonEnvironments.ToArray();
            // Without a custom environment, the default path is stored as the custom path, so a
            // later switch to custom starts from it.
            DLTrainerPreferences.CustomPythonPath = UseCustom ? CustomPythonPath : DLTrainerPreferences.GetDefaultPythonPath();
            DLTrainerPreferences.UseCustom = UseCustom;

            // The device UUID is stored only for a valid index. For example, with two compatible
            // devices, index 1 saves the second UUID, while index 2, index -1 or an empty list
            // saves null.
            if (m_compatibleCudaDevices.Length > 0 && m_selectedCudaDeviceIndex >= 0 &&
                m_selectedCudaDeviceIndex < m_compatibleCudaDevices.Length)
            {
                DLTrainerPreferences.CudaDeviceUuid = m_compatibleCudaDevices[m_selectedCudaDeviceIndex].Uuid;
            }
            else
            {
                DLTrainerPreferences.CudaDeviceUuid = null;
            }

            DLTrainerPreferences.CudaEnabled = m_cudaEnabled;
        }


        /// <summary>
        /// Runs CUDA verification, fills the filtered device list, restores the saved device
        /// selection and the CUDA switch, and then updates the status message.
        /// </summary>
        public void LoadSettings()
        {
            var logger = Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(CudaSupport));
            m_cudaVerificationResult = CudaSupport.Verify(logger);

            // The stored value is loaded first and may be forced off below, so the page never
            // shows CUDA as enabled when it cannot be used.
            CudaEnabled = DLTrainerPreferences.CudaEnabled;

            if (m_cudaVerificationResult == CudaSupport.VerificationResult.Ok)
            {
                m_compatibleCudaDevices = CudaSupport
                                              .EnumerateDevices(CudaSupport.RequiredDLLocalTrainingComputeCapabilities, logger)
                                              .Where(d => DLTrainerPreferences.CheckGPUMemoryRequirements(d)).ToArray();

                if (m_compatibleCudaDevices.Length == 0)
                {
                    m_hasNoCompatibleDevice = true;
                }
                else
                {
                    // Maps the saved device to an index within the filtered list. The index is
                    // left unchanged when the list is empty.
                    SelectedCudaDeviceIndex = DLTrainerPreferences.GetSelectedCudaDeviceIndex(m_compatibleCudaDevices);
                }
            }
            else
            {
                m_compatibleCudaDevices = Array.Empty<CudaSupport.CudaDevice>();
            }

            // The saved CUDA choice is overridden without changing stored settings until the next
            // apply.
            if (!HasCudaSupport)
            {
                CudaEnabled = false;
            }

            UpdateCudaVerificationMessage();
        }

        /// <summary>
        /// The no-compatible-device text takes priority; otherwise the text depends only on the
        /// verification result.
        /// </summary>
        private void UpdateCudaVerificationMessage()
        {
            if (m_hasNoCompatibleDevice)
            {
                CudaVerificationMessage =
                    $"No compatible CUDA device was found." +
                    $"\r\nTraining requires at least 8 GB GPU memory and CUDA compute compatibility {CudaSupport.RequiredDLLocalTrainingComputeCapabilities}.";

            }
            else
            {
                CudaVerificationMessage =
                    GetVerificationMessage(m_cudaVerificationResult,
                        CudaSupport.RequiredDLLocalTrainingComputeCapabilities);
            }
        }

        /// <summary>What the CUDA check found, for the page.</summary>
        private static string GetVerificationMessage(CudaSupport.VerificationResult result, Version requiredComputeCapability)
        {
            return result == CudaSupport.VerificationResult.Ok
                ? $"A CUDA device is available (training requires compute capability {requiredComputeCapability})."
                : $"No CUDA device with compute capability {requiredComputeCapability} was found.";
        }
    }
}
