/*
 * Hosts the deep-learning trainer as a docked panel, with a toolbar header on top and an embedded
 * WPF trainer view filling the rest. Header buttons and menu items pass user actions to one
 * controller. The controller's view-model changes are pushed into the panel model that the WPF
 * view is bound to. The panel follows one viewer context at a time through SubViewChanged, and the
 * authentication service's login state drives the login button and the upload state. Close
 * detaches every event handler and disposes the controller, after which the menu stays empty and
 * the other handlers do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
// using AnalysisUICS.Controls;
// using AnalysisUICS.UserDialogs;
// using AnalysisUICS.ViewPanels;
// using AnalysisUITools;
using AITrainings;
using TeltaTec.Resources;
using calnera;
using calnera.browser;
using static calnera.BrowserUI;
using calnera.browser.cloud;
using calnera.visioncore;
using BrowserControls;
using Control = System.Windows.Forms.Control;
using Image = System.Drawing.Image;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace DeepLearningTrainer
{
    [DesignerCategory("Generic")]
    internal class FormsViewPanel : System.Windows.Forms.Control, IViewPanel
    {
        #region member variables
        /// <summary>
        /// Set only through SubViewChanged. It is null until a context is attached and null again
        /// after Close, and the drop-down menu comes up empty while it is null.
        /// </summary>
        private ViewerContext? m_viewerContext = null;
        private IAuthenticationSupport? m_authSupport;
        private LogInOutPopupViewModel? m_authViewModel;

        private HeaderPanel? m_header;
        private ToolStripMenuItem? m_resetTraining;
        private ToolStripMenuItem? m_adaptTraining;
        private ToolStripMenuItem? m_newTraining;
        private ToolStripMenuItem? m_duplicateTraining;
        private ToolStripMenuItem? m_renameTraining;
        private ToolStripMenuItem? m_deleteTraining;
        private ToolStripMenuItem? m_train;
        private ToolStripMenuItem? m_openInPipeline;
        private ToolStripMenuItem? m_exportONNX;
        private ToolStripMenuItem? m_exportCZANN;
        /// <summary>
        /// A submenu with no click action of its own. It holds the trainings beyond the first five
        /// and is added to the menu only when there are more than five.
        /// </summary>
        private ToolStripMenuItem? m_showMore;
        private ToolStripMenuItem? m_showHelp;

        private BorderPanel? m_contentPanel;
        private ElementHost? m_host;
        /// <summary>
        /// Close sets this to null, so every handler reaches it through a null check.
        /// </summary>
        private DLController? m_controller;
        /// <summary>
        /// Shared with the WPF view as its DataContext; the view sees the controller only through
        /// this model.
        /// </summary>
        private views.TrainerPanelModel m_panelModel;
        private ToolStripMenuItem? m_homeScreen;

        #endregion member variables
        public FormsViewPanel()
        {
            ResizeRedraw = true;
            AutoSize = true;


            {

                //Build Header panel
                m_header = new HeaderPanel()
                {
                    AutoSize = true,
                    Dock = DockStyle.Fill,
                    Text = Resources.ResourceStrings.DLTrainer_Title,
                };
                m_header.CloseClick += OnClose_Click;
                m_header.NewTrainingButton.Click += OnNewTraining_Click;
                m_header.LoginButton.Click += OnLoginButtonHeader_Click;
                m_header.HomeButton.Click += OnHomeButton_Click;
                m_header.MenuButton.DropDownOpening += OnMenuButton_DropDownOpening;
                // These menu items are created once and reused. OnMenuButton_DropDownOpening
                // clears the drop-down and adds them back each time it opens.
                m_newTraining = new("New training", Images16.Add_16_Black, OnNewTraining_Click); ;
                m_duplicateTraining = new("Duplicate training setup...", null, OnDuplicateTraining_Click);
                m_renameTraining = new("Rename...", null, OnRenameTraining_Click);
                m_deleteTraining = new("Delete...", Images.delete_icon_16, OnDeleteTraining_Click);
                m_train = new("Train...", null, OnTrainTraining_Click);
                m_resetTraining = new("Reset training...", null, OnResetTraining_Click);
                m_adaptTraining = new("Adapt training...", null, OnAdaptTraining_Click);
                m_openInPipeline = new("Open in pipeline", null, OnOpenInPipeline_Click);
                m_exportONNX = new("Export ONNX model...", TeltaTec.Resources.Images16.FileExport, OnExportONNX_Click);
                m_exportCZANN = new("Export CZANN model...", TeltaTec.Resources.Images16.FileExport, OnExportCZANN_Click);
                m_showHelp = new("Help", Images16.Help, OnShowHelp_Click);
                m_showMore = new("More", null);
                m_homeScreen = new("Home", Images.home_icon_16, OnHomeButton_Click);

            }


            {
                //Build ToolBar panel
                m_contentPanel = new BorderPanel()
                {
                    AutoSize = true,
                    BorderSides = BorderPanelSides.Bottom,
                    Padding = new System.Windows.Forms.Padding(0, 0, 1, 1),
                    Dock = DockStyle.Fill
                };
                // The fill panel is added before the header panel. WinForms docks controls in
                // reverse z-order, so the later-added, top-docked header takes its strip first and
                // the content panel fills what is left.
                Controls.Add(m_contentPanel);
            }

            {
                BorderPanel innerHeader = new BorderPanel()
                {
                    AutoSize = true,
                    BorderSides = BorderPanelSides.Left | BorderPanelSides.Top,
                    Padding = new System.Windows.Forms.Padding(0, 1, 1, 0),
                    Dock = DockStyle.Top,
                };
                innerHeader.Controls.Add(m_header);
                Controls.Add(innerHeader);
            }

            // Throws when the service is not registered, so the panel cannot be built without it.
            // The login view model and the controller are both built on top of it.
            m_authSupport = VisionApplication.Current.GetApplicationService<IAuthenticationSupport>() ?? throw new InvalidOperationException("Authentication support service not found. Make sure it is registered in the application.");
            m_authSupport.PropertyChanged += Authentication_Changed;
            m_authViewModel = new LogInOutPopupViewModel(m_authSupport);
            m_controller = new DLController(m_authViewModel);
            // Subscribed here and removed in Close. It keeps the WPF panel model and the New
            // button in step with whichever training the controller opens.
            m_controller.ViewModelChanged += OnController_ViewModelChanged;

            m_panelModel = new views.TrainerPanelModel(m_controller);
            m_host = new ElementHost
            {
                Dock = DockStyle.Fill,
                Child = new views.TrainerPanel() { DataContext = m_panelModel }
            };
            m_contentPanel.Controls.Add(m_host);
        }

        #region IViewPanel Members

        public string ViewPanelId
        {
            get { return FormsViewPanelDescriptor.VIEWPANEL_ID; }
        }

        public Control ViewPanelControl
        {
            get { return this; }
        }
        #endregion

        /// <summary>
        /// With no option, it opens a training with the default option only when nothing is open,
        /// so an existing training is kept. With an option, it opens a new training unless the open
        /// one already uses that option. For example, if a training with option A is open, a
        /// request for B opens a new B training, while a request for A does nothing.
        /// </summary>
        internal void CheckDefaultTraining(DLTrainingOption? trainingOption = null)
        {
            if (trainingOption == null)
            {
                if (m_controller != null && m_controller.TrainerViewModel == null)
                {
                    m_controller.OpenNewTraining(default(DLTrainingOption));
                }
            }
            else if (m_controller != null &&
                (m_controller.TrainerViewModel == null || m_controller.TrainerViewModel.TrainingOption != trainingOption.Value))
            {
                m_controller.OpenNewTraining(trainingOption.Value);
            }
        }

        private void OnController_ViewModelChanged(object? sender, EventArgs e)
        {
            // Runs after the controller swaps its trainer view model. The WPF flag and the header
            // button both get the same document-based answer.
            m_panelModel.Training = m_controller?.TrainerViewModel;
            m_panelModel.CanAddNewTraining = CanAddNewTraining();
            m_header.NewTrainingButton.Enabled = CanAddNewTraining();
        }

        private void OnExportONNX_Click(object? sender, EventArgs e)
        {
            m_controller?.ExportModel(data.ModelFormats.ONNX);
        }

        private void OnExportCZANN_Click(object? sender, EventArgs e)
        {
            m_controller?.ExportModel(data.ModelFormats.CZANN);
        }

        private void OnHomeButton_Click(object? sender, EventArgs e)
        {
            calnera.BrowserUI.ViewerManager.ShowViewPanel(m_viewerContext, "ai.trainers.homescreen.viewpanel");
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // F1 on the panel goes to the same help display as the Help menu item. It is marked
            // handled so it does not reach parent controls.
            OnShowHelp_Click(null, hevent);
            hevent.Handled = true;
        }

        private void OnShowHelp_Click(object? sender, EventArgs e)
        {
            ContextHelpProvider.ShowHelp(7000);
        }

        private void OnOpenInPipeline_Click(object? sender, EventArgs e)
        {
            // CanExecute is checked first, so the click does nothing while the command is
            // unavailable.
            if (m_controller != null && m_controller.OpenInPipelineCommand.CanExecute(null))
            {
                m_controller.OpenInPipelineCommand.Execute(null);
            }
        }

        private void OnTrainTraining_Click(object? sender, EventArgs e)
        {
            // A local training trains directly when both the trainer and the command allow it.
            // Otherwise, including a local training that cannot train right now, the click falls
            // through to a cloud upload if the trainer allows one. The menu text set in
            // OnMenuButton_DropDownOpening follows the same local/cloud split.
            if (m_controller != null)
            {
                if (m_controller.TrainerViewModel?.IsLocalTraining == true && m_controller.TrainerViewModel?.CanTrain == true && m_controller.TrainCommand.CanExecute(null))
                {
                    m_controller.TrainCommand.Execute(null);
                    return;
                }

                if (m_controller.TrainerViewModel?.CanUploadToCloud == true)
                {
                    m_controller.UploadToCloudCommand.Execute(null);
                }
            }
        }

        private void OnDeleteTraining_Click(object? sender, EventArgs e)
        {
            m_controller?.DeleteTraining();
        }

        private void OnRenameTraining_Click(object? sender, EventArgs e)
        {
            m_controller?.RenameTraining();
        }

        private void OnDuplicateTraining_Click(object? sender, EventArgs e)
        {
            m_controller?.DuplicateTraining();
        }

        private void OnNewTraining_Click(object? sender, EventArgs e)
        {
            // The new training reuses the open training's option. With nothing open, the
            // controller's parameterless overload is used instead.
            if (m_controller?.TrainerViewModel != null)
            {
                TrainerViewModel vm = (TrainerViewModel)m_controller.TrainerViewModel;
                m_controller.OpenNewTraining(vm.TrainingOption);
            }
            else
            {
                m_controller?.OpenNewTraining();
            }
        }

        private void OnResetTraining_Click(object? sender, EventArgs e)
        {
            m_controller?.RequestAndResetTraining(Resources.ResourceStrings.DLTrainer_ResetTraining_Menu_Message, true);
        }

        private void OnAdaptTraining_Click(object? sender, EventArgs e)
        {
            m_controller?.RequestAndAdaptTraining();
        }

        private void OnOpenTraining_Click(DLTrainerSetupDescriptor descriptor)
        {
            // The descriptor is compared with the active training by MetadataId, not by object
            // identity, and an already active training is not reopened.
            if (m_controller != null && m_controller.GetActiveDescriptor()?.MetadataId != descriptor.MetadataId)
            {
                m_controller.OpenTraining(descriptor, true);
            }
        }


        /// <summary>
        /// The whole drop-down is rebuilt on every opening, so the list of trainings and each
        /// item's enabled state match the current document and trainer.
        /// </summary>
        private void OnMenuButton_DropDownOpening(object? sender, EventArgs e)
        {
            ToolStripItemCollection buttonDropDownItems = (m_header.MenuButton).DropDownItems;

            buttonDropDownItems.Clear();
            m_showMore.DropDownItems.Clear();

            // Without a viewer context or a controller the drop-down stays empty, including the
            // fixed actions.
            if (m_viewerContext == null || m_controller == null)
            {
                return;
            }

            {
                //Sort descriptors
                List<DLTrainerSetupDescriptor> descriptors = DLTrainerMetadata.LoadTrainingNames(m_viewerContext.getDocument());

                {
                    //Sort active last used
                    DLTrainerSetupDescriptor? activeTraining = m_controller.GetActiveDescriptor();

                    // The active training goes first. That is the controller's open training if
                    // there is one, otherwise the id the document stores as active.
                    if (activeTraining != null)
                    {
                        // The training is looked up again in the freshly loaded list, so the
                        // Remove call below gets an element of that list. It stays null if the
                        // training is no longer in the document.
                        activeTraining = descriptors.FirstOrDefault(x => x.MetadataId == activeTraining.MetadataId);
                    }
                    else
                    {
                        long activeId = DLTrainerMetadata.GetActiveTrainingID(m_viewerContext.getDocument());
                        activeTraining = descriptors.FirstOrDefault(x => x.MetadataId == activeId);
                    }

                    // Moving the active training to index 0 keeps it among the first five visible
                    // entries.
                    if (activeTraining != null)
                    {
                        descriptors.Remove(activeTraining);
                        descriptors.Insert(0, activeTraining);
                    }
                }

                // At most five trainings go straight into the menu. Each lambda captures its own
                // loop variable, so every item opens its own descriptor. With eight trainings,
                // five appear here and three go under More.
                foreach (DLTrainerSetupDescriptor descr in descriptors.Take(5))
                {
                    buttonDropDownItems.Add(
                        descr.Name,
                        null,
                        (s, i) => OnOpenTraining_Click(descr));
                }

                foreach (DLTrainerSetupDescriptor descr in descriptors.Skip(5))
                {
                    m_showMore.DropDownItems.Add(
                        descr.Name,
                        null,
                        (s, m) => OnOpenTraining_Click(descr));
                }

                // With exactly five trainings, Skip(5) yields nothing and More is left out.
                if (descriptors.Count > 5)
                {
                    buttonDropDownItems.Add(m_showMore);
                }
            }

            Document? document = m_viewerContext.getDocument();

            // Open in pipeline is hidden for cloud trainings. For local trainings it is enabled
            // only when the model can run. With no trainer view model, both values fall back to
            // false.
            m_openInPipeline.Visible = m_controller.TrainerViewModel?.IsLocalTraining ?? false;
            m_openInPipeline.Enabled = m_controller.TrainerViewModel?.CanRunModel ?? false;

            m_newTraining.Enabled = CanAddNewTraining();
            m_duplicateTraining.Enabled = document != null && m_controller.TrainerViewModel?.IsCompatible == true;
            // For a local training, the Train item shows the trainer's own button name, or the
            // default label. Otherwise it becomes an upload item enabled by CanUploadToCloud,
            // matching OnTrainTraining_Click.
            if (m_controller.TrainerViewModel?.IsLocalTraining ?? false)
            {
                m_train.Enabled = m_controller.TrainerViewModel?.CanTrain ?? false;
                m_train.Text = m_controller.TrainerViewModel?.TrainButtonName ?? Resources.ResourceStrings.DLTrainer_TrainButton;
            }
            else
            {
                m_train.Enabled = m_controller.TrainerViewModel?.CanUploadToCloud ?? false;
                m_train.Text = Resources.ResourceStrings.DLTrainer_UploadButton;
            }
            m_renameTraining.Enabled = m_controller.TrainerViewModel?.IsCompatible ?? false;
            m_deleteTraining.Enabled = m_controller.CanDeleteTraining();
            m_exportONNX.Enabled = m_controller.CanExportONNXModel();
            m_exportCZANN.Enabled = m_controller.CanExportModelWithPythonBackend();
            // Reset is enabled only when there is something to discard: a checkpoint or an ONNX
            // model.
            m_resetTraining.Enabled = m_controller.TrainerViewModel?.HasCheckpoint == true || m_controller.TrainerViewModel?.HasONNXModel == true;
            // Adapt is offered only when the trainer reports it is not compatible, the opposite of
            // rename and duplicate. With no trainer view model the comparison yields false, so the
            // item stays disabled.
            m_adaptTraining.Enabled = m_controller.TrainerViewModel?.IsCompatible == false;

            // The fixed actions follow the training list in groups split by separators, which are
            // created anew on each opening.
            buttonDropDownItems.Add(new ToolStripSeparator());
            buttonDropDownItems.Add(m_homeScreen);
            buttonDropDownItems.Add(new ToolStripSeparator());
            buttonDropDownItems.Add(m_newTraining);
            buttonDropDownItems.Add(m_duplicateTraining);
            buttonDropDownItems.Add(m_renameTraining);
            buttonDropDownItems.Add(m_deleteTraining);

            buttonDropDownItems.Add(new ToolStripSeparator());
            buttonDropDownItems.Add(m_train);
            buttonDropDownItems.Add(m_openInPipeline);
            buttonDropDownItems.Add(m_resetTraining);
            buttonDropDownItems.Add(m_adaptTraining);

            buttonDropDownItems.Add(new ToolStripSeparator());
            buttonDropDownItems.Add(m_exportONNX);
            buttonDropDownItems.Add(m_exportCZANN);
            buttonDropDownItems.Add(new ToolStripSeparator());
            buttonDropDownItems.Add(m_showHelp);
        }

        private void OnLoginButtonHeader_Click(object? sender, EventArgs e)
        {
            // A new host and popup are built on every click and bound to the shared login view
            // model.
            ElementHost host = new ElementHost();

            if (m_authViewModel != null)
            {
                LogInOutPopup lip = new LogInOutPopup() { DataContext = m_authViewModel };
                host.Child = lip;
                host.Size = new Size(280, 110);

                PopupControl.Popup popup = new PopupControl.Popup(host)
                {
                    ShowingAnimation = PopupControl.PopupAnimations.None,
                    FocusOnOpen = true,
                    Resizable = false,
                    AutoSize = true,
                };
                Rectangle rect = m_header.LoginButton.Bounds;
                // The popup opens just below the login button's lower-left corner, converted from
                // header coordinates to screen coordinates.
                Point pos = m_header.PointToScreen(new Point(rect.Left, rect.Bottom));
                // Handing the popup's Close to the view model lets the WPF login content dismiss
                // the popup itself.
                m_authViewModel.Close = popup.Close;
                popup.Show(pos);
            }
        }

        private void Authentication_Changed(object? sender, PropertyChangedEventArgs e)
        {
            // Only IsAuthenticated changes are handled. The handler swaps the login icon and
            // tooltip, then asks the open trainer to recompute its upload state and message.
            if (e.PropertyName == nameof(IAuthenticationSupport.IsAuthenticated))
            {
                ToolStripButton loginButton = m_header.LoginButton;
                if (m_authSupport?.IsAuthenticated ?? false)
                {
                    loginButton.Image = Images.cloud_logged_in_icon_16;
                    loginButton.ToolTipText = "Logged in as: " + m_authSupport?.Username;
                }
                else
                {
                    loginButton.Image = Images.cloud_logged_out_icon_16;
                    loginButton.ToolTipText = AITrainings.Resources.ResourceStrings.LogInOutPopup_LoginMessage;
                }

                if (m_controller?.TrainerViewModel != null)
                {
                    //Update CanUpload state & info message.
                    m_controller.TrainerViewModel.UpdateCanUploadAndInfoMessage();
                }
            }
        }

        private void On_DocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            if (m_viewerContext != null)
            {
                // Re-evaluates whether a new training may be added whenever the viewed document
                // changes.
                m_header.NewTrainingButton.Enabled = CanAddNewTraining();
                m_panelModel.CanAddNewTraining = CanAddNewTraining();
            }
        }

        private void OnClose_Click(object? sender, EventArgs e)
        {
            calnera.BrowserUI.ViewerManager.HideViewPanel(m_viewerContext, FormsViewPanelDescriptor.VIEWPANEL_ID);
        }

        /// <summary>
        /// Moves the DocumentChanged subscription from the old context to the new one and hands the
        /// context to the controller, so events from the previous document no longer reach this
        /// panel. Passing null, as Close does, only detaches.
        /// </summary>
        public void SubViewChanged(ViewerContext newSubViewer)
        {
            if (m_viewerContext != null)
            {
                m_viewerContext.DocumentChanged -= On_DocumentChanged;
            }

            m_viewerContext = newSubViewer;

            if (m_controller != null)
            {
                m_controller.ViewerContext = newSubViewer;
            }

            if (m_viewerContext != null)
            {
                m_viewerContext.DocumentChanged += On_DocumentChanged;
                m_header.NewTrainingButton.Enabled = CanAddNewTraining();
                m_panelModel.CanAddNewTraining = CanAddNewTraining();
            }
        }



        /// <summary>
        /// A non-forced close that the controller refuses returns false and leaves everything in
        /// place. With force, the controller's answer is ignored. Otherwise the panel detaches from
        /// the viewer context, authentication and controller events, then disposes the controller
        /// and sets it to null.
        /// </summary>
        public bool Close(bool force)
        {
            if (m_controller != null)
            {
                bool closeRes = m_controller.CloseTraining(force);
                if (!force && !closeRes)
                {
                    return false;
                }

                m_controller.ResetObjectFilter();
            }

            SubViewChanged(null);

            if (m_authSupport != null)
            {
                m_authSupport.PropertyChanged -= Authentication_Changed;
            }

            if (m_controller != null)
            {
                m_controller.ViewModelChanged -= OnController_ViewModelChanged;
                m_controller.ViewerContext = null;
                m_controller.Dispose();
                m_controller = null;
            }

            return true;
        }

        /// <summary>
        /// A new training needs an open document whose image container is writable. With no context
        /// or no document, the answer is false.
        /// </summary>
        private bool CanAddNewTraining()
        {
            Document? document = m_viewerContext?.getDocument();

            return document != null && !document.ImageContainer.IsReadOnly;

        }
    }
}
