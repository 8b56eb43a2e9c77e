/*
 * Runs a containerised AI instance segmentation model on the cropped working extent of a
 * segmentation input and turns its output into published objects. RunBase drives one run: it
 * copies the input voxels into an intermediate CZI or SIS file, runs the model container on that
 * file, which writes a SQLite object store, and then merges and publishes the stored objects frame
 * by frame. Confidence values travel from the stored objects through mask tags and the object
 * creator's confidence map. They can then be saved as a per-object mean confidence feature. All
 * intermediate files are deleted in a finally block whatever the outcome. RunCore publishes to
 * object storage, while GetPreview publishes through a caller-supplied publisher.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.operations.dl;
using calnera.analysis.preferences;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.mergers;
using calnera.analysis.segmentation.mergers.overlapcalculators;
using calnera.analysis.segmentation.mergers.validators;
using calnera.analysis.segmentation.publishers;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.utils;
using calnera.browser;
using calnera.browser.image;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using calnera.objectstore.sqlite;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using browser = calnera.browser;
using ImageExport = calnera.ImageExport;
using ImageAbstraction = calnera.ImageAbstraction;

namespace AnalysisOperations.DL.docker
{
	/// <summary>
	/// Each public entry point re-creates the merger, creator and request and reassigns the
	/// publisher, so one instance holds the state of only one run at a time.
	/// </summary>
	class DLContainerSegRunner
	{
		#region static stuff
		/// <summary>
		/// The property builds a new logger on every access, which is why some methods copy it into
		/// a local before logging.
		/// </summary>
		private static ILogger Log => calnera.analysis.AnalysisCore.LoggerFactory.CreateLogger<DLContainerSegRunner>();
		#endregion


		/// <summary>
		/// Assigned in RunBase on every run; it also collects per-object confidence in
		/// ObjectConfidenceMap, which MergeAndPublishObjects clears after each frame.
		/// </summary>
		private ConfidenceAwareSegmentObjectCreator m_objectCreator;
		private ObjectMerger m_objectMerger;
		private SegmentationRequest m_segmentationRequest;
		private ObjectPublisher m_publisher;

		/// <summary>
		/// The settings object is mutable: GetConfidenceFeature writes a resolved
		/// ConfidenceFeatureId back into it.
		/// </summary>
		private DLSegmentationSettings m_settings;
		private InputId[] m_channels;
		private calnera.analysis.preview.PreviewLayerDescription[] m_previewLayers;

		/// <summary>
		/// Resolved lazily by GetConfidenceFeature, and only when confidence is stored for a
		/// non-preview run.
		/// </summary>
		private IFeatureDescriptor<IFeature> m_confidenceFeature;

		/// <summary>
		/// Docker mode and both support objects are captured once in the constructor, so preference
		/// changes made later do not affect this instance.
		/// </summary>
		private readonly DockerMode m_dockerMode;
		private readonly AiModelPreferences m_aiModelPreferences;
		private readonly AiModelSupport m_aiModelSupport;

		/// <summary>
		/// Must be assigned before RunCore or GetPreview: its keys filter which stored objects are
		/// used, and its values become the object tag names on the output.
		/// </summary>
		public Dictionary<string, string> ClassTagMap { get; set; }

		/// <summary>
		/// The channels array sets both the channel count and the channel order of the intermediate
		/// image; each channel Id must match one in the input's working extent.
		/// </summary>
		public DLContainerSegRunner(DLSegmentationSettings settings, InputId[] channels)
		{
			m_aiModelPreferences = calnera.analysis.preferences.AiModelPreferences.Get();
			m_dockerMode = m_aiModelPreferences.DockerMode;
			m_aiModelSupport = calnera.analysis.AiModelSupportProvider.AiModelSupport;
			m_settings = settings;
			m_channels = channels;
		}

		/// <summary>
		/// Exports the cropped working bounds of the input image straight to a CZI file through an
		/// export job, overwriting any existing file at that path without prompting.
		/// </summary>
		private void CreateIntermediateCZI(SegmentationInput input, string voxelDataFileName, IProgressMonitor monitor)
		{
			var fileFormat = ImageExport.FileFormat.CZI;

			// The export region is taken from the cropped bounds in source coordinates on all five
			// axes, which is why the later object translation uses a zero XY offset for CZI.
			var bounds = input.WorkingExtent.CroppedBounds;
			var exportSettings = new ImageExport.ExportSettings
			{
				FileFormat = fileFormat,
				TargetFileName = voxelDataFileName,
				Document = (browser.Document)input.InputVoxelStorage.Document,
				ImageId = input.InputVoxelStorage.Scope.Id,
				SourceRegion = new ImageExport.Region
				{
					X1 = bounds.X1,
					X2 = bounds.X2,
					Y1 = bounds.Y1,
					Y2 = bounds.Y2,
					Z1 = bounds.Z1,
					Z2 = bounds.Z2,
					T1 = bounds.T1,
					T2 = bounds.T2
				},
				OverwriteCallback = (fileName) => ImageExport.OverwriteOptions.Overwrite,
			};

			var exportJob = new ImageExport.ExportJob(exportSettings);
			exportJob.Name = "Create Intermediate CZI";
			exportJob.ErrorHandler = new ImageAbstraction.LogErrorHandler(Log);
			exportJob.run(monitor);
		}

		/// <summary>
		/// Creates an empty SIS document sized to the cropped extent, saves it, locks it and keeps
		/// it out of the recent documents list. It returns null with a null lock if creation fails,
		/// and the caller must release the lock after writing.
		/// </summary>
		private browser.Document CreateIntermediateDocument(Extent extent, string voxelDataFileName, out browser.DocumentLock doclock)
		{
			var stackDescription = new StackDescription
			{
				Scopes = new List<ScopeDescription>
				{
					new ScopeDescription
					{
						// The plane origin is (0, 0), so the intermediate image uses crop-relative
						// coordinates; for example, a crop starting at X1=100 is written at x=0
						// here.
						Bounds = new System.Drawing.Rectangle(0, 0, extent.CroppedBounds.SizeX, extent.CroppedBounds.SizeY),
						Channels = m_channels.Length,
						Frames = extent.CroppedBounds.SizeT,
						Name = "Images",
						Id = "Images",
						PixelSize = extent.PixelSize,
						PixelType = extent.PixelType,
						Planes = extent.CroppedBounds.SizeZ
					}
				}
			};

			var document = calnera.Browser.DocumentHandler.createDocument(voxelDataFileName, stackDescription);

			if (document == null)
			{
				doclock = null;
				return null;
			}

			// The document is saved once before locking so that a file exists on disk before the
			// lock is taken and pixels are written.
			document.Save(null);
			doclock = new browser.DocumentLock(document);
			doclock.Acquire();

			calnera.Browser.DocumentHandler.removeFromRecentDocuments(voxelDataFileName);
			return document;
		}

		/// <summary>
		/// Copies the cropped voxels plane by plane into the intermediate document, reading one
		/// channel of one z/t plane into a reusable native buffer and writing it at the same t, z
		/// and channel index.
		/// </summary>
		private void WriteInferenceData(SegmentationInput input, browser.Document inferenceDocument, calnera.ImageAbstraction.IProgressMonitor monitor)
		{
			IImage5D image = inferenceDocument.ImageContainer.DefaultImage;
			var extent = input.WorkingExtent.CroppedBounds;

			// One work unit per written plane; for example, 10 z-planes, 2 channels and 3 frames
			// give 60 units.
			monitor.BeginTask(extent.SizeZ * m_channels.Length * extent.SizeT);

			var writer = PixelAccessor.GetWriter2D(image, null);
			for (int t = 0; t < extent.SizeT; ++t)
			{
				if (monitor.IsCanceled) break;

				// read and write one plane at a time
				using (var buffer = calnera.ImageAbstraction.ImageBuffer.CreateNative(input.InputVoxelStorage.GetPixelType(), extent.SizeX, extent.SizeY))
				{
					// The buffer is allocated once per frame and reused for every z and channel of
					// that frame.
					buffer.Allocate();

					for (int z = 0; z < extent.SizeZ; ++z)
					{
						if (monitor.IsCanceled) break;

						for (int c = 0; c < m_channels.Length; ++c)
						{
							if (monitor.IsCanceled) break;

							// Finds the extent channel whose Id matches the requested channel;
							// First throws if no channel matches. The destination channel index c
							// follows the order of m_channels, not the order of the extent's
							// channels.
							var channel = input.WorkingExtent.Channels.Where(it => it.Id == m_channels[c].Id).First();
							input.InputVoxelStorage.ReadChannel(buffer.DataPtr, buffer.BufferSize, extent.Bounds2D, extent.T1 + t, extent.Z1 + z, channel);

							// The source read is offset by T1 and Z1 into the input storage, while
							// the write uses the zero-based t and z of the intermediate image.
							writer.WriteImage(image.GetPlaneRectangle(t, z), buffer, t, z, c);
							monitor.Worked();
						}
					}
				}
			}
		}

		#region docker inference
		/// <summary>
		/// Downloads or loads the model version, obtains its container, starts it, and runs
		/// inference from fileName into objectFileName, either by streaming or through shared
		/// files. Every outcome is returned as an OperationResult rather than thrown, and the
		/// finally block always tries to collect logs and stop the container unless cancellation
		/// was requested.
		/// </summary>
		private async Task<OperationResult> RunDockerImageAsync(Guid modelId, string fileName, string objectFileName, string executionDirectory, IProgressMonitor monitor)
		{
			// While subscribed, a stop of the AI model support cancels the linked token, so that
			// shutdown and the monitor's own cancel both end this run.
			m_aiModelSupport.Stopping += this.AIModelSupport_Stopping;
			m_linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(monitor.Token);
			var linkedCancelationToken = m_linkedTokenSource.Token;

			ContainerApps.Containers.IContainer? container = null;
			ContainerApps.AiModels.Data.AiModelVersion? modelVersion = null;
			
			try
			{
				// Progress works on a 0 to 100 scale: both the download callback and the inference
				// callback report absolute values through SetWorkDone.
				monitor.BeginTask(100.0);

				Action<ContainerApps.Utils.BasicProgress> downloadProgress = (p) =>
				{
					monitor.SetWorkDone(p.Progress);
				};
				Log.Info("Getting the model version...");
				modelVersion = await m_aiModelSupport.GetModelVersionAsync(modelId, downloadProgress, linkedCancelationToken);

				if (linkedCancelationToken.IsCancellationRequested)
				{
					return OperationResult.Canceled();
				}

				if (modelVersion is null)
				{
					return OperationResult.Error("Instance segmentation failed! Couldn't load the AI model.");
				}

				Log.Info($"Getting a container for the model {modelId} ...");
				container = await m_aiModelSupport.GetAIModelVersionContainerAsync(modelVersion, executionDirectory, linkedCancelationToken);
				if (linkedCancelationToken.IsCancellationRequested)
				{
					return OperationResult.Canceled();
				}

				if (container is null)
				{
					return OperationResult.Error("Instance segmentation failed! Check the error log for more info.");
				}

				// Only a freshly created container is started; any other state, including one that
				// is already running, ends the run with an error.
				var containerState = await container.GetContainerStateAsync(CancellationToken.None);
				if (containerState == ContainerApps.Containers.ContainerState.Created)
				{
					var log = Log;
					log.Info($"Starting the container {container.App?.Id} ...");
					await container.StartAsync(linkedCancelationToken);
				}
				else
				{
					return OperationResult.Error($"Instance segmentation failed! The container {container.App?.Id} is in an unexpected state: {containerState}. Check the error log for more info.");
				}

				// The Streaming preference selects the V120 runner, which has an infinite
				// execution timeout, while other preferences select the file-based V110 runner.
				bool useStreaming = m_aiModelPreferences.ContainerDataTransfer == ContainerDataTransfer.Streaming;

				{
					var log = Log;
					log.Info($"Creating a {(useStreaming ? "remote" : "local")} runner using port {container.PortMappings.FirstOrDefault()?.HostPort} ...");
				}

				var runner = useStreaming ?
					ContainerApps.AiModels.Factories.InstanceSegmentationRunnerFactory.CreateRunnerV120(container, m_aiModelPreferences.ContainerAvailabilityTimeout, Timeout.InfiniteTimeSpan) :
					ContainerApps.AiModels.Factories.InstanceSegmentationRunnerFactory.CreateRunnerV110(container, m_aiModelPreferences.ContainerAvailabilityTimeout);

				var inputs = new[] { fileName };
				string[] outputs = new[] { objectFileName };
				
				Action<double> instSegProgress = (p) =>
				{
					monitor.SetWorkDone(p);
				};

				// A V120 runner receives the input file as a stream together with its extension,
				// and its result stream is copied into objectFileName.
				if (runner is ContainerApps.AiModels.Execution.InstanceSegmentation.Runner.V120.IInstanceSegmentationRunnerV120 remoteRunner)
				{
					{
						var log = Log;
						log.Info($"Start streaming the input data...");
					}

					using (var inputStream = File.OpenRead(fileName))
					{
						var extension = Path.GetExtension(fileName);

						{
							var log = Log;
							log.Info($"Executing the remote runner...");
						}

						using Stream stream = await remoteRunner.ExecuteAsync(inputStream, extension, null, null, null, instSegProgress, linkedCancelationToken);

						if (linkedCancelationToken.IsCancellationRequested)
						{
							return OperationResult.Canceled();
						}

						{
							var log = Log;
							log.Info($"Copying the results via streaming...");
						}

						// Any existing object file is replaced, so the merge step reads only this
						// run's results.
						using var objectFileStream = File.Create(objectFileName);
						stream.CopyTo(objectFileStream);
					}
				}
				else
				{
					{
						var log = Log;
						log.Info($"Executing the local runner...");
					}

					// The local runner reads and writes the given paths directly, so success is
					// judged afterwards by whether every output file exists.
					await runner.ExecuteAsync(inputs, outputs, null, null, null, instSegProgress, linkedCancelationToken);

					if (linkedCancelationToken.IsCancellationRequested)
					{
						return OperationResult.Canceled();
					}

					var fileSystem = new System.IO.Abstractions.FileSystem();
					if (outputs.Any(o => !fileSystem.File.Exists(o)))
					{
						return OperationResult.Error("Instance segmentation failed! AI model failed to return any results.");
					}
				}

				Log.Info("Successfully finished docker inference.");
				return OperationResult.Ok();
			}
			catch (OperationCanceledException)
			{
				// Cancellation from any awaited call is reported as Canceled, not as an error.
				return OperationResult.Canceled();
			}
			catch (TimeoutException timeoutEx)
			{
				// A timeout that arrives after cancellation was requested is treated as a cancel.
				if (linkedCancelationToken.IsCancellationRequested)
				{
					return OperationResult.Canceled();
				}

				Log.Error("Instance segmentation failed with a timeout.", timeoutEx);
				return OperationResult.Error("Instance segmentation failed! Timeout: " + timeoutEx.Message + ".");
			}
			catch (Exception ex)
			{
				if (linkedCancelationToken.IsCancellationRequested)
				{
					return OperationResult.Canceled();
				}

				Log.Error("Instance segmentation failed unexpectedly.", ex);

				// A GPU run that fails with a message containing "500" for a model judged
				// potentially incompatible gets a CUDA-capability message instead of the raw error
				// text.
				if (m_aiModelSupport.UseGPU() &&
					ex.Message.Contains("500") &&
					IsPotentiallyIncompatibleModel(modelVersion))
				{
					return OperationResult.Error(
						$"Instance segmentation failed. This could be due to a potential mismatch in CUDA capabilities.\r\nPlease contact our support team for further assistance: support@support.example");
				}

				return OperationResult.Error("Instance segmentation failed! Unexpected error: " + ex.Message + ".");
			}
			finally
			{
				// Unsubscribing first means a later stop of the model support cannot cancel a
				// token that belongs to a finished run.
				m_aiModelSupport.Stopping -= this.AIModelSupport_Stopping;

				if (container is not null)
				{
					try
					{
						// Container logs are copied into DLcontainer.log under the data path,
						// replacing any earlier log, and only when the run was not canceled.
						if (!linkedCancelationToken.IsCancellationRequested)
						{
							Log.Info("Collecting container logs...");

							using var containerLogStream = await container.GetContainerLogsAsync(linkedCancelationToken);
							using var inferenceLogStream = File.Create(calnera.Browser.LocationService.ResolveDataPath("DLcontainer.log"));
							containerLogStream.CopyTo(inferenceLogStream);
						}
					}
					catch (OperationCanceledException) { }
					catch (Exception e)
					{
						Log.Warn("Unable to save container log", e);
					}

					try
					{
						// The container is stopped and removed only when the run was not canceled;
						// a container that has already disappeared is ignored.
						if (m_linkedTokenSource?.IsCancellationRequested == false)
						{
							var log = Log;
							log.Info($"Stop and removing the container {container?.App?.Id} ...");
							await m_aiModelSupport.StopContainerAsync(container);
						}
					}
					catch (OperationCanceledException) { }
					catch (ContainerApps.Containers.ContainerNotFoundException) { }
					catch (Exception e)
					{
						Log.LogError(calnera.analysis.AnalysisEventIds.AiSupport_StopContainerFailed, e, "Container for the {model} couldn't be stopped.", modelVersion.Id);
					}
				}

				monitor.Done();
			}
		}

		/// <summary>
		/// Cancels the current run's linked token; if no run has started yet, the null check makes
		/// this a no-op.
		/// </summary>
		private void AIModelSupport_Stopping(object sender, EventArgs e)
		{
			Log.Info("AI Model Support is stopping. Canceling current operation...");
			m_linkedTokenSource?.Cancel();
		}

		/// <summary>
		/// These two values are the limits IsPotentiallyIncompatibleModel compares against: the
		/// compute capability every local CUDA device must meet and the cutoff for a model's
		/// creation time.
		/// </summary>
		private readonly Version RequiredComputeCapabilities = new Version(7, 0);
		private readonly DateTime SwitchDate = new DateTime(2025, 10, 21);

		/// <summary>
		/// Returns false only when Docker runs locally and all CUDA devices meet the required
		/// capability; otherwise it returns true for models whose creation time parses and is at or
		/// after the cutoff.
		/// </summary>
		private bool IsPotentiallyIncompatibleModel(ContainerApps.AiModels.Data.AiModelVersion modelVersion)
		{
			//newer models don't need CUDA 7.0 compatibility
			if (m_dockerMode == DockerMode.Local && CudaSupport.AllDevicesAreCompatible(RequiredComputeCapabilities))
			{
				return false;
			}

			// The comparison is made in UTC; a CreatedAt value that cannot be parsed makes the
			// method return false.
			var parsed = DateTimeOffset.TryParse(modelVersion.CreatedAt, out DateTimeOffset createdAt);
			return parsed && createdAt.UtcDateTime >= SwitchDate;
		}

		/// <summary>
		/// Created anew for each docker run and read by the Stopping handler.
		/// </summary>
		private CancellationTokenSource? m_linkedTokenSource;
		#endregion

		/// <summary>
		/// For each input frame it loads the model's objects for that frame from the result store,
		/// turns them into confidence-tagged masks grouped into one block per z-plane, merges
		/// touching masks across blocks and publishes them. Every frame is wrapped in a
		/// BeginFrame/FinishFrame pair.
		/// </summary>
		private OperationResult MergeAndPublishObjects(SegmentationInput input, Extent inputExtent, IObjectStoreFactory factory, IProgressMonitor monitor)
		{
			var progress = monitor;
			var bounds = inputExtent.CroppedBounds;

			// One work unit per frame; PublishObjects and the merger get their own sub-monitors.
			monitor.BeginTask(bounds.SizeT);

			// If no confidence feature is registered yet, the stored features are imported from
			// the result store, and the finally block removes that imported descriptor again.
			var confidenceFeature = FeatureRegistry.Instance.GetFeatureDescriptor("confidence");
			var featureWasImported = false;

			using (var commands = factory.CreateCommands())
			{
				if (confidenceFeature == null)
				{
					FeatureImportExport.ImportStoredFeatures(factory, null);
					featureWasImported = true;
				}

				// Only base data, bounds and geometry are loaded; tags and confidence are read
				// separately for each object.
				var selection = new Selection();
				selection.SetParts(ObjectParts.Base | ObjectParts.Bounds | ObjectParts.Geometry);

				try
				{
					// t1 is the zero-based frame index inside the result store, while t stays the
					// absolute input frame used in each block.
					var t1 = 0;
					for (int t = inputExtent.CroppedBounds.T1; t <= inputExtent.CroppedBounds.T2; ++t, ++t1)
					{
						// For example, with input frames 5 to 7 and an output extent starting at
						// T1=0, stored frames 0 to 2 are published to output frames 0 to 2.
						var outputFrame = t1 + input.OutputObjectStorage.Extent.CroppedBounds.T1;

						try
						{
							m_publisher.BeginFrame(input.OutputObjectStorage, outputFrame, new ImageAbstraction.SubProgressMonitor(monitor, 0.05));
							if (monitor.IsCanceled)
							{
								return OperationResult.Canceled();
							}

							selection.SetBounds(new SelectionBounds
							{
								T1 = t1,
								T2 = t1
							});

							// One block per z-plane, each covering the full crop in XY with a
							// depth of one plane, so the merger can join objects across
							// neighbouring planes.
							var blocks = new SegmentationBlock[1, 1, inputExtent.CroppedBounds.SizeZ];

							int blockIndex = 0;
							for (int z = inputExtent.CroppedBounds.Z1; z <= inputExtent.CroppedBounds.Z2; ++z, ++blockIndex)
							{
								if (monitor.IsCanceled)
								{
									return OperationResult.Canceled();
								}

								var innerRegion = new ImageRegion(
									inputExtent.CroppedBounds.X1,
									inputExtent.CroppedBounds.Y1,
									z,
									inputExtent.CroppedBounds.SizeX,
									inputExtent.CroppedBounds.SizeY,
									1);

								blocks[0, 0, blockIndex] = new SegmentationBlock
								{
									Objects = new List<RegionMask3D>(),
									Request = m_segmentationRequest,
									Frame = t,
									RegionWithoutBorder = innerRegion,
									Region = innerRegion,
									InnerRegion = innerRegion
								};
							}

							// Looked up again because the import step may have registered the
							// descriptor after the first lookup.
							confidenceFeature = FeatureRegistry.Instance.GetFeatureDescriptor("confidence");
							using (var ctx = FeatureContextFactory.Create(null, factory, null, confidenceFeature))
							{
								// SIS output is crop-relative and needs the crop origin added
								// back; for example, X1=100 and Y1=50 give a shift of (100, 50,
								// Z1) for SIS but (0, 0, Z1) for CZI.
								var xOffset = m_aiModelPreferences.IntermediateFileFormat == IntermediateFileFormat.CZI ? 0 : inputExtent.CroppedBounds.X1;
								var yOffset = m_aiModelPreferences.IntermediateFileFormat == IntermediateFileFormat.CZI ? 0 : inputExtent.CroppedBounds.Y1;

								foreach (var info in ObjectStoreHelper.LoadObjects(commands.Store, selection))
								{
									if (monitor.IsCanceled)
									{
										return OperationResult.Canceled();
									}

									// Tag names are sorted so that equal tag sets compare the same
									// way later.
									var tags = commands.GetTags(info.Id).Select(tag => tag.Name).OrderBy(tag => tag).ToArray();

									// Objects are kept only if at least one of their tags is a
									// mapped class and their first plane lies inside the crop
									// depth; this also keeps the block index used below in range.
									if (tags.Any(ClassTagMap.ContainsKey) && info.Bounds.Z1 >= 0 && info.Bounds.Z1 < inputExtent.CroppedBounds.SizeZ)
									{
										var mask = info.GetRegionMask();
										mask = RegionMaskOperations3D.Translate(mask, xOffset, yOffset, inputExtent.CroppedBounds.Z1);

										// Without a confidence feature both confidence and voxel
										// count stay 0, so the object carries no confidence
										// weight.
										var feature = confidenceFeature?.CreateInstance(ctx, info.Id, monitor.Token);
										double confidence = 0;
										long voxelCount = 0;
										if (feature != null)
										{
											confidence = feature.GetDoubleValue(0);
											voxelCount = mask.GetVoxelCount();
										}

										// Confidence is stored as a voxel-weighted sum so that
										// merged masks can be aggregated; for example, confidence
										// 0.8 over 100 voxels gives sum 80, squared sum 6400 and
										// count 100, and the later mean is 80 / 100 = 0.8.
										mask.Tag = new Confidence
										{
											ConfidenceSum = confidence * voxelCount,
											ConfidenceSquaredSum = confidence * voxelCount * (confidence * voxelCount),
											Count = voxelCount,
											Tags = tags
										};

										// The mask goes into the block of its first plane; stored
										// z is relative to the crop because the blocks are indexed
										// from zero.
										blocks[0, 0, info.Bounds.Z1].Objects.Add(mask);
									}
								}
							}

							if (monitor.IsCanceled)
							{
								return OperationResult.Canceled();
							}

							// The merger combines touching masks using the Confidence aggregate
							// and validator configured in RunBase.
							m_objectMerger.MergeBlocks(blocks, new ImageAbstraction.SubProgressMonitor(monitor, 1));

							if (monitor.IsCanceled)
							{
								return OperationResult.Canceled();
							}

							// Publishes the object list held by the first block after merging.
							var publishResult = PublishObjects(m_objectCreator, m_publisher, input, t, blocks[0, 0, 0].Objects, new ImageAbstraction.SubProgressMonitor(monitor, 1));
							monitor.Worked();

							// The map is cleared only after PublishObjects, because
							// StoreConfidenceFeature reads it while publishing and must see only
							// this frame's objects.
							m_objectCreator.ObjectConfidenceMap.Clear();

							if (!publishResult.IsOk)
							{
								return publishResult;
							}
						}
						finally
						{
							// FinishFrame runs even when the frame returns early for cancel or
							// error, which keeps each BeginFrame paired with a FinishFrame.
							m_publisher.FinishFrame(input.OutputObjectStorage, outputFrame, monitor);
						}
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex);
					return OperationResult.Error("Failed to create objects.", ex);
				}
				finally
				{
					if (featureWasImported && confidenceFeature is ICustomFeatureDescriptor<IFeature> customDescriptor)
					{
						FeatureRegistry.Instance.RemoveCustomFeature(customDescriptor);
					}
				}
			}

			return OperationResult.Ok();
		}

		/// <summary>
		/// Closes holes, splits each mask into connected components, finalises them into storage
		/// objects, publishes them and, for non-preview runs, stores mean confidence. Work amounts
		/// for the three stages are requested up front.
		/// </summary>
		private OperationResult PublishObjects(ObjectCreator creator, ObjectPublisher publisher, SegmentationInput input, int frame, List<RegionMask3D> masks, IProgressMonitor monitor)
		{
			var workAmountCloseHoles = creator.RequiredWorkAmount(input.WorkingExtent, 0);
			var workAmountFinalize = creator.RequiredWorkAmount(input.WorkingExtent, 1);
			var workAmountPublish = publisher.RequiredWorkAmount(input.WorkingExtent, 2);

			monitor.BeginTask(workAmountCloseHoles + workAmountFinalize + workAmountPublish);

			// An empty frame still completes the monitor and counts as success.
			if (masks.Count == 0)
			{
				monitor.Done();
				return OperationResult.Ok();
			}

			var result = creator.CloseHoles(masks, out masks, new SubProgressMonitor(monitor, workAmountCloseHoles));

			if (!result.IsOk)
			{
				return result;
			}

			// The split runs in parallel and honours the monitor token; each component copies its
			// parent's Confidence tag, so confidence reaches Finalize unchanged.
			var processedCandidates = masks.AsParallel().WithCancellation(monitor.Token).SelectMany((mask) =>
			{
				// The connectivity flag passed here is true for any setting other than Face.
				var connectedMasks = RegionMaskOperations3D.ExtractConnectedComponents(mask, m_settings.Connectivity != ConnectivityType.Face, monitor.Token);
				foreach (var r in connectedMasks)
				{
					r.Tag = mask.Tag;
				}
				
				return connectedMasks;
			}).ToList();

			result += creator.Finalize(input, frame, processedCandidates, out var objects, new SubProgressMonitor(monitor, workAmountFinalize));
			if (!result.IsOk)
			{
				return result;
			}

			// m_previewLayers is assigned only in GetPreview, and only its first layer is cleared
			// before the new objects are published.
			if (input.CalculatePreview)
			{
				input.PreviewResult.ClearLayers(new [] { m_previewLayers[0].Id });
			}

			result += publisher.Process(objects, new List<StorageObject>(0), input.OutputObjectStorage, new SubProgressMonitor(monitor, workAmountPublish));
			if (!result.IsOk)
			{
				return result;
			}

			// Confidence is written only for real runs with StoreConfidenceFeature enabled, and
			// the descriptor is resolved before the values are written.
			if(!input.CalculatePreview && m_settings.StoreConfidenceFeature)
			{
				result += GetConfidenceFeature();
				if (!result.IsOk)
				{
					return result;
				}

				StoreConfidenceFeature(input, objects);
			}

			return result;
		}

		/// <summary>
		/// Registers the confidence feature on the output document and writes each object's mean
		/// confidence, computed as ConfidenceSum divided by Count. Objects with no map entry or
		/// with a count of zero get no value.
		/// </summary>
		private void StoreConfidenceFeature(SegmentationInput input, List<StorageObject> objects)
		{
			if (m_confidenceFeature == null)
			{
				return;
			}

			ObjectStorage storage = input.OutputObjectStorage;
			using var commands = calnera.analysis.AnalysisCore.Site.GetObjectStoreFactory(storage.Document, true).CreateCommands();

			calnera.analysis.AnalysisCore.Site.AddStoredFeature(storage.Document, m_confidenceFeature as StoredFeatureDescriptor, true);

			var helper = new StoredFeatureHelper(commands, m_confidenceFeature.Id);
			foreach (var obj in objects)
			{
				if (m_objectCreator.ObjectConfidenceMap.TryGetValue(obj, out Confidence info) && info.Count > 0)
				{
					helper.SetFeatureValueDouble(0, obj.Id, info.ConfidenceSum / info.Count);
				}
			}
		}

		/// <summary>
		/// Resolves the confidence feature id, creating the feature when it is not registered; an
		/// id that belongs to a registered feature of another kind is rejected with an error.
		/// </summary>
		private OperationResult GetConfidenceFeature()
		{
			if (string.IsNullOrEmpty(m_settings.ConfidenceFeatureId))
			{
				// try to find this with the name and use id if available
				var meanConfidenceFeature = FeatureRegistry.Instance.Features.FirstOrDefault(x => x.Name == "Mean Confidence");
				// A registered feature named "Mean Confidence" supplies the id; otherwise the
				// fixed docker mean-confidence id is used. Either way the id is saved into the
				// settings for later runs.
				m_settings.ConfidenceFeatureId = meanConfidenceFeature?.Id ?? "calnera.analysis.features.docker.mean-confidence";
			}

			var feature = FeatureRegistry.Instance.GetFeatureDescriptor(m_settings.ConfidenceFeatureId);
			if (feature == null)
			{
				feature = ConfidenceFeature.CreateFeature(m_settings.ConfidenceFeatureId);
			}
			else if (!ConfidenceFeature.IsConfidenceFeature(feature))
			{
				return OperationResult.Error($"A Feature with the id '{m_settings.ConfidenceFeatureId}' exists but is not a confidence feature.");
			}

			m_confidenceFeature = feature;
			return OperationResult.Ok();
		}

		/// <summary>
		/// Checks the model registry, the selected model and its image, builds the merger and
		/// creator, then runs export, docker inference and merge/publish in that order. The
		/// monitor's single unit is split into 0.2 for export, 0.5 for inference and 0.2 for
		/// merging.
		/// </summary>
		private OperationResult RunBase(SegmentationInput input, IProgressMonitor monitor)
		{
			if(!m_aiModelSupport.IsInitialized)
			{
				return OperationResult.Error("Instance segmentation failed! AI model registry is not initialized.");
			}

			var modelId = m_settings.ModelId;
			if(!modelId.HasValue)
			{
				return OperationResult.Error("Instance segmentation failed! No model is selected.");
			}

			var model = m_aiModelSupport.GetLocalModelVersion(modelId.Value);
			if(model?.IsImageAvailable != true)
			{
				return OperationResult.Error("Instance segmentation failed! AI model is missing.");
			}

			var timer = Stopwatch.StartNew();

			// general segmentation setup

			m_segmentationRequest = new SegmentationRequest
			{
				Input = input
			};

			// The overlap ratios are passed to the calculator unchanged; merging combines
			// confidence tags through AggregateConfidence.
			m_objectMerger = new TouchingObjectMerger
			{
				TouchingCalculator = new OneWaySplitMajorityIntersectionBasedOverlapCalculator
				{
					RatioForLargerObject = 0.35,
					RatioForSmallerObject = 0.95
				},
				AggregateFunction = Confidence.AggregateConfidence,
				Validator = new ConfidenceMergingValidator(),
			};

			// Each class key maps to an object tag named by its ClassTagMap value in the output
			// storage's scope; a null ClassTagMap makes ToDictionary throw.
			m_objectCreator = new ConfidenceAwareSegmentObjectCreator()
			{
				ClassObjectTagMap = ClassTagMap.ToDictionary(tag => tag.Key, tag => new calnera.objectstore.ObjectTag
				{
					Name = tag.Value,
					ScopeID = input.OutputObjectStorage.ScopeID
				}),
				AllowHoles = m_settings.AllowHoles
			};

			// We could also create documents in %temp% but we have assigned some internal roles to documents already, so this is more consistent.
			var imageName = Path.GetFileNameWithoutExtension(input.InputVoxelStorage.Document.FilePath);
			var imagesFolder = calnera.analysis.AnalysisCore.Site.GetNewDocumentDirectory(input.InputVoxelStorage.Document) + "\\";
			var imageFileName = m_aiModelPreferences.IntermediateFileFormat == IntermediateFileFormat.CZI ? "czi" : "sis";
			// For example, an input named sample.czi in SIS mode gives sample_intermediate.sis and
			// sample_result.objects in the document directory.
			var voxelDataFileName = Path.Combine(imagesFolder, $"{imageName}_intermediate.{imageFileName}");
			var objectFileName = Path.Combine(imagesFolder, $"{imageName}_result.objects");

			try
			{
				// If there is an outdated object store it should be overwritten, this is necessary for merging and publishing.
				File.Delete(objectFileName);
			}
			catch (Exception e)
			{
				Log.Error("Deleting object store before running failed", e);
			}

			IObjectStoreFactory? factory = null;

			try
			{
				monitor.BeginTask(1);

				// Export SSLM from the voxel storage to CZI 
				if (m_aiModelPreferences.IntermediateFileFormat == IntermediateFileFormat.CZI)
				{
					var exportTimer = Stopwatch.StartNew();

					Log.Info("Creating intermediate CZI data...");
					CreateIntermediateCZI(input, voxelDataFileName, new ImageAbstraction.SubProgressMonitor(monitor, 0.2));

					exportTimer.Stop();
					Log.Info($"Export CZI time: {exportTimer.Elapsed}");
				}
				else // Create a new SLIM and store SSLM in it.
				{
					Log.Info("Creating intermediate SIS data...");
					// In SIS mode the pixels are copied through a locked document, which is saved
					// again and released before the container reads it.
					var document = CreateIntermediateDocument(input.WorkingExtent, voxelDataFileName, out var doclock);

					if (document == null)
					{
						return OperationResult.Error($"Could not create intermediate data!");
					}

					var exportTimer = Stopwatch.StartNew();

					WriteInferenceData(input, document, new ImageAbstraction.SubProgressMonitor(monitor, 0.2));
					document.Save(null);
					doclock.Release();

					exportTimer.Stop();
					Log.Info($"Read and copy time: {exportTimer.Elapsed}");
				}

				OperationResult result;

				try
				{
					var dockerTimer = Stopwatch.StartNew();

					// The async run is waited on synchronously; cancels and errors are returned
					// as-is, and their timing is not logged.
					result = RunDockerImageAsync(modelId.Value, voxelDataFileName, objectFileName, imagesFolder, new ImageAbstraction.SubProgressMonitor(monitor, 0.5)).Result;

					if (result.IsError || result.IsCanceled)
					{
						return result;
					}

					dockerTimer.Stop();
					Log.Info($"Docker inference time: {dockerTimer.Elapsed}");
				}
				catch (AggregateException agg)
				{
					// RunDockerImageAsync turns most failures into results, so only exceptions
					// that escape it end up in these handlers.
					if (agg.InnerException is TaskCanceledException)
					{
						return OperationResult.Canceled();
					}
					else
					{
						Log.Error(agg);
						return OperationResult.Error($"Segmentation failed! {agg.Message}");
					}
				}
				catch (Exception e)
				{
					Log.Error(e);
					return OperationResult.Error($"Segmentation failed! Unexpected error: {e.Message}");
				}

				// Read objects
				var mergeTimer = Stopwatch.StartNew();

				// The result store written by the container is opened as SQLite and closed in the
				// finally block.
				factory = ObjectStoreFactory.FromSQLiteFile(objectFileName);

				Log.Info($"Merge and publishing the results...");
				// Because result is Ok at this point, the outcome of this step decides the run's
				// final status.
				result += MergeAndPublishObjects(input, input.WorkingExtent, factory, new ImageAbstraction.SubProgressMonitor(monitor, 0.2));

				if (result.IsError || result.IsCanceled)
				{
					return result;
				}

				mergeTimer.Stop();
				Log.Info($"Merge and publish time: {mergeTimer.Elapsed}");
			}
			finally
			{
				// Cleanup runs on every path: the store is closed before its file is deleted, and
				// each delete failure is only logged.
				if (factory != null)
				{
					try
					{
						factory.Close(false, null);
					}
					catch (Exception e)
					{
						Log.Error("Closing object store failed", e);
					}

					factory.Dispose();
				}

				// Cleanup the intermediate data and object files
				Log.Info($"Cleaning up the internediate data...");
				// A CZI file is a plain file, while a SIS intermediate is a document and is
				// deleted through the document handler.
				if (m_aiModelPreferences.IntermediateFileFormat == IntermediateFileFormat.CZI)
				{
					try
					{
						File.Delete(voxelDataFileName);
					}
					catch (Exception e)
					{
						Log.Error("Deleting intermediate file " + voxelDataFileName + " failed", e);
					}
				}
				else if (!calnera.Browser.DocumentHandler.DeleteDocument(voxelDataFileName))
				{
					Log.Error("Deleting intermediate document " + voxelDataFileName + " failed");
				}

				try
				{
					File.Delete(objectFileName);
				}
				catch (Exception e)
				{
					Log.Error("Deleting object store failed", e);
				}
			}

			Log.Info($"Instance seg finished successfully.");
			return OperationResult.Ok();
		}

		/// <summary>
		/// Publishes the final objects to object storage; confidence can be stored because
		/// CalculatePreview is expected to be false here.
		/// </summary>
		public OperationResult RunCore(SegmentationInput objectCreatorInput, IProgressMonitor monitor)
		{
			m_publisher = new calnera.analysis.segmentation.publishers.ObjectStoragePublisher();
			return RunBase(objectCreatorInput, monitor);
		}

		/// <summary>
		/// Runs the same pipeline but publishes through the caller's publisher and clears the first
		/// preview layer before publishing.
		/// </summary>
		public OperationResult GetPreview(SegmentationInput input, ObjectPublisher publisher, calnera.analysis.preview.PreviewLayerDescription[] previewLayers, IProgressMonitor monitor)
		{
			m_publisher = publisher;
			m_previewLayers = previewLayers;

			var result = RunBase(input, new ImageAbstraction.SubProgressMonitor(monitor, 1.0, ImageAbstraction.SubProgressMonitorStyles.None /* OverAllTasks | IgnoreEmptyTasks: no such styles in 032 */));
			// Cancels are returned without logging; other failures are logged and still returned
			// to the caller.
			if (!result.IsOk && !result.IsCanceled)
			{
				Log.Error($"Unable to create preview: {result.Message}");
			}

			return result;
		}
	}
}
