/*
 * Coordinates a deep-learning segmentation training with the image viewer and the viewer's
 * document. The controller follows the viewer's document, scope, tool and viewer type, opens the
 * training that the document's metadata marks as active, and mirrors it into a TrainerViewModel.
 * User commands (classes, objects, rename, duplicate, delete, train, export) change the view
 * model, save it through DLTrainerSetupConverter and a setup descriptor, and apply tag changes to
 * objects through TrainerCommands. Document events flow back in: object changes reload the class
 * object lists, and executed or undone trainer commands reopen the training from metadata. The
 * ViewerContext setter is the entry point that wires this up, and the state is shared in
 * m_document, m_viewerContext, m_viewModel, m_descriptor and m_compatibleImagesets.
 */
using AITrainings;
// using calnera.analysis.operations.segmentation.dl;
using calnera.analysis.preferences;
using calnera.analysisui.actions;
using calnera.browser;
using calnera.browser.actions;
using calnera.browser.commands;
using calnera.browser.filter;
using calnera.browser.runtime;
using calnera.browser.ui;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.visionui;
using BrowserControls;
using DeepLearningTrainer.commands;
using DeepLearningTrainer.data;
// using DeepLearningTrainer.models;
using DeepLearningTrainer.preferences;
using DeepLearningTrainer.views;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Vision.ProductUsage;
using Vision.Wpf.Controls;
using static calnera.BrowserUI;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using FrameworkElement = System.Windows.FrameworkElement;
using ICommand = System.Windows.Input.ICommand;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using RadioButton = System.Windows.Controls.RadioButton;

namespace DeepLearningTrainer
{
	internal class DLController : IDisposable, ITrainerViewModelSite
	{
        /// <summary>
        /// Looks the logger up again on every access instead of caching it.
        /// </summary>
        private ILogger Log => LogManager.GetLogger(typeof(DLController));

        public const string TrainingFolderSuffix = ".trainings";
		private const string DuplicateTrainingCaption = "Duplicate Training";
		private const string RenameTrainingCaption = "Rename Training";
        /// <summary>
        /// Passed as TrainingOperation in CreateTrainingSettings.
        /// </summary>
        private const string SegmentationOperation = "Train_segmentation";

        /// <summary>
        /// Usage-log component ids. ExportModel picks one of the first two by model format, and
        /// ExecuteOpenInPipeline uses the third.
        /// </summary>
        public const string ExportONNXModelId = "deeplearning.ExportONNXModel";
        public const string ExportCZANNModelId = "deeplearning.ExportCZANNModel";
        public const string OpenInPipelineId = "deeplearning.OpenInPipeline";

        /// <summary>
        /// Raised at the end of every TrainerViewModel assignment, including the assignment to null
        /// in CloseTraining.
        /// </summary>
        public event EventHandler ViewModelChanged;

        /// <summary>
        /// Smallest total voxel count that ExecuteTrain accepts. It is computed once per controller
        /// from the preferences current at construction: tile size squared times the truncated
        /// product of batch size and 1.25. For example, tile size 256 and batch size 8 give 65536 *
        /// 10 = 655360.
        /// </summary>
        private readonly long MinImageSetVoxelCount = (int)Math.Pow(DLTrainerPreferences.PreferredTileSize, 2) * (int)(DLTrainerPreferences.BatchSize * 1.25);

		/// <summary>
		/// Threshold below which GetClassInfo warns for a non-background class. It is compared
		/// against slice counts.
		/// </summary>
		private const int MinRecommendedNumberOfObjsPerClass = 50;
        internal readonly object DLTrainerPreviewJobFamily = new object();

		/// <summary>
		/// Nesting counter. While it is above zero, UpdateTrainingImagesetsAndPrimaryScope does
		/// nothing; ExecuteRenameClass raises it around the tag rename.
		/// </summary>
		private int m_suspendUpdate;

		public AITrainings.LogInOutPopupViewModel AuthViewModel { get; }

		public Document Document
		{
			get
			{
				return m_document;
			}
		}

		/// <summary>
		/// Drives the live segmentation preview. It is created in the constructor with this
		/// controller passed in, and it is disposed and cleared in Dispose.
		/// </summary>
		private DLTrainerSegmentationPreview DLSegmentationPreview { get; set; }

		/// <summary>
		/// Only creates the commands and helpers. Nothing is loaded until ViewerContext is
		/// assigned. ResetTrainingFunc asks the user first and does not save the reset to metadata.
		/// </summary>
		public DLController(AITrainings.LogInOutPopupViewModel authViewModel)
		{
			AddObjectCommand = RelayCommand.Create<TrainerClassViewModel>(ExecuteAddObject);
			AddClassCommand = RelayCommand.Create(ExecuteAddClass);
			RemoveClassCommand = RelayCommand.Create<TrainerClassViewModel>(ExecuteRemoveClass);
			// Rename is the only command here with a can-execute check. It is disabled while a
			// training runs and for the background class.
			RenameClassCommand = RelayCommand.Create<TrainerClassViewModel>(ExecuteRenameClass, CanExecuteRenameClass);
			SelectObjectCommand = RelayCommand.Create<TrainerClassItem>(ExecuteSelectObject);
			RemoveObjectCommand = RelayCommand.Create<TrainerClassItem>(ExecuteRemoveObject);
			TrainCommand = RelayCommand.Create(ExecuteTrain);
			OpenInPipelineCommand = RelayCommand.Create(ExecuteOpenInPipeline);
			UploadToCloudCommand = RelayCommand.Create(ShowUploadToCloudDialog);
			NewTrainingCommand = RelayCommand.Create<DLTrainingOption?>(OpenNewTraining);
			RenameTrainingCommand = RelayCommand.Create(RenameTraining);
			SetClassActiveCommand = RelayCommand.Create<TrainerClassViewModel>(ExecuteSetClassActive);
			OpenDrawingHelp = RelayCommand.Create(ExecuteOpenDrawingHelp);
			// Lets the view reject a channel selection before it is applied (see
			// ExecuteChannelValidation).
			ChannelValidation = ExecuteChannelValidation;
			ResetTrainingFunc = () => RequestAndResetTraining(DeepLearningTrainer.Resources.ResourceStrings.DLTrainer_Reset_TrainingOptionsMessage, false);
			DLSegmentationPreview = new DLTrainerSegmentationPreview(this);
			AuthViewModel = authViewModel;
			m_drawObjectsApp = new DrawObjectsApp();
		}

		public ICommand AddObjectCommand { get; private set; }
		public ICommand AddClassCommand { get; private set; }
		public ICommand RemoveClassCommand { get; private set; }
		public ICommand RenameClassCommand { get; private set; }
		public ICommand SelectObjectCommand { get; private set; }
		public ICommand RemoveObjectCommand { get; private set; }
		public ICommand TrainCommand { get; private set; }
		public ICommand OpenInPipelineCommand { get; private set; }
		public ICommand UploadToCloudCommand { get; private set; }
		public ICommand NewTrainingCommand { get; private set; }
		public ICommand RenameTrainingCommand { get; private set; }
		public ICommand SetClassActiveCommand { get; private set; }
		public ICommand OpenDrawingHelp { get; private set; }
		public Func<List<Channel>, bool> ChannelValidation { get; private set; }
		public Func<bool> ResetTrainingFunc { get; private set; }

		public ViewerContext ViewerContext
		{
			get
			{
				return m_viewerContext;
			}
			// Detaches every handler from the previous context and clears its draw-objects app
			// before attaching to the new context, so the old viewer no longer forwards events or
			// drawing. After that the order matters: the stack view model is set before
			// SetDocument, and SetDocument may open the last training, which
			// InitializeObjectFilter and CheckDrawTool then read. Setting null, as Dispose does,
			// takes the same path and closes the training through SetDocument(null) when a
			// document was open.
			set
			{
				if (m_viewerContext != null)
				{
					m_viewerContext.DocumentChanged -= OnViewerContext_DocumentChanged;
                    m_viewerContext.ToolChanged -= OnViewerContext_ToolChanged;
                    m_viewerContext.ScopeChanged -= OnViewerContext_ScopeChanged;
                    m_viewerContext.ViewerTypeChanged -= OnViewerContext_ViewerTypeChanged;
                    m_viewerContext.ViewerInitialized -= OnViewerContext_ViewerInitialized;
                    m_viewerContext.PlaneChanged -= OnViewerContext_BoundsChanged;
                    m_viewerContext.FrameChanged -= OnViewerContext_BoundsChanged;
                    m_viewerContext.ViewPortChanged -= OnViewerContext_BoundsChanged;
                    m_viewerContext.SetDrawObjectsApp(null);
				}
				m_viewerContext = value;
				if (m_viewerContext != null)
				{
					m_viewerContext.DocumentChanged += OnViewerContext_DocumentChanged;
                    m_viewerContext.ToolChanged += OnViewerContext_ToolChanged;
                    m_viewerContext.ScopeChanged += OnViewerContext_ScopeChanged;
                    m_viewerContext.ViewerTypeChanged += OnViewerContext_ViewerTypeChanged;
                    m_viewerContext.ViewerInitialized += OnViewerContext_ViewerInitialized;
                    m_viewerContext.PlaneChanged += OnViewerContext_BoundsChanged;
                    m_viewerContext.FrameChanged += OnViewerContext_BoundsChanged;
                    m_viewerContext.ViewPortChanged += OnViewerContext_BoundsChanged;
                }
				SetDrawObjectApp();

				// Live preview is offered only in the 2D slice viewer. Any other viewer id, or no
				// context at all, turns it off.
				var viewerId = m_viewerContext?.getViewerFactoryId();
                if (m_viewModel != null)
					m_viewModel.IsViewerPreviewAware = "stackviewmodule.viewer.2D".Equals(viewerId);

                StackViewModel = m_viewerContext?.getStackViewModel();
				DLSegmentationPreview?.SetStackViewModel(StackViewModel);
				SetDocument(m_viewerContext?.getDocument());
				InitializeObjectFilter();
				CheckDrawTool();
				// Re-activates the draw tool when the training still reports it active after
				// CheckDrawTool.
				if (m_viewModel?.IsDrawToolActive ?? false)
				{
					calnera.BrowserUI.ToolManager.activateTool("calnera.objectstoreui.tools.DrawTool");
				}
			}
		}

		/// <summary>
		/// The document switch goes through RunUI, like the other handlers here that touch the view
		/// model.
		/// </summary>
		private void OnViewerContext_DocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
		{
			RunUI<Document>(SetDocument, args.NewDocument);
		}

		public StackViewModel StackViewModel
		{
			get
			{
				return m_stackViewModel;
			}
			// Clears the preview first so no result from the previous view remains, then moves the
			// selection subscription to the new stack view model.
			set
			{
				if (m_stackViewModel != null)
				{
					m_stackViewModel.getViewSelection().ViewSelectionChanged -= OnSelectionChanged;
				}
				DLSegmentationPreview?.ClearPreview();
				m_stackViewModel = value;
				if (m_stackViewModel != null)
				{
					m_stackViewModel.getViewSelection().ViewSelectionChanged += OnSelectionChanged;
				}
			}
		}

		/// <summary>
		/// Plane, frame and viewport changes all refresh the preview, but only when a training and
		/// a document are open.
		/// </summary>
		private void OnViewerContext_BoundsChanged(object sender, System.EventArgs e)
		{
			if (m_viewModel == null || m_document == null || DLSegmentationPreview == null)
				return;
            RunUI(new Action(DLSegmentationPreview.UpdatePreview));
        }

		public TrainerViewModel TrainerViewModel
		{
			get
			{
				return m_viewModel;
			}
			// Swaps the property-change subscriptions of the view model and its Preview, hands the
			// model to the draw-objects app, then re-evaluates whether drawing is allowed. Setting
			// null detaches everything and removes the draw app from the viewer.
			private set
			{
				if (m_viewModel != null)
				{
					m_viewModel.PropertyChanged -= OnViewModel_PropertyChanged;
					m_viewModel.Preview.PropertyChanged -= OnPreviewViewModel_PropertyChanged;
				}
				m_viewModel = value;
				m_drawObjectsApp?.Model = value;
				if (m_viewModel != null)
				{
					m_viewModel.PropertyChanged += OnViewModel_PropertyChanged;
					m_viewModel.Preview.PropertyChanged += OnPreviewViewModel_PropertyChanged;
				}
				SetDrawObjectApp();
				ViewModelChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public DLTrainerSetupDescriptor GetActiveDescriptor()
		{
			return m_descriptor;
		}

		/// <summary>
		/// Refuses while a training runs, and OpenNewTraining, OpenTraining and OpenLastTraining
		/// stop when it refuses. Otherwise it drops the descriptor and the view model. It returns
		/// true even when nothing was open.
		/// </summary>
		public bool CloseTraining(bool force = false)
		{
			if (m_viewModel != null && m_viewModel.IsRunning)
				return false;
			if (m_viewModel != null)
			{
				m_descriptor = null;
				TrainerViewModel = null;
			}
			return true;
		}

		/// <summary>
		/// Clears only the tag list of the primary object filter and leaves the object types. It
		/// writes back only when tags were set, and does nothing when CopyOrNull yields null.
		/// </summary>
		public void ResetObjectFilter()
		{
            if (m_viewerContext == null)
			    return;

            StackViewModel stackViewModel = m_viewerContext.getStackViewModel();
            ObjectViewSettings objectSettings = stackViewModel.ObjectSettings;
            // Works on a copy and assigns the changed settings back through ObjectSettings.
            ObjectFilterSettings objectFilterSettings = ObjectFilterSettings.CopyOrNull(objectSettings.Primary);
            if (objectFilterSettings == null)
                return;

            if (objectFilterSettings.Tags != null && objectFilterSettings.Tags.Length > 0)
            {
                objectFilterSettings.Tags = null;
                objectSettings.Primary = objectFilterSettings;
                stackViewModel.ObjectSettings = objectSettings;
            }
        }

		/// <summary>
		/// Returns early for the same document, so a repeated assignment does not reopen the
		/// training. Switching documents clears the preview and moves the five event subscriptions.
		/// A non-null document opens its last active training; null closes the current one.
		/// </summary>
		private void SetDocument(Document document)
		{
			if (m_document == document)
				return;
			if (m_document != null)
			{
				DLSegmentationPreview?.ClearPreview();
				m_document.ObjectChanged -= OnDocument_ObjectChanged;
				m_document.CommandStackChanged -= OnDocument_CommandStackChanged;
				m_document.StructureChanged -= OnDocument_StructureChanged;
				m_document.ColorSettingsChanged -= OnDocument_ColorSettingsChanged;
				m_document.ChannelNameChanged -= OnDocument_ChannelNameChanged;
			}
			m_document = document;
			if (m_document != null)
			{
				m_document.ObjectChanged += OnDocument_ObjectChanged;
                m_document.CommandStackChanged += OnDocument_CommandStackChanged;
				m_document.StructureChanged += OnDocument_StructureChanged;
                m_document.ColorSettingsChanged += OnDocument_ColorSettingsChanged;
				m_document.ChannelNameChanged += OnDocument_ChannelNameChanged;
				OpenLastTraining();
			}
			else
			{
				CloseTraining();
			}
		}

		/// <summary>
		/// Builds a fresh view model from the stored setup and replaces the current one. When
		/// oldViewModel is given (on a scope change), UI state is carried over by class name: the
		/// active class while drawing, each class's expansion state, and the preview switch, class
		/// and opacity. The modifications flag is kept only if the new training has a checkpoint or
		/// an ONNX model. Nothing happens without a document and a viewer.
		/// </summary>
		private void InternalOpenTraining(DLTrainerSetup trainerSetup, TrainerViewModel oldViewModel)
		{
			if (m_document == null || m_viewerContext == null)
				return;

			var viewModel = new TrainerViewModel(this, AuthViewModel);
			var scope = m_viewerContext.getStackViewModel().getScope();
			DLTrainerSetupConverter.Load(trainerSetup, viewModel, m_document, scope, m_viewerContext.getStackViewModel().ObjectSettings.UseAnalysis);

			var channels = viewModel.TrainingSetup.Channels ?? Array.Empty<int>();
			// Caches the image sets that match the training's pixel type and channels.
			// ReloadObjectsForClasses and UpdateTrainingImagesetsAndPrimaryScope read this cache.
			m_compatibleImagesets = ValidationHelper.GetCompatibleImagesets(viewModel.PixelType, m_document, channels, m_viewerContext.getStackViewModel().ObjectSettings.UseAnalysis);

			var isPreviewOn = false;
			string selectedPreviewClassName = null;
            float opacity = 1.0f;
			if (oldViewModel != null)
			{
				if (oldViewModel.IsDrawToolActive && oldViewModel.ActiveClass != null)
				{
					var activeClass = viewModel.Classes.FirstOrDefault(x => x.Name == oldViewModel.ActiveClass.Name);
					if (activeClass != null)
					{
						activeClass.IsActive = true;
					}
				}
				if (viewModel.HasCheckpoint || viewModel.HasONNXModel)
				{
					viewModel.HasModifications = oldViewModel.HasModifications;

				}

				// PREVIEW STATE
				isPreviewOn = oldViewModel.Preview.IsPreviewOn;
                selectedPreviewClassName = oldViewModel.Preview.SelectedPreviewClass?.Name;
                opacity = oldViewModel.Preview.PreviewOpacity;

				foreach (var oldClass in oldViewModel.Classes)
				{
					var newClass = viewModel.Classes.FirstOrDefault(c => c.Name == oldClass.Name);
					if (newClass != null)
					{
						newClass.IsExpanded = oldClass.IsExpanded;
					}
				}
			}

			var viewerId = m_viewerContext?.getViewerFactoryId();
			viewModel.IsViewerPreviewAware = "stackviewmodule.viewer.2D".Equals(viewerId);

			// The view model is assigned before the preview state is restored, so its Preview
			// handler is already subscribed and the restore triggers a preview update. The preview
			// stays off for an incompatible training even if it was on before.
			TrainerViewModel = viewModel;
			if (isPreviewOn && viewModel.IsCompatible)
			{
				TrainerViewModel.Preview.IsPreviewOn = true;
                // Becomes null when no preview class of the new training has the old name.
                TrainerViewModel.Preview.SelectedPreviewClass = viewModel.Preview.PreviewClasses.FirstOrDefault(it =>  it.Name == selectedPreviewClassName);
                TrainerViewModel.Preview.PreviewOpacity = opacity;
            }

			TrainerViewModel.DontShowAgainDrawingTip = DLTrainerPreferences.DontShowAgainDrawingTip;
			CheckDrawTool();
			// Objects load after the draw-tool check and before the filter, so object counts and
			// can-add flags reflect the new training.
			ReloadAllObjects();
			UpdateCanAddObjects();
			InitializeObjectFilter();
		}

		/// <summary>
		/// Mirrors the viewer selection into each class. SelectedObjects becomes those assigned
		/// objects whose ids are selected, and the can-add flag is recomputed from the same ids.
		/// </summary>
		private void OnSelectionChanged(ViewSelection source, ViewSelectionEventArgs args)
		{
			if (m_viewModel == null)
				return;
            var ids = source.ToArray();
            foreach (var segClass in m_viewModel.Classes)
			{
				segClass.SelectedObjects = [.. segClass.AssignedObjects.Where(o => ids.Contains(o.Id))];
				segClass.UpdateCanAddObjects(ids);
			}
        }

		/// <summary>
		/// Saves the current view model. Without a descriptor, a new one is created from the title
		/// and saved through a command that also makes it the active training. With a descriptor,
		/// the setup is written into it, and a command is issued only if that made the descriptor
		/// dirty, so an unchanged setup issues no command.
		/// </summary>
		private void SaveInMetadata(string commandDescription)
		{
			if (m_document == null || m_viewModel == null)
				return;

			// Style rules are rebuilt from the current classes and passed with each save.
			var styles = ObjectsHelper.CreateStyleRules(m_viewModel);

            var trainerSetup = DLTrainerSetupConverter.Save(m_viewModel, m_document);
			if (m_descriptor == null)
			{
				var descriptor = new DLTrainerSetupDescriptor(trainerSetup.Title)
				{
				};
				descriptor.SaveTrainerSetup(trainerSetup);
				TrainerCommands.SaveTraining(m_document, descriptor, commandDescription, styles, setActive: true);
				m_descriptor = descriptor;
			}
			else
			{
				m_descriptor.SaveTrainerSetup(trainerSetup);
				if (m_descriptor.IsDirty)
				{
					TrainerCommands.SaveTraining(m_document, m_descriptor, commandDescription, styles, setActive: false);
				}
			}
		}

		#region IDisposable
		/// <summary>
		/// Clearing ViewerContext first detaches every viewer and document handler and closes the
		/// training. Only then are the preview and the draw app released.
		/// </summary>
		public void Dispose()
		{
			ViewerContext = null;

			DLSegmentationPreview?.Dispose();
			DLSegmentationPreview = null;

			if (m_drawObjectsApp != null)
			{
				m_drawObjectsApp.Model = null;
				m_drawObjectsApp = null;
			}
		}

		#endregion

		#region Training
		/// <summary>
		/// Deletion needs an open training that is not running and at least one training stored in
		/// the document's metadata.
		/// </summary>
		internal bool CanDeleteTraining()
		{
			if (m_viewModel == null)
				return false;
			int numOfTrainings = DLTrainerMetadata.LoadTrainingNames(m_document).Count;
			return !m_viewModel.IsRunning && numOfTrainings > 0;
		}

		/// <summary>
		/// Asks for confirmation, then picks the last of the other stored trainings to open next.
		/// ResetTrainingCore deletes the training folder and clears the model state before the
		/// metadata command runs. The class tag names and the scope ids tell the command which
		/// object tags belong to the training. Afterwards the next training is opened without
		/// setting it active, because its id is handed to the delete command; the panel closes when
		/// no training remains.
		/// </summary>
		internal void DeleteTraining()
		{
			if (m_viewModel == null ||
				m_descriptor == null ||
				m_document == null ||
				m_viewModel.CurrentImage == null)
				return;

			if (m_viewModel.IsRunning)
				return;

			const string stringTitle = "Delete the training?";
			var stringMessage = "This will delete the training from metadata and permanently remove the training " +
                "folder containing checkpoints, log file and ONNX model." +
				"\r\n\r\n"
				+ "Removing the training data cannot be undone. Do you want to delete the training?";
			var messageBox = new BrowserControls.MessageBox(stringTitle, stringMessage, "Delete training", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, 7002);
			if (WindowManager.showDialog(messageBox) != DialogResult.Yes)
				return;

			var tagNames = m_viewModel.Classes.Select(clazz => ObjectsHelper.GetClassTagName(m_viewModel.Title, clazz.Name)).ToArray();

            var nextTrainer = DLTrainerMetadata.LoadTrainingNames(m_document)
                .Where(x => x.MetadataId != m_descriptor.MetadataId)
                .LastOrDefault();

            ResetTrainingCore(false);

			var scopeID = m_document.GetObjectStoreFactory().GetScopeID(m_viewModel.CurrentImage);
			// The union keeps the current image's scope from appearing twice when it is already a
			// training scope.
			var scopeIDs = m_viewModel.GetTrainingScopeIds().Union([scopeID]).ToArray();
			TrainerCommands.DeleteTraining(m_document, scopeIDs, m_descriptor, tagNames, nextTrainer?.MetadataId);

			if (nextTrainer != null)
				OpenTraining(nextTrainer, false);
			else
				CloseTraining();
        }
		/// <summary>
		/// An ONNX export works either by exporting again from a compatible checkpoint through the
		/// Python backend or by copying an existing ONNX file.
		/// </summary>
		internal bool CanExportONNXModel()
		{
			return CanExportModelWithPythonBackend() || 
				(m_viewModel != null && m_viewModel.HasONNXModel);
        }
		internal bool CanExportModelWithPythonBackend()
		{
			return m_viewModel != null && m_viewModel.HasCheckpoint && m_viewModel.HasCompatibleVersion;
        }

        /// <summary>
        /// Asks for a target file and schedules a background job; Job_ExportModelJobFinished
        /// reports the result. An ONNX export with an existing model file is a plain file copy.
        /// Every other case, including every CZANN export, runs the Python export from the
        /// checkpoint with the class names, class colours and the current scope's pixel size.
        /// Scheduling errors are only logged. The usage entry is disposed when the method returns,
        /// on every path.
        /// </summary>
        internal void ExportModel(ModelFormats modelFormat)
		{
			if (m_viewModel == null || m_viewerContext == null)
				return;

            var commandName = modelFormat == ModelFormats.ONNX ? ExportONNXModelId : ExportCZANNModelId;
            using UsageLogEntry usageLogEntry = new UsageLogEntry(log: null);
            usageLogEntry.ComponentId = commandName;
            usageLogEntry.EventName = "action_run";
            usageLogEntry.EventSource = "dl_trainer";

            var extension = modelFormat == ModelFormats.ONNX ? ".onnx" : ".czann";
            using var saveDialog = new SaveDialog
			{
				PathIdentifier = KnownPaths.Configuration,
				DialogOptions = SaveDialogOption.ShowRecentPaths,
				HeaderText = $"Export {modelFormat} model",
				DefaultMessage = $"Export current training's {modelFormat} model",
				FinishButtonText = "Export",
				TargetFile = m_viewModel.Title + extension,
				Filter = $"Training Model|*{extension}",
				SourceDocument = m_document
			};
			saveDialog.MakeTargetFileUnique();
			saveDialog.HelpRequested += Help_Requested;
			if (WindowManager.showDialog(saveDialog) != DialogResult.OK)
				return;

			try
			{
				if (modelFormat == ModelFormats.ONNX && 
					!string.IsNullOrEmpty(m_viewModel.OnnxModel) && 
					File.Exists(m_viewModel.OnnxModel))
				{
					var copyOnnxJob = new CopyFileJob(m_viewModel.OnnxModel, saveDialog.TargetPath)
					{
						Name = $"Export {modelFormat} model"
					};
					copyOnnxJob.JobFinished += Job_ExportModelJobFinished;

					calnera.Browser.JobManager.schedule(
                        copyOnnxJob,
						calnera.browser.jobs.JobSchedulingFlags.None);
					// Returning here keeps the Python export from being scheduled as well.
					return;
				}

				var trainingSettings = new ExportModelSettings
				{
					TrainingBaseFolder = Path.GetDirectoryName(m_viewModel.TrainingFolder),
					TrainingGuid = m_viewModel.Guid.ToString(),
					CheckpointFile = m_viewModel.Checkpoint,
					ClassNames = m_viewModel.Classes.Select(c => c.Name).ToArray(),
					ClassColors = m_viewModel.Classes.Select(c => System.Drawing.Color.FromArgb(c.Color.R, c.Color.G, c.Color.B).ToArgb()).ToArray(),
					PixelSize = m_viewerContext.getStackViewModel().getScope().PixelSize,
					TargetFile = saveDialog.TargetPath,
                    ModelFormat = modelFormat
				};

                var job = ExportModelJob.CreateExportModelPythonJob(trainingSettings);
				job.Task = string.Empty;
				job.Name = $"Export {modelFormat} model";
				job.JobFinished += Job_ExportModelJobFinished;
				calnera.Browser.JobManager.schedule(job, calnera.browser.jobs.JobSchedulingFlags.None);
			}
			catch (Exception ex)
			{
                Log.LogError(ex, $"Export {extension} model failed!");
			}
		}

        /// <summary>
        /// Handles the end of either kind of export job through RunAsync. Only failures are
        /// reported. Python errors are joined with line breaks, a copy job contributes its single
        /// error text, the details go to the log, and the user sees a generic message.
        /// </summary>
        private void Job_ExportModelJobFinished(calnera.browser.jobs.Job job)
        {
			RunAsync(() =>
			{
				if (job.Result == calnera.browser.jobs.JobResult.Failed)
				{
					string errorString = null;
					PythonJob pythonJob = job as PythonJob;
					if (pythonJob != null && pythonJob.Errors.Any())
					{
						errorString = string.Join("\r\n", pythonJob.Errors);
					}
					else if (job is CopyFileJob copyJob && !string.IsNullOrEmpty(copyJob.Error))
					{
						errorString = copyJob.Error;
					}
					Log.LogError("Export Model failed!\r\n" + errorString);
					MessageBox.Show("Export model failed! Check the DLTrainer error log for more info.", "Export Model Result", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			});
        }

        #endregion

        #region presets and channel changed
        /// <summary>
        /// Creates a default setup for the option (the enum's default when null) with a title
        /// unique in the document, opens it and saves it at once. CloseTraining has cleared the
        /// descriptor, so the save creates a new one and marks it active.
        /// </summary>
        internal void OpenNewTraining(DLTrainingOption? trainingOption = null)
		{
			if (m_document == null)
				return;
			if (m_viewModel != null && m_viewModel.IsRunning)
				return;
			var success = CloseTraining();
			if (!success)
				return;

            var setup = DLTrainerSetup.CreateDefaultSetup(trainingOption.GetValueOrDefault());
            
			setup.Title = TrainingNaming.CreateUniqueTrainingName(m_document);
			InternalOpenTraining(setup, null);
			SaveInMetadata("Add training");
		}

		/// <summary>
		/// Opens a stored training. CloseTraining has already run, so a load failure is logged and
		/// leaves the panel closed. When setActive is true, the training is also recorded as active
		/// in metadata.
		/// </summary>
		internal void OpenTraining(DLTrainerSetupDescriptor descriptor, bool setActive)
		{
			if (m_document == null)
				return;
			if (m_viewModel != null && m_viewModel.IsRunning)
				return;
			var success = CloseTraining();
			if (!success)
				return;

			DLSegmentationPreview?.ClearPreview();

			DLTrainerSetup trainerSetup;
			try
			{
				// previous formats of Descriptor didn't have trainersetup serialized in it
				if(descriptor.SerializedTrainerSetup == null)
					descriptor = DLTrainerMetadata.Load(m_document, descriptor.MetadataId);

                trainerSetup = descriptor.LoadTrainerSetup(m_document);
				m_descriptor = descriptor;
			}
			catch (Exception ex)
			{
				Log.Error("Load trainer setup failed", ex);
				return;
			}
			InternalOpenTraining(trainerSetup, null);

			if(setActive)
				TrainerCommands.SetActiveTrainingID(m_document, descriptor.MetadataId);
        }

		/// <summary>
		/// Renames the training after validation. The title changes before the setup is saved, so
		/// the stored setup carries the new name. The command then renames the class tags from the
		/// old title to the new one across the training scopes plus the current scope, and the
		/// object filter is rebuilt for the new tags.
		/// </summary>
		internal void RenameTraining()
		{
			if (m_viewerContext == null || m_document == null || m_descriptor == null || m_viewModel == null || m_viewModel.CurrentImage == null || m_viewModel.IsRunning)
				return;

			var success = ShowRenameTrainingDialog(false, m_viewModel.Title, out var newName);
			if (!success)
				return;

			if (newName == null || newName == m_viewModel.Title)
				return;

			var oldName = m_viewModel.Title;
			m_viewModel.Title = newName;

            var classes = m_viewModel.Classes.ToArray();
			var oldClassNames = classes.Select(c => c.Name).ToArray();

			var trainerSetup = DLTrainerSetupConverter.Save(m_viewModel, m_document);
			m_descriptor.SaveTrainerSetup(trainerSetup);

			var currentScopeID = m_document.GetObjectStoreFactory().GetScopeID(m_viewModel.CurrentImage);
            var scopeIDs = m_viewModel.GetTrainingScopeIds().Union([currentScopeID]).ToArray();
			var styles = ObjectsHelper.CreateStyleRules(classes, newName, scopeIDs);

			TrainerCommands.RenameTraining(m_document, scopeIDs, m_descriptor, oldClassNames, oldName, newName, styles);

			InitializeObjectFilter();
		}

		/// <summary>
		/// Copies the training under a new name. The copy starts untrained: it gets a new Guid, no
		/// ONNX model and no checkpoint, and a training folder beside the original named after the
		/// new Guid. For example, base/&lt;old guid&gt; becomes base/&lt;new guid&gt;. A successful
		/// command is followed by opening the copy without marking it active.
		/// </summary>
		internal void DuplicateTraining()
		{
			if (m_viewerContext == null || m_document == null || m_viewModel == null || m_viewModel.CurrentImage == null || m_viewModel.IsRunning)
				return;

            var existingTrainingNames = DLTrainerMetadata.LoadTrainingNames(m_document).Select(x => x.Name).ToList();
            // The proposed name is a unique copy name, checked against the titles of all stored
            // trainings.
            var title = TrainingNaming.CreateUniqueCopy(m_viewModel.Title, existingTrainingNames);

			var success = ShowRenameTrainingDialog(true, title, out var newName);
			if (!success)
				return;

			if (newName == null)
				return;

			var oldName = m_viewModel.Title;
			var classes = m_viewModel.Classes.ToArray();

			var trainerSetup = DLTrainerSetupConverter.Save(m_viewModel, m_document);
			trainerSetup.Guid = Guid.NewGuid();
			trainerSetup.Title = newName;
            trainerSetup.OnnxModel = null;
            trainerSetup.Checkpoint = null;
            // The same value that ResetTrainingCore restores for an untrained training.
            trainerSetup.UseAllPlanesWithAnyObject = true;
			trainerSetup.TrainingFolder = Path.Combine(Path.GetDirectoryName(trainerSetup.TrainingFolder) ?? string.Empty, trainerSetup.Guid.ToString());

			var descriptor = new DLTrainerSetupDescriptor(trainerSetup.Title);
			descriptor.SaveTrainerSetup(trainerSetup);

			var currentScopeID = m_document.GetObjectStoreFactory().GetScopeID(m_viewModel.CurrentImage);
            var scopeIDs = m_viewModel.GetTrainingScopeIds().Union([currentScopeID]).ToArray();
            var styles = ObjectsHelper.CreateStyleRules(classes, newName, scopeIDs);

			var success2 = TrainerCommands.DuplicateTraining(m_document, descriptor, classes, oldName, newName, styles);
			if (success2)
			{
				OpenTraining(descriptor, false);
			}
		}

		/// <summary>
		/// Reopens the training marked active in metadata, or else the first stored one.
		/// oldViewModel is used only on the active path, so the fallback carries no UI state over.
		/// Load errors are logged and leave the panel closed.
		/// </summary>
		private void OpenLastTraining(TrainerViewModel oldViewModel = null)
		{
			if (m_document == null)
				return;
			var success = CloseTraining();
			if (!success)
				return;

			try
			{
                DLTrainerSetupDescriptor descriptor = null;
                var trainingMetadataId = DLTrainerMetadata.GetActiveTrainingID(m_document);
			    if (trainingMetadataId != imagecore.metadata.MetadataEntry.INVALID_ID)
			    {
				    descriptor = DLTrainerMetadata.Load(m_document, trainingMetadataId);
                }

				if (descriptor != null)
                {
                    m_descriptor = descriptor;

                    var trainerSetup = descriptor.LoadTrainerSetup(m_document);
                    InternalOpenTraining(trainerSetup, oldViewModel);
                    return;
                }

                descriptor = DLTrainerMetadata.LoadFirst(m_document);
                if (descriptor != null)
				{
					OpenTraining(descriptor, false);
				}
			}
			catch (Exception e)
			{
				Log.LogError(e, "Loading Training failed");
			}
		}

		/// <summary>
		/// Combines the confirmation dialog with the reset. It returns false when the user
		/// declines, a training runs, no training is open, or the reset throws.
		/// </summary>
		internal bool RequestAndResetTraining(string message, bool saveInMetadata)
		{
			var res = RequestResetTraining(message);
			if (res)
				return ResetTrainingCore(saveInMetadata);
			return false;
        }
		
		internal bool RequestResetTraining(string message)
        {
			if (m_viewModel == null || m_viewModel.IsRunning)
				return false;

			const string stringTitle = "Reset the training?";
			var messageBox = new BrowserControls.MessageBox(stringTitle, message, "Reset training", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, 7002);
			return WindowManager.showDialog(messageBox) == DialogResult.Yes;
		}

        /// <summary>
        /// Adapts the training to the current image set. The required channel count is the highest
        /// channel id plus one, so ids 0, 1 and 3 need four channels. On consent, the channels and
        /// pixel type are replaced and saved, and the training is reopened. The method returns true
        /// whether or not the user agreed; only a missing current image gives false.
        /// </summary>
        internal bool RequestAndAdaptTraining()
		{
			if (m_viewModel?.CurrentImage == null)
				return false;

            var channels = DLTrainerSetupConverter.CreateChannelViewModels(m_viewModel.CurrentImage);
            var maxSelectedChannelId = channels.Count == 0 ? 0 : channels.Max(c => c.Id);
            var requiredChannelCount = channels.Count == 0 ? 0 : maxSelectedChannelId + 1;

            PixelType pixelType = m_viewModel.CurrentImage.PixelType;
			var pixelTypeName = pixelType.Info().Name;

			string requestMessage = $"This will change the training to work with image sets containing at least {requiredChannelCount} {pixelTypeName} {(requiredChannelCount > 1 ? "channels" : "channel")}." +
				"The training will be adapted and objects from incompatible image sets will no longer be used. \r\n" +
				"\nDo you want to adapt to the current imageset?";
            var success = RequestAdaptTraining(requestMessage);
			if (success)
			{
				AdaptTrainingCore(channels, pixelType, true);
				OpenLastTraining();
            }

			return true;
        }


        /// <summary>
        /// Only asks; it changes nothing. It returns false without a dialog when a part is missing
        /// or a training runs.
        /// </summary>
        internal bool RequestAdaptTraining(string message)
		{
			if (m_viewModel == null || m_descriptor == null || m_document == null || m_viewModel.CurrentImage == null)
				return false;
			if (m_viewModel.IsRunning)
				return false;

            _ = m_viewModel.CurrentImage.PixelType.Info().Name;

            const string stringTitle = "Adapt to current image set?";
			var messageBox = new BrowserControls.MessageBox(stringTitle, message, "Adapt Training", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, 7002);
			if (WindowManager.showDialog(messageBox) != DialogResult.Yes)
				return false;

			return true;
        }

        /// <summary>
        /// ITrainerViewModelSite callbacks through which the view model asks for validation against
        /// the document and for saving.
        /// </summary>
        void ITrainerViewModelSite.ValidateTrainingSettings()
        {
			if (m_viewModel == null || m_document == null)
				return;

			ValidationHelper.ValidateViewModel(m_viewModel, m_document);
		}

		void ITrainerViewModelSite.SaveChanges(string commandDescription)
		{
			SaveInMetadata(commandDescription);
		}

		/// <summary>
		/// Set by ExecuteChannelValidation and consumed once by the SelectedChannels branch of
		/// OnViewModel_PropertyChanged, after the view model has applied the new channels.
		/// </summary>
		private bool m_adaptTrainingOnChannelRequest = false;
		private bool m_resetTrainingOnChannelRequest = false;
		/// <summary>
		/// Approves or rejects a channel selection before the view model applies it. An empty
		/// selection is refused while the view model lists channels. If the set really changes and
		/// the training has a result, the user must agree to a reset. Otherwise, if a training
		/// image set has fewer channels than needed, the user must agree to adapt; for example, ids
		/// 0 and 2 need three channels, so an image set with SizeC 2 triggers the question. An
		/// unchanged selection returns true without a dialog.
		/// </summary>
		private bool ExecuteChannelValidation(List<Channel> newChannels)
        {
			if (m_viewModel == null)
				return false;

			if (newChannels.Count == 0 && m_viewModel.Channels.Count > 0)
				return false;

			var maxSelectedChannelId = newChannels.Count == 0 ? 0 : newChannels.Max(c => c.Id);
			var requiredChannelCount = newChannels.Count == 0 ? 0 : maxSelectedChannelId + 1;
            // Order is ignored: the same count, with every current channel found in the new list,
            // counts as unchanged.
            bool channelsChanged = m_viewModel.SelectedChannels.Count != newChannels.Count ||
                !m_viewModel.SelectedChannels.All(newChannels.Contains);
            if (channelsChanged)
			{
                bool confirmChangeChannelConfiguration = m_viewModel.TrainingImagesets.Any(i => i.SizeC < requiredChannelCount);

				if (m_viewModel.HasCheckpoint || m_viewModel.HasONNXModel)
				{
					m_resetTrainingOnChannelRequest = RequestResetTraining(DeepLearningTrainer.Resources.ResourceStrings.DLTrainer_Reset_IOMessage);
					// Adaptation after a reset is needed only when an image set also lacks
					// channels.
					m_adaptTrainingOnChannelRequest = confirmChangeChannelConfiguration && m_resetTrainingOnChannelRequest;
					return m_resetTrainingOnChannelRequest;
				}
				else if (confirmChangeChannelConfiguration)
				{
					string message = $"This will change the training to work with image sets containing at least {requiredChannelCount} {(requiredChannelCount > 1 ? "channels" : "channel")}." +
                        "The training will be adapted and objects from incompatible image sets will no longer be used. \r\n" +
                        "\nDo you want to adapt the training?";
					m_adaptTrainingOnChannelRequest = RequestAdaptTraining(message);
					return m_adaptTrainingOnChannelRequest;
				}
			}
			return true;
		}

		/// <summary>
		/// Replaces the channels and pixel type and clears all validation messages. Saving is
		/// optional because the channel-change path saves afterwards.
		/// </summary>
		private void AdaptTrainingCore(List<Channel> channels, PixelType pixelType, bool saveInMetadata)
		{
			if (m_viewModel == null)
				return;
			ResetValidationMessages();

			m_viewModel.SelectedChannels = channels;
			m_viewModel.PixelType = pixelType;
            if (saveInMetadata)
            {
				SaveInMetadata("Adapt training");
            }
        }

		/// <summary>
		/// Discards the trained result. The training folder is deleted (a failure there is only
		/// logged), the model paths and IoU are cleared, the preview is turned off, and the flags
		/// return to their untrained values. It returns false only when something else throws; the
		/// caller decides whether to save.
		/// </summary>
		private bool ResetTrainingCore(bool saveInMetadata)
        {
			try
			{
				string trainingFolder = m_viewModel.TrainingFolder;
				try
				{
					if (Directory.Exists(trainingFolder))
					{
						Directory.Delete(trainingFolder, true);
					}
				}
				catch (Exception ex2)
				{
					Log.LogWarning(ex2, "Failed to delete training folder " + trainingFolder + ".");
				}

				m_viewModel.OnnxModel = null;
				m_viewModel.Checkpoint = null;
				m_viewModel.CheckpointIoU = null;
				m_viewModel.UseAllPlanesWithAnyObject = true;
				m_viewModel.Preview.IsPreviewOn = false;
				m_viewModel.HasModifications = false;
				m_viewModel.HasCompatibleVersion = true;
				ResetValidationMessages();

				if (saveInMetadata)
				{
					SaveInMetadata("Reset training");
				}
				return true;
			}
			catch (Exception e)
			{
				Log.LogError(e, "Reset Training failed.");
				return false;
			}
		}
        #endregion

		/// <summary>
		/// Collects what a training job needs from the view model, the document and the
		/// preferences. It returns null when no training is open.
		/// </summary>
		private TrainingSettings CreateTrainingSettings()
		{
			if (m_viewModel == null || m_document == null)
				return null;

			var sourceImagesets = m_viewModel.TrainingImagesets.Select(x => m_document.ImageContainer.GetImage(x.Id)).ToArray();
			var trainingSettings = new TrainingSettings
			{
				Document = m_document,
				SourceImagesets = sourceImagesets,
				Channels = m_viewModel.SelectedChannels.Select(ch => ch.Id).ToArray(),
				UseAllPlanesWithObject = m_viewModel.UseAllPlanesWithAnyObject,
				ClassNames = m_viewModel.Classes.Select(c => c.Name).ToArray(),
				ClassColors = m_viewModel.Classes.Select(c => System.Drawing.Color.FromArgb(c.Color.R, c.Color.G, c.Color.B).ToArgb()).ToArray(),
				BatchSize = DLTrainerPreferences.BatchSize,
				LearningRate = DLTrainerPreferences.LearningRate,
				CoverageThreshold = DLTrainerPreferences.SamplingCoverageThreshold,
				UseSimpleSampling = DLTrainerPreferences.UseSimpleSamplingMethod,
				TrainingDocumentPath = Path.ChangeExtension(Path.GetTempFileName(), ".sis"),
				CheckpointPath = m_viewModel.Checkpoint,
				TrainingOperation = SegmentationOperation,
				TrainingName = m_viewModel.Title,
				TrainingGuid = m_viewModel.Guid.ToString(),
				TrainingBaseFolder = Path.GetDirectoryName(m_viewModel.TrainingFolder),
				TrainingEarlyStopping = false,
				NumberOfSteps = DLTrainerPreferences.NumOfSteps,
				MaxNumOfEpochs = DLTrainerPreferences.MaxNumOfEpochs,
				GPUIndex = null
			};

			// The preferred tile size is passed together with the smallest width and the smallest
			// height over the source image sets; each minimum is taken separately.
			var minSizeX = sourceImagesets.Min(x => x.Bounds.SizeX);
			var minSizeY = sourceImagesets.Min(x => x.Bounds.SizeY);
			trainingSettings.SetTileSize(DLTrainerPreferences.PreferredTileSize, minSizeX, minSizeY);

			// Without CUDA the GPU index stays null. Otherwise the first device matching the
			// preferred device id and the required compute capabilities is looked up.
			if (DLTrainerPreferences.CudaEnabled)
			{
				ILogger cudaLogger = LogManager.GetLogger(typeof(CudaSupport));
				trainingSettings.GPUIndex = CudaSupport.GetFirstOrDefaultCudaDeviceId(DLTrainerPreferences.CudaDeviceUuid, CudaSupport.RequiredDLLocalTrainingComputeCapabilities, cudaLogger);
			}
			return trainingSettings;
		}

		/// <summary>
		/// Reopens the training from metadata after any trainer command is executed, undone or
		/// redone, so the panel matches the stored state after an undo too. Other command stack
		/// changes are ignored.
		/// </summary>
		private void OnDocument_CommandStackChanged(object sender, CommandStackEventArgs e)
		{
			var change = e.Change;
			if (change != CommandStackChange.Undo && change != CommandStackChange.Redo && change != CommandStackChange.Execute)
				return;

			if (e.Command is IDLTrainerCommand)
			{
				RunUI(() => OpenLastTraining());
			}
		}

		/// <summary>
		/// Reloads class objects after object changes, but only for the analysis layer the viewer
		/// shows. Created, added, modified and removed events limit the reload to the affected
		/// image set; other change types reload everything. Feature, selection and appearance
		/// modifications do not mark the trained result as modified.
		/// </summary>
		private void OnDocument_ObjectChanged(object sender, ObjectEventArgs e)
		{
			if (m_viewerContext == null || m_viewModel == null)
				return;
			if (e.UseAnalysis != m_viewerContext.getStackViewModel().ObjectSettings.UseAnalysis)
				return;

			long[] objectIds = null;
			bool setHasObjectModifications = true;
			if (e.Change == ObjectChangeType.Created || e.Change == ObjectChangeType.Added || e.Change == ObjectChangeType.Modified || e.Change == ObjectChangeType.Removed)
				objectIds = e.ObjectIds;
			if (e.Modification == ObjectModification.Features ||
				e.Modification == ObjectModification.Selection ||
				e.Modification == ObjectModification.Appearance)
				setHasObjectModifications = false;

			RunUI<bool, long[]>(ReloadAllObjects, setHasObjectModifications, objectIds);
		}

		/// <summary>
		/// Only channel structure changes trigger a reopen.
		/// </summary>
		private void OnDocument_StructureChanged(object sender, DocumentStructureChangedEventArgs e)
		{
			if (m_viewModel != null && e.IsChannelChange)
			{
				RunUI(() => OpenLastTraining());
			}
		}

		private void OnDocument_ChannelNameChanged(object sender, ChannelNameEventArgs e)
		{
			RunUI<IImage5D>(ReloadChannels, e.Image);
		}

		private void OnDocument_ColorSettingsChanged(object sender, ColorSettingsEventArgs e)
		{
			RunUI<IImage5D>(ReloadChannels, e.Image);
		}

		/// <summary>
		/// Refreshes channel names and colours. Events for images other than the one in the current
		/// scope are ignored.
		/// </summary>
		private void ReloadChannels(IImage5D image)
		{
			if (m_viewModel == null || m_stackViewModel == null || image == null)
				return;
			if (m_stackViewModel.getScope() != image)
				return;

			var channels = DLTrainerSetupConverter.CreateChannelViewModels(image);
			m_viewModel.UpdateChannelInfo(channels);
		}

		/// <summary>
		/// Marks a trained training as modified when requested, then reloads every class.
		/// </summary>
		private void ReloadAllObjects(bool setHasObjectModifications = false, long[] objectIds = null)
		{
			if (m_viewModel == null || m_document == null)
				return;

			if ((m_viewModel.HasCheckpoint || m_viewModel.HasONNXModel) && setHasObjectModifications)
				m_viewModel.HasModifications = true;

			ReloadObjectsForClasses(m_viewModel.Classes, objectIds);
		}

		/// <summary>
		/// Rebuilds the assigned objects and counts of the given classes from the object store.
		/// With objectIds, only the image set of the first id's scope is refreshed; without them,
		/// all training image sets are rebuilt. Each class then gets a tooltip counting segments,
		/// distinct planes, time points and the total number of training image sets. Any exception
		/// clears the objects of every class, not only the given ones. The two early returns inside
		/// skip the final can-add and usage updates.
		/// </summary>
		private void ReloadObjectsForClasses(IEnumerable<TrainerClassViewModel> classes, long[] objectIds = null)
		{
			if (m_viewModel == null || m_viewerContext == null || m_document == null)
				return;
			if (m_viewerContext.getStackViewModel() == null)
				return;

			try
			{
				var document = m_viewerContext.getDocument();
				// The store is disposed when the reload ends.
				using (IObjectStore store = document.GetObjectStoreFactory().CreateStore())
				{
					var channels = m_viewModel.TrainingSetup.Channels ?? Array.Empty<int>();
					// Filled lazily when no compatible image sets have been computed yet.
					if (m_compatibleImagesets == null)
						m_compatibleImagesets = ValidationHelper.GetCompatibleImagesets(m_viewModel.PixelType, m_document, channels, m_viewerContext.getStackViewModel().ObjectSettings.UseAnalysis);

					bool reloadAll = true;
					var modifiedImagesets = new List<string>();
					if (objectIds != null && objectIds.Length > 0)
					{
						reloadAll = false;
						using (IObjectStoreCommands storeCmd = store.CreateCommands())
						{
							// Only the scope of the first id is looked up.
							var scopeID = storeCmd.GetScope(objectIds[0]);
							if (!scopeID.HasValue)
								return;
							var image = storeCmd.GetImage(document.ImageContainer, scopeID.Value);
							if (image == null)
								return;
							modifiedImagesets = [image.Id];
						}
					}

					// Image sets are refreshed before objects are read, so newly used image sets
					// are included.
					UpdateTrainingImagesetsAndPrimaryScope(store, modifiedImagesets);

					string[] imagesetsToReloadObjects;
					if (reloadAll)
					{
						foreach (var imageset in m_viewModel.TrainingImagesets)
						{
							imageset.ObjectCount = 0;
						}
						imagesetsToReloadObjects = m_viewModel.TrainingImagesets.Select(x => x.Id).ToArray();
					}
					else
					{
						// In partial mode only the counts of the modified image sets are zeroed
						// and reloaded; the others keep their counts and objects.
						m_viewModel.TrainingImagesets.Where(x => modifiedImagesets.Contains(x.Id)).ToList().ForEach(x => x.ObjectCount = 0);
						imagesetsToReloadObjects = m_viewModel.TrainingImagesets.Where(x => modifiedImagesets.Contains(x.Id)).Select(x => x.Id).ToArray();
					}

					foreach (var segClass in classes)
					{
						int timePointCount = 0;
						int planeCount = 0;
						if (reloadAll)
						{
							segClass.AssignedObjects.Clear();
						}
						else
						{
							foreach (var item in segClass.AssignedObjects.Where(x => imagesetsToReloadObjects.Contains(x.ImageId)).ToList())
							{
								segClass.AssignedObjects.Remove(item);
							}
						}

						foreach (var imageId in imagesetsToReloadObjects)
						{
							var imageset = m_viewModel.TrainingImagesets.FirstOrDefault(x => x.Id == imageId);
							if (imageset == null)
								continue;

							// An object belongs to a class through a tag derived from the training
							// title and the class name.
							var tagName = ObjectsHelper.GetClassTagName(m_viewModel.Title, segClass.Name);
							var objects = ObjectsHelper.GetObjectsForClass(store, imageset.ScopeID, tagName, ObjectParts.Name | ObjectParts.Bounds, null);
							var items = new List<TrainerClassItem>();
							foreach (var obj in objects)
							{
								var item = new TrainerClassItem(obj.Id, obj.Name, obj.Bounds.Z1, obj.Bounds.Z2, obj.Bounds.T1, imageset.Id);
								items.Add(item);
								segClass.AssignedObjects.Add(item);
							}
							imageset.ObjectCount += items.Count;
						}

						// Planes are counted per image set and time point, then summed. Example:
						// in one image set, two objects at T=0 spanning planes 2–4 and 3–5 give
						// one time point and four planes {2,3,4,5}; the same plane in another
						// image set counts again.
						foreach (var imagesetObjects in segClass.AssignedObjects.GroupBy(x => x.ImageId))
						{
							var timepoints = new Dictionary<int, SortedSet<int>>();
							foreach (var item in imagesetObjects)
							{
								if (!timepoints.TryGetValue(item.T, out var planes))
								{
									timepoints[item.T] = planes = new SortedSet<int>();
								}
								planes.UnionWith(Enumerable.Range(item.Z1, item.SizeZ));
							}
							timePointCount += timepoints.Count;
							planeCount += timepoints.Values.Sum(planes => planes.Count);
						}

						var objectCount = segClass.AssignedObjects.Count;
						// The tooltip is null when the class has no objects.
						segClass.AssignedObjectsToolTip = objectCount > 0
							? $"{objectCount} {(objectCount > 1 ? "segments" : "segment")} in" +
							  $" {planeCount} {(planeCount > 1 ? "planes" : "plane")}, {timePointCount} {(timePointCount > 1 ? "time points" : "time point")} and" +
							  $" {m_viewModel.TrainingImagesets.Length} {(m_viewModel.TrainingImagesets.Length > 1 ? "image sets" : "image set")}"
							: null;
					}
				}
			}
			catch
			{
				foreach (var segClass in m_viewModel.Classes)
				{
					segClass.AssignedObjects.Clear();
				}
			}
			UpdateCanAddObjects();
			UpdateImagesetUsageInfo();
		}

		/// <summary>
		/// Decides which compatible image sets take part in training, namely those holding at least
		/// one object tagged for this training. A partial update only adds newly used image sets
		/// and never removes any. A full update rebuilds the list from all compatible image sets,
		/// and the list becomes empty when there are none. The first resulting image set becomes
		/// the primary image, or null for an empty list. Skipped while m_suspendUpdate is raised.
		/// </summary>
		private void UpdateTrainingImagesetsAndPrimaryScope(IObjectStore store, List<string> modifiedImagesets = null)
		{
			if (m_document == null || m_viewModel == null || m_viewerContext == null)
				return;
			if (m_suspendUpdate > 0)
				return;

			var classNames = m_viewModel.Classes.Select(cl => cl.Name).ToArray();
			var trainingImagesets = new List<TrainerImagesetItem>();
			if (modifiedImagesets != null && modifiedImagesets.Count > 0)
			{
				foreach (var imageId in modifiedImagesets)
				{
					var imageset = m_compatibleImagesets?.FirstOrDefault(x => x.Image.Id == imageId);
					bool isTrainingImageset = m_viewModel.TrainingImagesets.Any(x => x.Id == imageId);
					if (imageset != null && !isTrainingImageset && ObjectsHelper.HasObjectForTrainingInScope(store, imageset.Image, m_viewModel.Title, classNames))
					{
						trainingImagesets.Add(TrainerImagesetItem.Create(imageset.Image, imageset.ScopeID));
					}
				}
				// Existing training image sets go after the new ones, so a newly used image set
				// becomes the primary image.
				trainingImagesets.AddRange(m_viewModel.TrainingImagesets);
			}
			else if (m_compatibleImagesets != null && m_compatibleImagesets.Length > 0)
			{
				foreach (var imageset in m_compatibleImagesets)
				{
					if (imageset != null && ObjectsHelper.HasObjectForTrainingInScope(store, imageset.Image, m_viewModel.Title, classNames))
					{
						trainingImagesets.Add(TrainerImagesetItem.Create(imageset.Image, imageset.ScopeID));
					}
				}
			}
			m_viewModel.TrainingImagesets = trainingImagesets.ToArray();
			m_viewModel.PrimaryImage = trainingImagesets.FirstOrDefault();
		}

        /// <summary>
        /// Returns true only when the dialog is confirmed. newName is then the trimmed value, which
        /// the callers compare with null and the current title.
        /// </summary>
        private bool ShowRenameTrainingDialog(bool isDuplicate, string value, out string newName)
		{
			newName = null;
			EditNameDialog dialog = new EditNameDialog();
			EditNameModel viewModel = new EditNameModel
			{
				ValidationFunction = CreateRenameTrainingValidationFunc(isDuplicate),
				DisplayName = "Name",
				Title = isDuplicate ? DuplicateTrainingCaption : RenameTrainingCaption,
				Value = value,
				HelpId = 7002,
			};
			dialog.DataContext = viewModel;

			if (dialog.ShowDialog(true) == true)
			{
				newName = viewModel.Value.Trim();
				return true;
			}
			return false;
		}
		/// <summary>
		/// Builds the validator for the rename and duplicate dialogs from a snapshot taken when the
		/// dialog opens: the stored training names, and all tag names in the training scopes plus
		/// the current scope. A name is rejected when empty, already used by a training, or when
		/// any class tag it would produce already exists. For a rename the unchanged title passes;
		/// for a duplicate it is rejected as in use.
		/// </summary>
		private Func<string, string> CreateRenameTrainingValidationFunc(bool validateOriginalName)
		{
            if (m_viewModel == null || m_document == null)
            {
				// Without an open training, every name passes.
				return (string _) => null;
            }
            var existingTrainingNames = DLTrainerMetadata.LoadTrainingNames(m_document)
                .Select(x => x.Name).ToList();

            var existingTags = new SortedSet<string>();
			using (IObjectStoreCommands storeCmd = m_document.GetObjectStoreFactory().CreateCommands())
			{
				IEnumerable<ScopeID> scopeIDs = m_viewModel.GetTrainingScopeIds();
				if (m_viewModel.CurrentImage != null)
				{
					var currentScopeID = storeCmd.GetScopeID(m_viewModel.CurrentImage);
					scopeIDs = scopeIDs.Union([currentScopeID]);
				}
				foreach (var scopeID in scopeIDs)
				{
					var tags = storeCmd.GetTagsForScope(scopeID).Select(t => t.Name);
					existingTags.UnionWith(tags);
				}
			}

			var classNames = m_viewModel.Classes.Select(x => x.Name).ToList();
            var oldTrainingName = m_viewModel.Title;
			return (string value) =>
			{
                if (string.IsNullOrWhiteSpace(value))
					return "The name cannot be empty.";

                var newTrainingName = value.Trim();
                if(!validateOriginalName && newTrainingName == oldTrainingName)
                    return null;

                if (existingTrainingNames.Any(name => name == newTrainingName))
					return "The name is already in use.";

				var classObjectTagNames = classNames.Select(name => ObjectsHelper.GetClassTagName(newTrainingName, name));
				if (existingTags.Overlaps(classObjectTagNames))
					return "The name will create object tags which are already in use.";

				return null;
			};
		}
		/// <summary>
		/// Validator for class renames. Besides empty names, it rejects a name used by another
		/// class or one whose tag under the current training title already exists. Keeping the
		/// original name passes. Tags are snapshotted when the dialog opens.
		/// </summary>
		private Func<string, string> CreateClassRenameValidationFunc(Document document, TrainerViewModel viewModel, string originalClassName)
		{
			var existingTags = new SortedSet<string>();
			using (IObjectStoreCommands objectStoreCommands = document.GetObjectStoreFactory().CreateCommands())
			{
				IEnumerable<ScopeID> scopeIDs = viewModel.GetTrainingScopeIds();
				if (viewModel.CurrentImage != null)
				{
					var currentScopeID = objectStoreCommands.GetScopeID(viewModel.CurrentImage);
					scopeIDs = scopeIDs.Union([currentScopeID]);
				}
				foreach (var scopeID in scopeIDs)
				{
					var tags = objectStoreCommands.GetTagsForScope(scopeID).Select(t => t.Name);
					existingTags.UnionWith(tags);
				}
			}

			return (string value) =>
			{
                if (string.IsNullOrWhiteSpace(value))
					return "The name cannot be empty.";

                var newClassName = value.Trim();
                if (newClassName == originalClassName)
					return null;

				if (viewModel.Classes.Any(otherClass => otherClass.Name == newClassName))
					return "The name is already in use.";

                var tagName = ObjectsHelper.GetClassTagName(viewModel.Title, newClassName);
                if (existingTags.Contains(tagName))
                    return "The name will create object tags which are already in use.";

                return null;
			};
		}

		#region xslt


		/// <summary>
		/// Produces the pipeline XML for the DL segmentation step of the open training. A null
		/// input loads the embedded default pipeline and marks that defaults apply; a missing DL
		/// operation or settings node restarts from the default. It writes the current image set,
		/// channel range, file path, pixel size and pixel type into the selection settings, the
		/// selected channels into the first input, and the ONNX model path into ModelFilePath. A
		/// JSON failure blanks the affected node text instead of aborting. It returns null without
		/// a document or a current image.
		/// </summary>
		private string GetXml(string xml)
		{
			bool useDefaultValues = false;
			if (m_document == null || m_viewModel ?.CurrentImage == null)
				return null;
			if (xml == null)
			{
				xml = DeepLearningTrainer.Properties.Resources.DLSegmenter;
				useDefaultValues = true;
			}
			var document = new XmlDocument();
			document.LoadXml(xml);

			XmlNode xmlChannelSelectionSettings = document.SelectSingleNode("pipeline/operations/operation[@type-id='calnera.analysis.selection']/settings");

			XmlNode operation = document.SelectSingleNode("pipeline/operations/operation[@type-id='calnera.analysis.segmentation.DLSegmentationOperation']");
			if (operation == null)
				return GetXml(null);

			var jChannelSelection = new JArray();
			foreach (var channel in m_viewModel.SelectedChannels)
            {
				// Each selected channel becomes a selection reference whose id ends with the
				// channel id.
				JObject jc = new JObject(
					new JProperty("v", 1),
                    new JProperty("id", $"calnera.analysis.selection1.0.{channel.Id}"));

				jChannelSelection.Add(jc);
            }

            XmlNode settings = operation.SelectSingleNode("settings");
			XmlNode inputs = operation.SelectSingleNode("inputs");
			if (settings == null)
				return GetXml(null);
			// update selection settings
			try
			{
				var currentImage = m_viewModel.CurrentImage;
				var jDLSeg = new JObject();
				jDLSeg["X"] = currentImage.PixelSize.X;
                jDLSeg["Y"] = currentImage.PixelSize.Y;
                jDLSeg["Z"] = currentImage.PixelSize.Z;
				var analysisSettings = JObject.Parse(xmlChannelSelectionSettings?.InnerText ?? string.Empty);
				analysisSettings["SelectionHint"] = calnera.analysis.impl.SelectionHint.Custom.ToString();
				analysisSettings["ImageSetId"] = currentImage.Id;
				// The range lists the distinct channel ids from Channels in ascending order.
				analysisSettings["Channels"] = RangeConverter.ToString(new calnera.browser.filter.Range(m_viewModel.Channels.Select(ch => ch.Id).Distinct().OrderBy(ch => ch)), false);
				analysisSettings["FilePath"] = m_document.getFilePath();
				analysisSettings["PixelSize"] = jDLSeg;
				analysisSettings["PixelType"] = currentImage.PixelType.ToString();
				if (xmlChannelSelectionSettings != null)
					xmlChannelSelectionSettings.InnerText = analysisSettings.ToString();
			}
			catch
			{
				if (xmlChannelSelectionSettings != null)
					xmlChannelSelectionSettings.InnerText = string.Empty;
			}
			// update inputs
			try
			{
				var array = JArray.Parse(inputs?.InnerText ?? string.Empty);
				// When the inputs array has no first element, the catch below blanks both settings
				// and inputs.
				array[0]["Channels"] = jChannelSelection;
				if (inputs != null)
					inputs.InnerText = array.ToString();


				// update settings
				var settingsJson = JObject.Parse(settings.InnerText);
				var viewerContext = m_viewerContext;
				var stackViewModel = viewerContext?.getStackViewModel();
				if (stackViewModel != null)
				{
					var tile = stackViewModel.getStackBounds();
					// The overlap is 10% of the smallest of the preferred tile size and the
					// stack's width and height. It is set for the default pipeline or when no
					// model path is stored yet. Example: preference 512 and a 300 by 1000 stack
					// give 300, so both overlaps become 30.
					var minTileSize = Math.Min(DLTrainerPreferences.PreferredTileSize, Math.Min(tile.Width, tile.Height));
					if (useDefaultValues || string.IsNullOrEmpty((string)settingsJson["ModelFilePath"]))
					{
						settingsJson["MinOverlapX"] = settingsJson["MinOverlapY"] = (int)(0.1 * minTileSize);
					}
				}
				// Connectivity, hole and plane-wise options come from the analysis preferences
				// only for the default pipeline; an existing pipeline keeps its own values.
				if (useDefaultValues)
				{
					var prefs = AnalysisPreferences.Get();
					settingsJson["Connectivity"] = prefs.Connectivity.ToString();
					settingsJson["AllowHoles"] = true;
					settingsJson["PerformPlaneWise"] = prefs.PerformPlaneWise;
				}
				settingsJson["ModelFilePath"] = m_viewModel?.OnnxModel;
				settings.InnerText = settingsJson.ToString();
			}
			catch
			{
				settings.InnerText = string.Empty;
				if (inputs != null)
					inputs.InnerText = string.Empty;
			}

			return document.OuterXml;
		}
		#endregion

		/// <summary>
		/// Makes the drawing tip open at most once per controller, even when don't-show-again is
		/// not ticked.
		/// </summary>
		private bool m_silenceDrawToolTip;
		/// <summary>
		/// The image sets compatible with the open training's pixel type and channels.
		/// </summary>
		private ImageWithScopeID[] m_compatibleImagesets;
		private calnera.browser.ViewerContext m_viewerContext;
		private calnera.browser.Document m_document;
		private calnera.browser.StackViewModel m_stackViewModel;
		private TrainerViewModel m_viewModel;
		private DLTrainerSetupDescriptor m_descriptor;
		private DrawObjectsApp m_drawObjectsApp;

		/// <summary>
		/// Reopens the training on a scope change and hands over the old view model so that its UI
		/// state survives.
		/// </summary>
		private void OnViewerContext_ScopeChanged(object sender, ScopeEventArgs e)
		{
			if (m_viewModel == null)
				return;

            RunUI<TrainerViewModel>(OpenLastTraining, m_viewModel);
		}

		/// <summary>
		/// Rebinds the stack view model, then re-evaluates drawing and preview availability for the
		/// new viewer type.
		/// </summary>
		private void OnViewerContext_ViewerTypeChanged(object sender, System.EventArgs e)
		{
			StackViewModel = m_viewerContext?.getStackViewModel();
			CheckDrawTool();

            var viewerId = m_viewerContext?.getViewerFactoryId();
            if(m_viewModel != null)
                m_viewModel.IsViewerPreviewAware = "stackviewmodule.viewer.2D".Equals(viewerId);
        }

        /// <summary>
        /// Hands the current stack view model to the preview once the viewer is initialised.
        /// </summary>
        private void OnViewerContext_ViewerInitialized(object sender, System.EventArgs e)
        {
			DLSegmentationPreview?.SetStackViewModel(m_viewerContext?.getStackViewModel());
		}

        /// <summary>
        /// Keeps the view model's draw flag in step with tool changes made elsewhere. It is ignored
        /// when no tool is active.
        /// </summary>
        private void OnViewerContext_ToolChanged(string id)
        {
			if(m_viewModel != null && calnera.BrowserUI.ToolManager.getActiveTool() != null)
				m_viewModel.IsDrawToolActive = id == "calnera.objectstoreui.tools.DrawTool";
        }

		/// <summary>
		/// Drawing is possible only in the 2D slice viewer, with the draw tool present and a
		/// compatible training; then the flag follows the active tool. In every other case an
		/// active draw tool is replaced by the default tool and both flags are cleared.
		/// </summary>
		private void CheckDrawTool()
		{
			if (m_viewModel == null)
				return;

            bool drawToolAvailable = calnera.BrowserUI.ToolManager.existsTool("calnera.objectstoreui.tools.DrawTool");
            var viewerId = m_viewerContext?.getViewerFactoryId();
			bool isSliceViewer = "stackviewmodule.viewer.2D".Equals(viewerId);
            if (isSliceViewer && drawToolAvailable)
			{
                if (TrainerViewModel?.IsCompatible ?? false)
				{
                    m_viewModel.DrawToolPossible = true;
                    m_viewModel.IsDrawToolActive = calnera.BrowserUI.ToolManager.getActiveTool()?.getId() == "calnera.objectstoreui.tools.DrawTool";
                    return;
                }
            }

            if (calnera.BrowserUI.ToolManager.getActiveTool()?.getId() == "calnera.objectstoreui.tools.DrawTool")
            {
                calnera.BrowserUI.ToolManager.activateDefaultTool();
            }
            m_viewModel.DrawToolPossible = false;
			m_viewModel.IsDrawToolActive = false;
        }

        /// <summary>
        /// Reacts to view-model changes that concern the viewer. Draw-tool state is pushed to the
        /// tool manager only when it differs, which keeps this handler and
        /// OnViewerContext_ToolChanged from triggering each other repeatedly. A channel change
        /// first applies any reset or adaptation approved in ExecuteChannelValidation, then saves
        /// and queues a reopen.
        /// </summary>
        private void OnViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (m_viewModel == null || m_viewerContext == null)
				return;
			switch (e.PropertyName)
			{
				case nameof(m_viewModel.IsDrawToolActive):
					var isDrawToolActive = m_viewModel.IsDrawToolActive;
					var activeTool = calnera.BrowserUI.ToolManager.getActiveTool()?.getId();
					if (isDrawToolActive && activeTool != "calnera.objectstoreui.tools.DrawTool")
					{
						calnera.BrowserUI.ToolManager.activateTool("calnera.objectstoreui.tools.DrawTool");
					}
					else if (!isDrawToolActive && activeTool == "calnera.objectstoreui.tools.DrawTool")
					{
						calnera.BrowserUI.ToolManager.activateDefaultTool();
					}
					if (isDrawToolActive && !m_viewModel.DontShowAgainDrawingTip && !m_silenceDrawToolTip)
					{
						m_silenceDrawToolTip = true;
						m_viewModel.IsDrawingTipOpen = true;
						return;
					}
					break;
				case nameof(m_viewModel.DontShowAgainDrawingTip):
					DLTrainerPreferences.DontShowAgainDrawingTip = m_viewModel.DontShowAgainDrawingTip;
					break;
				// A Color change on the view model restyles the preview.
				case "Color":
					DLSegmentationPreview?.UpdatePreviewStyles();
					break;
				case nameof(m_viewModel.IsCompatible):
					SetDrawObjectApp();
					break;
                case nameof(m_viewModel.SelectedChannels):
                    if (TrainerViewModel?.CurrentImage == null)
						return;

                    if (m_resetTrainingOnChannelRequest)
                    {
                        m_resetTrainingOnChannelRequest = false;
                        ResetTrainingCore(false);
                    }

                    if (m_adaptTrainingOnChannelRequest)
                    {
                        m_adaptTrainingOnChannelRequest = false;
                        AdaptTrainingCore(TrainerViewModel.SelectedChannels, TrainerViewModel.CurrentImage.PixelType, false);
                    }

					// Queued on the WPF dispatcher, so the save on the next line runs first and
					// the reopen reads the saved setup.
					System.Windows.Application.Current.Dispatcher.InvokeAsync(() => { OpenLastTraining(); });
					SaveInMetadata("Update training channels");
                    break;
			}
		}
		#region segmentation preview
		/// <summary>
		/// Switching the preview reruns it, changing the class only toggles result visibility, and
		/// changing the opacity only restyles.
		/// </summary>
		private void OnPreviewViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (m_viewModel == null || m_viewerContext == null)
				return;
			switch (e.PropertyName)
			{
				case nameof(m_viewModel.Preview.IsPreviewOn):
					DLSegmentationPreview?.UpdatePreview();
					break;
				case nameof(m_viewModel.Preview.SelectedPreviewClass):
					DLSegmentationPreview?.UpdatePreviewResultVisibility();
					break;
                case nameof(m_viewModel.Preview.PreviewOpacity):
                    DLSegmentationPreview?.UpdatePreviewStyles();
                    break;
            }
		}
		#endregion

		/// <summary>
		/// Only a compatible training lets the viewer's draw operations reach the draw-objects app.
		/// </summary>
		private void SetDrawObjectApp()
		{
			if (m_viewModel?.IsCompatible ?? false)
				m_viewerContext?.SetDrawObjectsApp(m_drawObjectsApp);
			else
				m_viewerContext?.SetDrawObjectsApp(null);
		}

		/// <summary>
		/// Recomputes for each class, from the viewer's current selection, whether objects can be
		/// added.
		/// </summary>
		private void UpdateCanAddObjects()
		{
			if (m_viewModel == null) 
                return;
			var viewerContext = m_viewerContext;
            var viewModel = viewerContext?.getStackViewModel();
			if (viewModel == null)
                return;

            var ids = viewModel.getViewSelection().ToArray();
            foreach (var seg_class in m_viewModel.Classes)
			{
				seg_class.UpdateCanAddObjects(ids);
			}
        }


		/// <summary>
		/// Makes the viewer show this training's objects. A manual filter mode becomes type-based
		/// with its secondary filter dropped. AllTags is cleared, and the primary tags are replaced
		/// by the class tags of all classes.
		/// </summary>
		private void InitializeObjectFilter()
		{
            if (m_viewerContext == null || m_viewModel == null)
                return;

            StackViewModel stackViewModel = m_viewerContext.getStackViewModel();
			ObjectViewSettings objectViewSettings = stackViewModel.ObjectSettings;

			if (objectViewSettings.FilterMode == ObjectFilterMode.Manual)
			{
				objectViewSettings.FilterMode = ObjectFilterMode.TypeBased;
				objectViewSettings.Secondary = null;
			}

			ObjectFilterSettings primaryFilter = ObjectFilterSettings.CopyOrDefault(objectViewSettings.Primary);

			// The primary filter's object types are copied unless type 30 is present. The tags are
			// set on the copy, which then replaces the Primary settings.
			if (!primaryFilter.HasObjectType(30))
                primaryFilter.ObjectTypes = null;

            primaryFilter.AllTags = false;
            primaryFilter.Tags = m_viewModel.Classes.Select(clazz => ObjectsHelper.GetClassTagName(m_viewModel.Title, clazz.Name)).ToArray();
            objectViewSettings.Primary = primaryFilter;

            stackViewModel.ObjectSettings = objectViewSettings;
		}

		/// <summary>
		/// Incremental form used by class add, remove and rename. It removes the old tag, adds the
		/// new tag unless it is present, and writes the primary settings back. Either name may be
		/// null or empty so that the call only adds or only removes.
		/// </summary>
		private void UpdateObjectFilter(string oldTagName, string newTagName)
		{
            if (m_viewerContext == null || m_viewModel == null)
                return;

            StackViewModel stackViewModel = m_viewerContext.getStackViewModel();
            ObjectViewSettings objectViewSettings = stackViewModel.ObjectSettings;
            ObjectFilterSettings primaryFilter = ObjectFilterSettings.CopyOrDefault(objectViewSettings.Primary);

            var tagList = primaryFilter.Tags.ToList();
			if (!string.IsNullOrEmpty(oldTagName))
            	tagList.Remove(oldTagName);
			if (!string.IsNullOrEmpty(newTagName) && !tagList.Contains(newTagName))
				tagList.Add(newTagName);
            
			primaryFilter.Tags = tagList.ToArray();
            objectViewSettings.Primary = primaryFilter;

            stackViewModel.ObjectSettings = objectViewSettings;
        }

		private void Help_Requested(object sender, System.EventArgs e)
		{
			ContextHelpProvider.ShowHelp(7002);
		}

		/// <summary>
		/// Summarises usage, for example "2 of 5 image sets". With no training image sets it shows
		/// the no-objects text and an empty tooltip.
		/// </summary>
		private void UpdateImagesetUsageInfo()
		{
			if (m_document == null || m_viewModel == null)
            {
                return;
            }

			if (m_viewModel.TrainingImagesets == null || m_viewModel.TrainingImagesets.Length == 0)
			{
                m_viewModel.ImagesetInfo = "No objects are added/drawn";
                m_viewModel.ImagesetInfoTooltip = "";
			} else
			{
				var usageCount = m_viewModel.TrainingImagesets.Length; 
				var totalCount = m_document.ImageContainer.ImageCount;
				m_viewModel.ImagesetInfo = $"{usageCount} of {totalCount} {(totalCount > 1 ? "image sets" : "image set")}";
				m_viewModel.ImagesetInfoTooltip = TrainerImagesetItem.GetTooltipFromItems(m_viewModel.TrainingImagesets);
			}

        }

		/// <summary>
		/// Tags the viewer's current selection with the class tag through a command, which also
		/// receives the other classes' tags and the style rules for the current scope. Class object
		/// lists are not reloaded here; OnDocument_ObjectChanged handles document object changes.
		/// </summary>
		private void ExecuteAddObject(TrainerClassViewModel classVM)
		{
			if (m_viewModel?.CurrentImage == null || m_viewModel.IsRunning || m_document == null)
				return;
			if (m_viewerContext == null)
				return;
			if (classVM == null)
				return;

			var selection = m_viewerContext.GetSelection(null);
			var otherClassTagNames = m_viewModel.Classes
				.Where(clazz => clazz != classVM)
				.Select(clazz => ObjectsHelper.GetClassTagName(m_viewModel.Title, clazz.Name))
				.ToList();
			var classTagName = ObjectsHelper.GetClassTagName(m_viewModel.Title, classVM.Name);
			var scopeID = m_document.GetObjectStoreFactory().GetScopeID(m_viewModel.CurrentImage);
			var styles = ObjectsHelper.CreateStyleRules(m_viewModel.Classes.ToArray(), m_viewModel.Title, new[] { scopeID });
			if (TrainerCommands.AddToTrainingClass(m_document, otherClassTagNames, classTagName, selection, styles))
			{
				UpdateCanAddObjects();
				UpdateImagesetUsageInfo();
			}
		}

		/// <summary>
		/// Adds a class with a unique name and a colour that is not close to an existing one. A
		/// trained training must be reset first, because changing the number of classes stops a
		/// training from being continued. The style rule uses the new class's index, which is the
		/// last. While drawing, the new class becomes active. Only this class is reloaded; then the
		/// setup is saved and its tag is added to the viewer filter.
		/// </summary>
		private void ExecuteAddClass()
		{
			if (m_document == null || m_viewModel?.CurrentImage == null || m_viewModel.IsRunning)
				return;

			if (m_viewModel.HasCheckpoint || m_viewModel.HasONNXModel)
			{
				if (!RequestAndResetTraining(DeepLearningTrainer.Resources.ResourceStrings.DLTrainer_Reset_IOMessage, false))
					return;
			}

			var className = TrainingNaming.CreateUniqueClassName(m_viewModel.Classes.Select(x => x.Name).ToList());
			var color = GetNewClassColor(m_viewModel);
			var newClass = new TrainerClassViewModel
			{
				Name = className,
				Color = color
			};
			m_viewModel.Classes.Add(newClass);
			var classIndex = m_viewModel.Classes.Count - 1;
			var scopeID = m_document.GetObjectStoreFactory().GetScopeID(m_viewModel.CurrentImage);
			newClass.StyleRule = ObjectsHelper.CreateStyleRule(m_viewModel.Title, newClass, classIndex, scopeID);
			if (m_viewModel.IsDrawToolActive)
			{
				newClass.IsActive = true;
			}
			ReloadObjectsForClasses(new[] { newClass });
			UpdateCanAddObjects();
			SaveInMetadata("Add training class");
			UpdateObjectFilter(null, ObjectsHelper.GetClassTagName(m_viewModel.Title, newClass.Name));
		}

		/// <summary>
		/// Removes a non-background class and always keeps at least two classes. A trained training
		/// must be reset; an untrained one with objects asks for confirmation. The index, tag and
		/// object ids are taken before removal, and the setup is saved into the descriptor before
		/// the command removes the tag. If the removed class was active, the class now at its
		/// index, or else the last one, becomes active: removing index 2 of three classes activates
		/// index 1.
		/// </summary>
		private void ExecuteRemoveClass(TrainerClassViewModel classVM)
		{
			if (m_viewModel == null || m_document == null || m_descriptor == null)
				return;
			if (classVM == null)
				return;
			if (classVM.IsBackgroundClass || m_viewModel.Classes.Count <= 2)
				return;

			if (m_viewModel.HasCheckpoint || m_viewModel.HasONNXModel)
			{
				var message = "Training cannot be continued if input channels or the number of classes are changed.\r\n\r\n" +
					"This will reset the training, deletes the class named " + classVM.Name + " and removes all its object associations from the Deep Learning trainer panel. \r\n" +
					"Do you want to continue?";
				if (!RequestAndResetTraining(message, false))
					return;
			}
			else if (classVM.HasObjects)
			{
				var caption = "Delete " + classVM.Name;
				var message = "This will delete the class named " + classVM.Name + " and removes all its object associations from the Deep Learning trainer panel.\r\n" +
					"Do you want to delete the class? ";
				var messageBox = new BrowserControls.MessageBox("Delete the class?", message, caption, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, 7003);
				if (WindowManager.showDialog(messageBox) != DialogResult.Yes)
					return;
			}

			var classIndex = m_viewModel.Classes.IndexOf(classVM);
			var tagName = ObjectsHelper.GetClassTagName(m_viewModel.Title, classVM.Name);
			var objectIds = classVM.AssignedObjects.Select(x => x.Id).ToArray();
			m_viewModel.Classes.Remove(classVM);

			var trainerSetup = DLTrainerSetupConverter.Save(m_viewModel, m_document);
			m_descriptor.SaveTrainerSetup(trainerSetup);

			if (TrainerCommands.RemoveClass(m_document, objectIds, m_descriptor, tagName))
			{
				UpdateObjectFilter(tagName, null);
				if (classVM.IsActive)
				{
					var newActiveIndex = Math.Min(classIndex, m_viewModel.Classes.Count - 1);
					m_viewModel.ActiveClass = newActiveIndex < 0 ? null : m_viewModel.Classes[newActiveIndex];
				}
				UpdateImagesetUsageInfo();
			}
		}

		private bool CanExecuteRenameClass(TrainerClassViewModel classVM)
		{
			if (m_viewModel == null || m_viewModel.IsRunning)
				return false;
			return classVM != null && !classVM.IsBackgroundClass;
		}

		/// <summary>
		/// Renames a class after validation. The name, style rule and stored setup change first;
		/// then the tags are renamed in the training scopes. m_suspendUpdate is raised around the
		/// command so that UpdateTrainingImagesetsAndPrimaryScope does nothing while it runs. On
		/// failure the old name is put back and an error is shown. On success everything is
		/// reloaded and the filter tag is swapped.
		/// </summary>
		private void ExecuteRenameClass(TrainerClassViewModel classVM)
		{
			if (m_viewModel == null || m_viewerContext == null || m_document == null || m_descriptor == null)
				return;
			if (classVM == null)
				return;

			var editNameModel = new EditNameModel
			{
				ValidationFunction = CreateClassRenameValidationFunc(m_document, m_viewModel, classVM.Name),
				DisplayName = "New name",
				Title = "Rename Class",
				Value = classVM.Name,
				HelpId = 7003,
			};
			var dialog = new EditNameDialog
			{
				DataContext = editNameModel
			};
			if (WindowManager.ShowDialog(dialog) != true)
				return;

			var oldName = classVM.Name;
			var newName = editNameModel.Value.Trim();
			if (oldName == newName)
				return;

			var oldTagName = ObjectsHelper.GetClassTagName(m_viewModel.Title, classVM.Name);
			classVM.Name = newName;
			classVM.StyleRule = ObjectsHelper.UpdateStyleRule(classVM.StyleRule, m_viewModel.Title, classVM);
			var newTagName = ObjectsHelper.GetClassTagName(m_viewModel.Title, classVM.Name);

			var trainerSetup = DLTrainerSetupConverter.Save(m_viewModel, m_document);
			m_descriptor.SaveTrainerSetup(trainerSetup);

			var scopeIDs = m_viewModel.GetTrainingScopeIds();
			m_suspendUpdate++;
			if (!TrainerCommands.RenameClass(m_document, scopeIDs, m_descriptor, oldTagName, newTagName))
			{
				m_suspendUpdate--;
				classVM.Name = oldName;
				MessageBox.Show("Could not rename the class. Make sure the tag name is unique.", "Rename class failed", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			m_suspendUpdate--;
			ReloadAllObjects();
			UpdateObjectFilter(oldTagName, newTagName);
		}

		/// <summary>
		/// Switches the viewer to the object's image set, then jumps to the object and selects it.
		/// </summary>
		private void ExecuteSelectObject(TrainerClassItem item)
		{
			if (item == null || ViewerContext == null || Document == null)
				return;

			var image = Document.ImageContainer.GetImage(item.ImageId);
			if (image == null)
				return;

			StackViewModelCommands.SetScope(ViewerContext, image);
			var jumpToObject = new JumpToObject
			{
				ObjectId = item.Id,
				SelectObject = true
			};
			JumpToObject.Run(ViewerContext, jumpToObject, "dl_trainer");
		}

		/// <summary>
		/// Finds the owning class by object id and removes that class's tag from the object through
		/// a command.
		/// </summary>
		private void ExecuteRemoveObject(TrainerClassItem item)
		{
			if (m_viewModel == null || m_document == null)
				return;
			if (item == null)
				return;

			var segClass = m_viewModel.Classes.FirstOrDefault(c => c.AssignedObjects.Any(o => o.Id == item.Id));
			if (segClass == null)
				return;

			var tagName = ObjectsHelper.GetClassTagName(m_viewModel.Title, segClass.Name);
			if (TrainerCommands.RemoveFromTrainingClass(m_document, tagName, new[] { item.Id }))
			{
				UpdateImagesetUsageInfo();
			}
		}

		/// <summary>
		/// Runs a training through a modal dialog. Preview and drawing are switched off first. It
		/// stops with a message when CUDA is enabled and a viewer with the checked factory id is
		/// open, or when no Python path is configured. Training data smaller than
		/// MinImageSetVoxelCount is rejected before the dialog. Results are stored and saved only
		/// when the checkpoint, ONNX model and version are all valid.
		/// </summary>
		private void ExecuteTrain()
		{
			if (m_viewModel == null || m_document == null || m_viewerContext == null || !m_viewModel.CanTrain)
				return;

			var errorTitle = m_viewModel.HasCheckpoint ? "Continue training failed" : "Training failed";
			m_viewModel.Preview.IsPreviewOn = false;
			m_viewModel.IsDrawToolActive = false;

			if (DLTrainerPreferences.CudaEnabled)
			{
				if (calnera.BrowserUI.ViewerManager.getViewers().Any(v => v.getViewerFactory().Id == "eveviewerplugin.viewer.eve"))
				{
					MessageBox.Show("The DL trainer requires GPU resources. To avoid memory issues, close all open 4D Viewers before starting a training.", "Release GPU Resources", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
			}

			if (string.IsNullOrEmpty(DLTrainerPreferences.GetEffectivePythonPath()))
			{
				MessageBox.Show("Python environment not configured. Please check the Deep Learning Trainer preference page.");
				return;
			}

			var trainingSettings = CreateTrainingSettings();
			if (trainingSettings == null)
				return;

			var logger = LogManager.GetLogger<DLController>();
			logger.LogDebug("Training settings:\r\n{Settings}", new TrainingSettingsLog(trainingSettings));
			logger.LogDebug("Preferences:\r\n{Preferences}", new DLTrainerPreferencesLog());

			// Set before the try so the finally clears it on every exit path, and publishes any
			// run errors there too.
			m_viewModel.IsRunning = true;
			var runErrors = new List<ValidationMessage>();
			ResetValidationMessages();
			m_viewModel.HasModifications = false;
			try
			{
				long voxelCount = 0;
				foreach (var imageset in m_viewModel.TrainingImagesets)
				{
					var bounds = m_document.ImageContainer.GetImage(imageset.Id)?.Bounds ?? new PixelBounds();
					// Voxels are summed over all training image sets as Z × T × X × Y in long
					// arithmetic; an image set missing from the document counts as zero. Example:
					// two sets of 512×512 with 5 planes and 1 time point give 2 × 1310720 =
					// 2621440.
					voxelCount += (long)bounds.SizeZ * bounds.SizeT * bounds.SizeX * bounds.SizeY;
				}
				if (voxelCount < MinImageSetVoxelCount)
				{
					runErrors.Add(ValidationMessage.Error("Imageset is too small",
						$"Deep Learning training requires a considerable amount of data to train millions of parameters, the current imageset's voxel count is less than minimum value: {MinImageSetVoxelCount}. " +
						$"This is equivalent to an imageset of size ({DLTrainerPreferences.PreferredTileSize}, {DLTrainerPreferences.PreferredTileSize}) and {DLTrainerPreferences.BatchSize * 1.25} planes."));
					// Returning inside the try still runs the finally, which shows this error.
					return;
				}

				var runTrainingDialog = new RunTrainingWindow();
				var runTrainingViewModel = new RunTrainingViewModel(trainingSettings, m_viewModel.HasCheckpoint);
				GetSummaryPageInfo(runTrainingViewModel);
				runTrainingViewModel.CancelledOrFailedCommand = new RelayCommand(_ => runTrainingDialog.Close());
				runTrainingDialog.DataContext = runTrainingViewModel;
				WindowManager.ShowDialog(runTrainingDialog);

				var trainingJob = runTrainingViewModel.TrainingJob;
				// Without a job there is nothing to report.
				if (trainingJob == null)
					return;

				Log.LogInformation("Training settings:\r\n{Settings}", new TrainingSettingsLog(trainingSettings));
				if (trainingJob.Result == calnera.browser.jobs.JobResult.Failed)
				{
					if (trainingJob.Errors != null && trainingJob.Errors.Any())
					{
						foreach (var error in trainingJob.Errors)
						{
							runErrors.Add(ValidationMessage.Error(errorTitle, error));
						}
					}
					else
					{
						runErrors.Add(ValidationMessage.Error(errorTitle, "Check the DLTrainer error log for more info."));
					}
					return;
				}
				if (trainingJob.Result == calnera.browser.jobs.JobResult.Cancelled)
					return;

				if (ValidationHelper.IsValid(trainingJob.CreatedCheckpoint) && ValidationHelper.IsValid(trainingJob.OnnxModel) && ValidationHelper.IsValid(trainingJob.Version))
				{
					m_viewModel.Validation.RunWarnings = trainingJob.Warnings.Count > 0 ? trainingJob.Warnings.ToArray() : null;
					m_viewModel.CheckpointVersionPath = trainingJob.Version;
					m_viewModel.OnnxModel = trainingJob.OnnxModel;
					m_viewModel.Checkpoint = trainingJob.CreatedCheckpoint;
					m_viewModel.CheckpointIoU = trainingJob.CreatedCheckpointIoU;
					// Records the sampling choice used for this run together with the result.
					m_viewModel.UseAllPlanesWithAnyObject = trainingSettings.UseAllPlanesWithObject;
					SaveInMetadata("Training completed");
				}
			}
			catch (Exception ex)
			{
				runErrors.Add(ValidationMessage.Error(errorTitle, "Check the DLTrainer error log for more info."));
				Log.LogError(ex, "Training Failed.");
			}
			finally
			{
				m_viewModel.Validation.RunErrors = runErrors.Count > 0 ? runErrors.ToArray() : null;
				m_viewModel.IsRunning = false;
			}
		}

		/// <summary>
		/// Fills the summary shown before training, treating the first class as background. Planes
		/// per time point are first collected from background objects only. The filtered class
		/// infos count only slices on those planes, and ToList materialises them before the same
		/// dictionary is extended with the foreground objects to give the totals. The image sets
		/// reported as having background objects are those holding both background and foreground
		/// objects.
		/// </summary>
		private void GetSummaryPageInfo(RunTrainingViewModel vm)
		{
			if (m_viewerContext == null || m_viewModel == null || m_document == null)
				return;

			var backgroundObjects = m_viewModel.Classes[0].AssignedObjects;
			var timepoints = new Dictionary<int, SortedSet<int>>();
			GetPlanesPerTimepoint(timepoints, backgroundObjects);
			int backgroundTimepointCount = timepoints.Count;
			int backgroundPlaneCount = timepoints.Values.Sum(planes => planes.Count);
			var filteredClassInfos = m_viewModel.Classes.Select(clazz => GetClassInfo(timepoints, clazz, true)).ToList();

			var foregroundObjects = m_viewModel.Classes.Skip(1).SelectMany(clz => clz.AssignedObjects).ToList();
			GetPlanesPerTimepoint(timepoints, foregroundObjects);
			int allTimepointCount = timepoints.Count;
			int allPlaneCount = timepoints.Values.Sum(planes => planes.Count);

			var backgroundImagesetIds = backgroundObjects.Select(obj => obj.ImageId).Distinct();
			var foregroundImagesetIds = foregroundObjects.Select(obj => obj.ImageId).Distinct();
			var imagesetIdsWithBGObjects = backgroundImagesetIds.Intersect(foregroundImagesetIds);
			var imagesetsWithBGObjects = m_viewModel.TrainingImagesets.Where(x => imagesetIdsWithBGObjects.Contains(x.Id)).ToArray();

			var classInfos = m_viewModel.Classes.Select(clazz => GetClassInfo(timepoints, clazz, false)).ToList();
			vm.Summary.InitClassInfo(classInfos.ToArray(), filteredClassInfos.ToArray(), allTimepointCount, backgroundTimepointCount, allPlaneCount, backgroundPlaneCount, imagesetsWithBGObjects, m_viewModel.TrainingImagesets);
			vm.Summary.UseAllPlanesWithObjects = m_viewModel.UseAllPlanesWithAnyObject;
			vm.Summary.ChannelCount = m_viewModel.SelectedChannels.Count;
			vm.Summary.ImagesetChannelCount = m_viewModel.Channels.Count;
			vm.Summary.TotalImagesetCount = m_document.ImageContainer.ImageCount;
		}

		/// <summary>
		/// With filterObjects, an object counts only for slices whose plane has background at its
		/// time point, and only when at least one slice does. Example: an object on planes 2–6 at
		/// T=0 with valid planes {3,4,10} adds 2 slices. Without filtering, every object adds Z2 −
		/// Z1 + 1 slices. HasError is set for zero slices, even for the background class; the
		/// warning applies to other classes with 1 to 49 slices.
		/// </summary>
		private SummaryPageClassInfo GetClassInfo(Dictionary<int, SortedSet<int>> validTimePointPlanes, TrainerClassViewModel classViewModel, bool filterObjects)
		{
			int sliceCount = 0;
			int objectCount = 0;
			if (filterObjects)
			{
				foreach (var obj in classViewModel.AssignedObjects)
				{
					if (!validTimePointPlanes.TryGetValue(obj.T, out var planes))
						continue;

					int validSlices = 0;
					foreach (var z in Enumerable.Range(obj.Z1, obj.Z2 - obj.Z1 + 1))
					{
						if (planes.Contains(z))
							validSlices++;
					}
					if (validSlices > 0)
					{
						sliceCount += validSlices;
						objectCount++;
					}
				}
			}
			else
			{
				sliceCount = classViewModel.AssignedObjects.Sum(obj => obj.Z2 - obj.Z1 + 1);
				objectCount = classViewModel.AssignedObjects.Count;
			}

			var classInfo = new SummaryPageClassInfo
			{
				Name = classViewModel.Name,
				NumberOfObjects = objectCount
			};
			classInfo.NeedsWarning = !classViewModel.IsBackgroundClass && sliceCount > 0 && sliceCount < MinRecommendedNumberOfObjsPerClass;
			classInfo.HasError = sliceCount == 0;
			classInfo.Summary = $"{(objectCount > 1 ? "segments" : "segment")} ({sliceCount} {(sliceCount > 1 ? "slices" : "slice")})";
			classInfo.MinRecommendedObjectsPerClass = MinRecommendedNumberOfObjsPerClass;
			return classInfo;
		}

		/// <summary>
		/// Adds each object's inclusive plane range to the set for its time point, creating sets as
		/// needed; existing dictionary content is kept.
		/// </summary>
		internal void GetPlanesPerTimepoint(IDictionary<int, SortedSet<int>> timepoints, IEnumerable<TrainerClassItem> objects)
		{
			foreach (var obj in objects)
			{
				if (!timepoints.TryGetValue(obj.T, out var planes))
				{
					timepoints[obj.T] = planes = new SortedSet<int>();
				}
				planes.UnionWith(Enumerable.Range(obj.Z1, obj.Z2 - obj.Z1 + 1));
			}
		}

		/// <summary>
		/// Turns the preview off and opens a pipeline named after the training, with GetXml passed
		/// to build its XML. The usage entry is disposed when the method ends.
		/// </summary>
		private void ExecuteOpenInPipeline()
		{
			if (m_viewModel == null)
				return;

			using UsageLogEntry usageLogEntry = new UsageLogEntry(log: null);
			usageLogEntry.ComponentId = OpenInPipelineId;
			usageLogEntry.EventName = "action_run";
			usageLogEntry.EventSource = "dl_trainer";

			m_viewModel.Preview.IsPreviewOn = false;
			var pipelineName = "DL Segmentation with " + m_viewModel.Title;
			PipelineActions.OpenTrainingPipeline(m_viewerContext, pipelineName, GetXml);
		}

		/// <summary>
		/// Drawing is turned off before the upload dialog opens.
		/// </summary>
		private void ShowUploadToCloudDialog()
		{
			if (m_document == null || TrainerViewModel == null || !TrainerViewModel.CanUploadToCloud)
				return;

			TrainerViewModel.IsDrawToolActive = false;
			var cloudUpload = new CalneraCloudUpload(TrainerViewModel, m_document);
			cloudUpload.ShowUploadDialog();
		}

		private void ExecuteSetClassActive(TrainerClassViewModel clazz)
		{
			if (clazz != null)
			{
				clazz.IsActive = true;
			}
		}

		private void ExecuteOpenDrawingHelp()
		{
			ContextHelpProvider.ShowHelp(7001);
		}

		/// <summary>
		/// Starts at the classification colour whose index equals the class count and moves on
		/// while the colour is close to an existing class colour. Example: with three classes it
		/// tries index 3, then index 4 if colour 3 is close. After ColorCount + 1 tries it returns
		/// the last colour tried, even if that colour is close.
		/// </summary>
		private Color GetNewClassColor(TrainerViewModel viewmodel)
		{
			Color result;
			int colorIndex = viewmodel.Classes.Count;
			int maxColorIndex = colorIndex + ClassificationColors.ColorCount;
			do
			{
				result = ObjectsHelper.GetClassificationColor(colorIndex);
				if (!viewmodel.Classes.Any(x => Color.AreClose(x.Color, result)))
					break;
				colorIndex++;
			}
			while (colorIndex <= maxColorIndex);
			return result;
		}

		/// <summary>
		/// Either group can be kept, but every caller here uses the defaults and clears both.
		/// </summary>
		private void ResetValidationMessages(bool run = true, bool validation = true)
		{
			if (m_viewModel == null)
				return;

			if (run)
			{
				m_viewModel.Validation.RunErrors = null;
				m_viewModel.Validation.RunWarnings = null;
			}
			if (validation)
			{
				m_viewModel.Validation.ValidationErrors = null;
				m_viewModel.Validation.ValidationWarnings = null;
			}
		}
	}
}
