/*
 * Adds a menu entry that lets the user pick a configured hub server and download an image, a
 * pipeline, an analysis job or analysis objects through a dialog, then opens or imports what
 * arrived. FillMenubar adds one child item per server, and each child's click handler shows
 * DownloadDialogWpf and dispatches on AssetType to a Handle method. Each Handle method asks the
 * connector for a DownloadJob, attaches a matching Finished callback to JobFinished and schedules
 * the job synchronously. For analysis jobs, the dialog choices are kept in three instance flags
 * that HandleAnalysisJobDownload sets before scheduling and AnalysisRunDownloadsFinished reads
 * afterwards. Opening and importing are posted to the UI thread through RunAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using calnera.analysisui;
using calnera.analysisui.actions;
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.menus;
using calnera.browser.galratra;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands.jobs;
using calnera.objectstore.features;

using BrowserControls;
using Microsoft.Extensions.Logging;
using ElnoNo.Api;
using ElnoNo.Model;

using MessageBox = BrowserControls.MessageBox;

using static calnera.browser.GalraTra.Properties.Resources;


namespace calnera.browser.galratra
{
	/// <summary>
	/// 	Starts the download dialog
	/// </summary>
	public class DownloadDialogMenuEntry : IMenuToolbarEntry
	{
		public const string DownloadImageMenuId = "GalraTra.DownloadImageMenuEntry";
		public const string DownloadImageMenuText = "Open Image from calnera Hub";

		public const string DownloadPipelineMenuId = "GalraTra.DownloadPipelineMenuEntry";
		public const string DownloadPipelineMenuText = "Import pipeline from calnera Hub...";

		public const string DownloadAnalysisMenuId = "GalraTra.DownloadAnalysisMenuEntry";
		public const string DownloadAnalysisMenuText = "Open Analysis from calnera Hub";

		public const string DownloadAnalysisObjectsMenuId = "GalraTra.DownloadAnalysisMenuEntry";
		public const string DownloadAnalysisObjectsMenuText = "Import Analysis Objects from calnera Hub";

		private static readonly ILogger Logger = LogManager.GetLogger(typeof(DownloadDialogMenuEntry));

		/// <summary>
		/// Request flags shared between HandleAnalysisJobDownload, which sets them from the parts
		/// dialog, and AnalysisRunDownloadsFinished, which reads them.
		/// HandleAnalysisJobObjectsDownload leaves them as they are, so its callback sees the
		/// values from the last analysis job request on this instance.
		/// </summary>
		public bool openImageRequested = false;
		private bool openPipelineRequested = false;
		private bool createEmptyImageRequested = false;

		/// <summary>
		/// AssetType picks the handler a click dispatches to and, for ObjectsOnly, whether the
		/// entry may be disabled.
		/// </summary>
		public DownloadDialogMenuEntry(AssetType assetType, string id, string menuItemText)
		{
			AssetType = assetType;
			Id = id;
			MenuItemText = menuItemText;
		}

		public string Id { get; }

		public AssetType AssetType { get; }

		public string MenuItemText { get; }


		/// <summary>
		/// Adds one top-level item with the hub icon. With servers available it gets one child per
		/// server; without them, clicking it only shows the explanatory dialog.
		/// </summary>
		public void FillMenubar(IMenuToolBar menubar, ToolStripItemCollection itemCollection)
		{
			ToolStripMenuItem menuEntry = new ToolStripMenuItem(MenuItemText);
			menuEntry.Image = obneRo_icon_16_noborder;

			// A missing service (null) and an empty server list both lead to the explanatory
			// dialog branch.
			IGalraTraService vhs = calnera.visioncore.VisionApplication.Current.GetApplicationService<IGalraTraService>();
			// too confusing to activate all GalraTra related menu entries once we have a valid connection 
			// showing a "What is calnera Hub" message is an option
			if (vhs == null || vhs.GetServers().Any() == false)
			{
				menuEntry.Click += (s, e) =>
				{
					WhatsGalraTraDialog dialog = new WhatsGalraTraDialog();
					dialog.ShowDialog(true);
				};
			}
			else
			{
				foreach (var repositoryPair in vhs.GetServers())
				{
					EventHandler eh = CreateOpenDownloadDialogEventHandler(repositoryPair);
					// Each child is labelled with the server alias plus an ellipsis, and its
					// handler captures that server's connector, so each click targets its own
					// server.
					ToolStripMenuItem repositoryMenuEntry = new ToolStripMenuItem(repositoryPair.Preferences.Alias + "...", null, eh);
					menuEntry.DropDownItems.Add(repositoryMenuEntry);
				}

				// Importing objects needs an open document to attach to. The enabled state is
				// decided when the menu is filled, not when it is clicked.
				if (AssetType == AssetType.ObjectsOnly && calnera.BrowserUI.ViewerManager.getActiveViewerContext()?.getDocument() == null)
				{
					menuEntry.Enabled = false;
				}
			}

			itemCollection.Add(menuEntry);
		}

		/// <summary>
		/// Builds the click handler for one server: shows the download dialog and, on confirmation,
		/// passes the dialog's DownloadInfo to the handler for this entry's AssetType.
		/// </summary>
		private EventHandler CreateOpenDownloadDialogEventHandler(IGalraTraConnector repository)
		{
			return new EventHandler((object sender, EventArgs args) =>
			{
				DownloadDialogWpf dialog = new DownloadDialogWpf(AssetType, repository);
				// Lets the WPF dialog receive keyboard input while hosted in the WinForms
				// application.
				System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(dialog);
				calnera.BrowserUI.WindowManager.ShowDialog(dialog);
				// DialogResult is a nullable bool; both null and false count as cancel.
				// DownloadInfo is cast with as, so a mismatched type reaches the handler as null.
				if (dialog.DialogResult.GetValueOrDefault())
				{
					switch (AssetType)
					{
						case AssetType.Image:
							HandleImageDownload(repository, (dialog.DownloadInfo as ImageDownloadInfo));
							break;
						case AssetType.Pipeline:
							HandlePipelineDownload(repository, (dialog.DownloadInfo as PipelineDownloadInfo));
							break;
						case AssetType.AnalysisJob:
							HandleAnalysisJobDownload(repository, (dialog.DownloadInfo as AnalysisRunDownloadInfo));
							break;
						case AssetType.ObjectsOnly:
							HandleAnalysisJobObjectsDownload(repository, (dialog.DownloadInfo as AnalysisRunDownloadInfo));
							break;

					}
				}
			});
		}

		/// <summary>
		/// Full analysis job download. It checks the info, warns when there are no objects, asks
		/// which parts to fetch, then downloads the chosen parts together with the objects in one
		/// job.
		/// </summary>
		private void HandleAnalysisJobDownload(IGalraTraConnector repository, AnalysisRunDownloadInfo info)
		{
			AnalysisRunDownloadInfo aiinfo = null;
			if (info != null)
			{
				aiinfo = info;
			}
			else
			{
				Logger.Error("Unexpected or wrong download information received.");
				return;
			}

			GalraTraObjects objects = aiinfo.AssetInfo.Objects;

			// Answering Yes continues with null objects, which are still wrapped into the
			// ObjectsDownloadInfo below.
			if (objects == null)
			{
				MessageBox _messageBox = new MessageBox(String.Empty,
				   "The Analysis Job did not produce any Objects. Do you want to proceed?",
				   "No Objects found in Analysis Job", null, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

				DialogResult dr = calnera.BrowserUI.WindowManager.showDialog(_messageBox);
				if (dr == DialogResult.No)
				{
					return;
				}
			}

			calnera.browser.ViewerContext vc = calnera.BrowserUI.ViewerManager.getActiveViewer()?.getViewerContext();

			// Create dialog
			JobDownloadPartsSelectionDialog positionDialog = new JobDownloadPartsSelectionDialog(vc != null && vc.getDocument() != null);
			positionDialog.Title = "Open Analysis Job \"" + ((GalraTraAsset)aiinfo.AssetInfo).Name + "\"";
			System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(positionDialog);
			calnera.BrowserUI.WindowManager.ShowDialog(positionDialog);

			// Only an explicit true result proceeds. Null or false returns without touching the
			// request flags.
			if (positionDialog.DialogResult.HasValue)
			{
				if (positionDialog.DialogResult.Value)
				{
					// Reset so choices from an earlier request on this instance do not reach this
					// download's callback.
					openImageRequested = false;
					openPipelineRequested = false;
					createEmptyImageRequested = false;
					// Perform downloads
					List<GalraTraDownloadInfo> downloads = new List<GalraTraDownloadInfo>();

					// Image
					if (positionDialog.DownloadImage)
					{
						openImageRequested = true;
						ImageDownloadInfo imageInfo = new ImageDownloadInfo(aiinfo.AssetInfo.Dataset);
						downloads.Add(imageInfo);
					}

					// Pipeline
					if (positionDialog.DownloadPipeline)
					{
						openPipelineRequested = true;
						downloads.Add(new PipelineDownloadInfo(aiinfo.AssetInfo.Pipeline));
					}

					// create empty image
					if (positionDialog.CreateNewImage)
					{
						// An empty image needs no download, so only the flag is set;
						// AnalysisRunDownloadsFinished creates the image.
						createEmptyImageRequested = true;
					}

					// Objects
					downloads.Add(new ObjectsDownloadInfo(objects, aiinfo));
					// Download
					DownloadJob job = repository.GetDownloadJob(downloads);
					// The callback is attached before scheduling so it is in place when the job
					// finishes.
					job.JobFinished += AnalysisRunDownloadsFinished;
					Browser.JobManager.schedule(job, JobSchedulingFlags.Synchron); // run at once or we can not configure the analysis job panel
				}
			}
		}

		/// <summary>
		/// Objects-only import for the active document. It shows no parts dialog and reuses
		/// AnalysisRunDownloadsFinished, which then runs its objects-loading branch unless the
		/// request flags say otherwise.
		/// </summary>
		private void HandleAnalysisJobObjectsDownload(IGalraTraConnector repository, AnalysisRunDownloadInfo info)
		{
			// Objects
			// Download
			DownloadJob job = repository.GetObjectsDownloadJob(new ObjectsDownloadInfo(info.AssetInfo.Objects, info));
			job.JobFinished += AnalysisRunDownloadsFinished;
			Browser.JobManager.schedule(job, JobSchedulingFlags.Synchron); // run at once or we can not configure the analysis job panel
		}

		/// <summary>
		/// Opens the downloaded image in a new viewer unless the job was cancelled or failed.
		/// </summary>
		private void ImageDownloadFinished(Job job)
		{
			if (job.Result == JobResult.CANCELLED)
				return;

			// Takes the first result of type Image. A job without one is treated like a failure,
			// and the message then shows an empty name because of the null-conditional access.
			DownloadResult imageDownloadResult = (job as DownloadJob).DownloadResults.FirstOrDefault(dr => dr.Info.AssetType == AssetType.Image);

			if (job.Result == JobResult.FAILURE || imageDownloadResult == null)
			{
				MessageBox _messageBox = new MessageBox(String.Empty,
			   "Could not download Image " + imageDownloadResult?.Info.AssetInfo.Name + ".", "Download failed",
			   null, MessageBoxButtons.OK, MessageBoxIcon.Error);
				calnera.BrowserUI.WindowManager.showDialog(_messageBox);
				return;
			}

			string filepath = imageDownloadResult.FilePath;
			string filename = System.IO.Path.GetFileName(filepath);

			if (filepath != string.Empty)
			{
				// Opening runs on the UI thread. The fresh reference receives the opened viewer
				// context, which is not used further here.
				calnera.BrowserUI.RunAsync(() =>
				{
					ViewerContextReference vcRef = new ViewerContextReference();
					Browser.ExecuteCommand(calnera.BrowserUI.CommandFactory.getOpenFileCommand(filepath, vcRef));
				});
			}
		}

		private void HandleImageDownload(IGalraTraConnector connector, ImageDownloadInfo info)
		{
			DownloadJob job = connector.GetImageDownloadJob(info);
			job.JobFinished += ImageDownloadFinished;
			// Synchronous scheduling runs the job before this handler returns.
			Browser.JobManager.schedule(job, JobSchedulingFlags.Synchron); // run at once or we can not configure the analysis job panel
		}

		private void HandlePipelineDownload(IGalraTraConnector connector, PipelineDownloadInfo info)
		{
			DownloadJob job = connector.GetPipelineDownloadJob(info);
			job.JobFinished += PipelineDownloadFinished;
			Browser.JobManager.schedule(job, JobSchedulingFlags.Synchron); // run at once or we can not configure the analysis job panel
		}

		/// <summary>
		/// Imports the downloaded pipeline file once the job ends.
		/// </summary>
		private void PipelineDownloadFinished(Job job)
		{
			if (job.Result == JobResult.CANCELLED)
				return;

			DownloadResult pipelineDownloadResult = (job as DownloadJob).DownloadResults.FirstOrDefault(dr => dr.Info.AssetType == AssetType.Pipeline);

			// Unlike the image callback, this also checks the status of the pipeline result
			// itself.
			if (pipelineDownloadResult == null || job.Result == JobResult.FAILURE || pipelineDownloadResult.Result == JobResult.FAILURE)
			{
				MessageBox _messageBox = new MessageBox(String.Empty,
			   "Could not download Pipeline " + pipelineDownloadResult?.Info.AssetInfo.Name + ".", "Download failed",
			   null, MessageBoxButtons.OK, MessageBoxIcon.Error);
				calnera.BrowserUI.WindowManager.showDialog(_messageBox);
				return;
			}

			string filepath = pipelineDownloadResult.FilePath;
			string filename = System.IO.Path.GetFileName(filepath);

			if (filepath != string.Empty)
			{
				// Imports into the document of the active viewer. Without a viewer, a null
				// document is passed to the service call.
				calnera.BrowserUI.RunAsync(() => PipelineActions.ImportPipelineFile(
					   PipelineService.GetExperimentAdapter(calnera.BrowserUI.ViewerManager.getActiveViewerContext()?.getDocument()),
					   filepath, null));
			}
		}

		/// <summary>
		/// Evaluates a combined analysis download. It reports failed parts, then on the UI thread
		/// opens the image or creates an empty one or loads objects into the active viewer, and
		/// finally imports the pipeline.
		/// </summary>
		private void AnalysisRunDownloadsFinished(Job job)
		{
			if (job.Result == JobResult.CANCELLED)
				return;

			GalraTraDownloadJob importJob = job as GalraTraDownloadJob;

			// fetch downloads
			DownloadResult imageDownloadResult = importJob.DownloadResults.FirstOrDefault(dr => dr.Info.AssetType == AssetType.Image);
			DownloadResult objectsDownloadResult = importJob.DownloadResults.FirstOrDefault(dr => dr.Info.AssetType == AssetType.ObjectsOnly);
			DownloadResult pipelineDownloadResult = importJob.DownloadResults.FirstOrDefault(dr => dr.Info.AssetType == AssetType.Pipeline);
			bool pipelineDownloadSuccessful = false;

			// error handling
			if (job.Result == JobResult.FAILURE)
			{
				/* just try to open objects only if the user
                     * requested an empty image and empty image
                     * download was successful */
				if (createEmptyImageRequested && objectsDownloadResult.Result == JobResult.FAILURE)
				{
					// no exit here or processing breaks an image opens with error
				}
				else
				{
					calnera.BrowserUI.RunAsync(() =>
					{
						MessageBox _messageBox = new MessageBox(String.Empty,
					  "Could not download Analysis Job.", "Download failed",
					  null, MessageBoxButtons.OK, MessageBoxIcon.Error);
						calnera.BrowserUI.WindowManager.showDialog(_messageBox);
					});
					return;
				}

			}

			string imagePath = imageDownloadResult?.FilePath;

			// Example: pipeline not requested gives a null result, so this is false. The message
			// below appears only when openPipelineRequested is set, so nothing is shown in that
			// case.
			pipelineDownloadSuccessful = pipelineDownloadResult != null ? Equals(pipelineDownloadResult.Result, JobResult.SUCCESS) : false;
			if (pipelineDownloadSuccessful == false)
			{
				if (openPipelineRequested)
				{
					MessageBox messageBoxPipeline = new MessageBox(String.Empty,
					"Could not download Pipeline " + pipelineDownloadResult.Info?.AssetInfo?.Name + ".", "Download failed",
					null, MessageBoxButtons.OK, MessageBoxIcon.Error);
					calnera.BrowserUI.WindowManager.showDialog(messageBoxPipeline);
				}
			}
			string pipelinePath = pipelineDownloadResult?.FilePath;

			bool objectsDownloadSuccessful = false;
			objectsDownloadSuccessful = objectsDownloadResult != null ? Equals(objectsDownloadResult.Result, JobResult.SUCCESS) : false;
			// An objects failure is not reported when an empty image was requested. The empty
			// image is then created without objects.
			if (objectsDownloadSuccessful == false && createEmptyImageRequested == false)
			{
				string message = "Could not download objects.";
				if (imageDownloadResult?.Info?.AssetInfo != null)
				{
					message = "Could not download objects for " + imageDownloadResult.Info.AssetInfo.Name + ".";
				}
				MessageBox messageBoxObjects = new MessageBox(String.Empty,
						message, "Download failed",
						null, MessageBoxButtons.OK, MessageBoxIcon.Error);
				calnera.BrowserUI.WindowManager.showDialog(messageBoxObjects);
			}

			string objectsPath = objectsDownloadResult?.FilePath;


			// imports/open files
			// invoke in UI thread or drawing problems apear in IBatchAnalysis preview form
			ViewerContext vc = null;
			// The closure reads the flags and paths when it runs. A vc set by the image branch
			// carries over to the pipeline import.
			calnera.BrowserUI.RunAsync(() =>
			{
				// load image
				if (openImageRequested && !String.IsNullOrEmpty(imagePath))
				{
					ViewerContextReference ref_viewer = new ViewerContextReference();
					Browser.ExecuteCommand((calnera.BrowserUI.CommandFactory.getOpenFileCommand(imagePath, ref_viewer)));
					vc = ref_viewer.ViewerContext;
				}
				// create empty image
				else if (createEmptyImageRequested)
				{
					List<ElnoNo.Model.Image> images = null;
					ElnoNo.Model.Image image = null;
					try
					{
						if (objectsDownloadResult != null)
						{
							if (objectsDownloadResult.Info is ObjectsDownloadInfo oInfo)
							{
								if (oInfo.Parent is AnalysisRunDownloadInfo arInfo)
								{
									// Lists the images of the job's dataset from the hub, using
									// the job repository's configuration.
									DatasetImageControllerApi imgApi = new DatasetImageControllerApi(importJob.Repository.Configuration);
									images = imgApi.DatasetImageControllerFind(arInfo.AssetInfo.Dataset.Guid);

									// Looks for the image whose IdInt equals the job's ImageId, or
									// -1 if the parent cast fails. When nothing matches, the first
									// dataset image is used below.
									int scopeId = (oInfo.Parent as AnalysisRunDownloadInfo)?.AssetInfo.ImageId ?? -1;
									image = images.FirstOrDefault(i => i.IdInt == scopeId);
								}
							}
						}
					}
					catch (Exception ex)
					{
						MessageBox messageBox = new MessageBox(String.Empty,
							"Could not retrieve original image dimnsions from calnera Hub.", "Failed to retrieve information",
							null, MessageBoxButtons.OK, MessageBoxIcon.Error);
						calnera.BrowserUI.WindowManager.showDialog(messageBox);
						Logger.Error("Couldn't retrieve image dimensions from " + importJob.Repository.Preferences.Alias + " for 'Create empty sis'", ex);
					}

					// If the lookup threw or returned no images, no empty image is created.
					if (images != null && images.Any())
					{
						// The new stack copies the original's pixel size, frame, channel and plane
						// counts, XY bounds, name and id. The copied id is what GetImage uses
						// below to find the new image.
						ElnoNo.Model.Image im = image ?? images[0];
						// create empty sis using dimesions of original image
						ScopeDescription images5DDescription = new ScopeDescription();
						images5DDescription.SetPixelSize((double)im.PSizeX, (double)im.PSizeY, (double)im.PSizeZ);
						images5DDescription.Frames = (int)im.SizeT;
						images5DDescription.Channels = im.Channels.Count;
						images5DDescription.Planes = (int)im.SizeZ;
						images5DDescription.Bounds = new System.Drawing.Rectangle(0, 0, (int)im.SizeX, (int)im.SizeY);
						images5DDescription.Name = im.Name;
						images5DDescription.Id = im.Id;

						// Pixel types other than the three mapped ones fall back to unsigned
						// 8-bit.
						switch (im.PixelType)
						{
							case ElnoNo.Model.Image.PixelTypeEnum.UINT8:
								images5DDescription.PixelType = PixelType.unsigned8bit;
								break;
							case ElnoNo.Model.Image.PixelTypeEnum.UINT16:
								images5DDescription.PixelType = PixelType.unsigned16bit;
								break;
							case ElnoNo.Model.Image.PixelTypeEnum.FLOAT32:
								images5DDescription.PixelType = PixelType.float32;
								break;
							default:
								images5DDescription.PixelType = PixelType.unsigned8bit;
								break;
						}


						// Joins the download directory and "empty.sis", turns backslashes into
						// forward slashes, and lets LocationService make the name unique.
						string path = Browser.LocationService.CreateUniqueFilename(System.IO.Path.Combine(GetDownloadDirectory(importJob.Repository.Preferences.DownloadDirectory), "empty.sis").Replace("\\", "/"));
						DocumentReference doc_ref = new DocumentReference();
						Browser.ExecuteCommand(Browser.CommandFactory.getNewStackCommand(doc_ref, path, new StackDescription(images5DDescription)));
						Document doc = doc_ref.Document;

						if (objectsDownloadSuccessful)
						{
							// Objects go into the scope of the new image, found by the id copied
							// from the hub image. The downloaded objects file is deleted
							// afterwards and any error there is ignored.
							IImage5D image5d = doc.ImageContainer.GetImage(im.Id);
							ScopeID scopeId = doc.GetObjectStoreFactory().GetScopeID(image5d);

							// error is displayed by job itself if any error occurs
							JobRunner.RunSafe(new ObjectImportExportJob(objectsPath, doc, scopeId, useAnalysisStore: false));
							try
							{
								// This might throw
								System.IO.File.Delete(objectsPath);
							}
							catch { }
						}
					}
				}
				// load objects
				else if (objectsDownloadSuccessful)
				{
					// Loads the objects into the active viewer's current scope. This assumes an
					// active viewer context with a document.
					vc = calnera.BrowserUI.ViewerManager.getActiveViewerContext();
					Document doc = vc.getDocument();
					IImage5D image5d = vc.getStackViewModel().getScope();
					ScopeID scopeId = doc.GetObjectStoreFactory().GetScopeID(image5d);
					ObjectImportExportJob importExportJob = new ObjectImportExportJob(objectsPath, doc, scopeId, useAnalysisStore: false);
					// Synchronous scheduling puts the objects in place before the pipeline import
					// further down.
					Browser.JobManager.schedule(importExportJob, JobSchedulingFlags.Synchron); // run at once or the import pipeline actions will not work

				}

				// import pipeline
				if (openPipelineRequested && pipelineDownloadSuccessful && !String.IsNullOrEmpty(pipelinePath))
				{
					// in case user did not open an image ensure to have a valid vc, need doc for pipeline import
					if (vc == null)
					{
						// Without an opened image, the active viewer is used. If there is none,
						// doc stays null and is still passed on to the import.
						vc = calnera.BrowserUI.ViewerManager.getActiveViewerContext();
					}

					Document doc = vc?.getDocument();

					// show panel
					calnera.BrowserUI.ActionManager.runActionWithLogging("analysisui.showAnalysisPanel", vc, null, "galraTraIntegration");

					PipelineActions.ImportPipelineFile(PipelineService.GetExperimentAdapter(doc), pipelinePath, null);
				}
			});
		}

		/// <summary>
		/// A null or empty setting falls back to the folder of the entry assembly. Any other value
		/// is returned unchanged.
		/// </summary>
		private string GetDownloadDirectory(string downloadDirectory)
		{
			if (String.IsNullOrEmpty(downloadDirectory))
			{
				return (new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location)).Directory.FullName;
			}

			return downloadDirectory;
		}
	}
}
