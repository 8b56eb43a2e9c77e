/*
 * Implements the analysis core's host site on top of the browser application. It casts abstract
 * documents to the browser Document type and forwards work to browser commands, document events,
 * the document handler and object stores; the direct casts throw for documents of any other type.
 * Commands it runs are returned inside CommandWrapper, so that the revert methods can unwrap them
 * later. It also keeps per-document scope-removal listeners and builds paired usage-log entries.
 * It chooses directories for new documents, opens documents with retries, and describes the
 * selectable behavior options.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using calnera.analysis.core;
using calnera.analysis.preferences;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.util;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using imagecore.interop;
using IErrorHandler = calnera.ImageAbstraction.IErrorHandler;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.integration
{
    internal class AnalysisSiteImpl : IAnalysisSite
    {
        /// <summary>
        /// Required: the constructor throws when it is null.
        /// </summary>
        readonly Vision.ProductUsage.IProductUsageLog productUsageLog;
        public void ResetBehaviors(IDictionary<string, string> behaviors)
        {
            // The same dictionary is handed to three separate BehaviorSettings classes, so each
            // area gets the same set of behaviors.
            BehaviorSettings.ResetBehaviors(behaviors);
            processing.BehaviorSettings.ResetBehaviors(behaviors);
            objectstore.BehaviorSettings.ResetBehaviors(behaviors);
        }

        /// <summary>
        /// A new list is built on each call. Each entry names a behavior and says which operations
        /// it affects. Each of its options pairs a value with a SerializationContext version name,
        /// stored as Migration.
        /// </summary>
        public IReadOnlyList<BehaviorInfo> GetBehaviors()
        {
            return
            [
                new BehaviorInfo()
                {
                    Name = "HistogramThresholder_ComputeQuantile",
                    Description = "The method used to compute a quantile for the histogram thresholder. Affected operations are Normalization, Threshold Filter, Neurite Tracer, Neuron Tracer, Intensity Threshold Segmenter and Cellpose-base Segmenter.",
                    Options =
                    [
                        new BehaviorOption()
                        {
                            Value = "4.3",
                            Migration = SerializationContext.Version4_4.ToString()
                        }
                    ]
                },
                new BehaviorInfo()
                {
                    Name = "InferenceSessionSettings",
                    Description = "The configuration of ONNX for Deep Learning Reconstruction, Cellpose-base Segmenter and Deep Learning Segmenter.",
                    Options =
                    [
                        new BehaviorOption()
                        {
                           Value = "4.3",
                           Migration = SerializationContext.Version4_4.ToString()
                        },
                        new BehaviorOption()
                        {
                            Value = "4.4",
                            Migration = SerializationContext.Version4_5.ToString()
                        }
                    ]
                },
                new BehaviorInfo()
                {
                    Name = "TraceRegionMaskBuilder_GetPoints",
                    Description = "The method used to convert traces to segments. Convert Traces to Segments operation and all operations using features are affected.",
                    Options =
                    [
                        new BehaviorOption()
                        {
                            Value = "4.5",
                            Migration = SerializationContext.Version4_6.ToString()
                        }
                    ]
                },
                new BehaviorInfo()
                {
                    Name = "FeatureProvider_OrientedBoundingBox",
                    Description = "The order in which the 3D Oriented Bounds returns the axes. All operations using features are affected.",
                    Options =
                    [
                        new BehaviorOption()
                        {
                            Value = "4.5",
                            Migration = SerializationContext.Version4_6.ToString()
                        }
                    ]
                },
                new BehaviorInfo()
                {
                    Name = "DistanceMatrixCalculator_CalculateStatistics",
                    Description = "How the Distances operations filters the closest objects.",
                    Options =
                    [
                        new BehaviorOption()
                        {
                            Value = "4.5",
                            Migration = SerializationContext.Version4_6.ToString()
                        }
                    ]
                }
            ];
        }

        /// <summary>
        /// One entry per document, combining all of its listeners into one multicast delegate plus
        /// a registration count. This keeps the document's ScopeRemoving event subscribed only once
        /// per document.
        /// </summary>
        readonly Dictionary<IDocument, ListenerEntry> m_listeners = new Dictionary<IDocument, ListenerEntry>();

        public AnalysisSiteImpl(Vision.ProductUsage.IProductUsageLog productUsageLog)
        {
            this.productUsageLog = productUsageLog ?? throw new ArgumentNullException(nameof(productUsageLog));
        }

        public IErrorHandler ErrorHandler
        {
            get { return Browser.ErrorHandler; }
        }

        public IDisposable AcquireDocumentLock(IDocument document, string label)
        {
            // The lock is acquired before it is returned, and disposing the result releases it, so
            // callers can hold it in a using block.
            var result = new AnalysisDocumentLock((Document)document, label);
            result.Acquire();
            return result;
        }

        public void AddStoredFeature(IDocument document, StoredFeatureDescriptor featureDescriptor, bool useAnalysis)
        {
            // Runs the command directly instead of through Browser.ExecuteCommand, and uses the
            // document's default object store factory.
            calnera.objectstore.commands.AddFeatureCommand addFeatureCommand = new AddFeatureCommand((Document)document);
            addFeatureCommand.DbFeature = featureDescriptor.AsDbFeature();
            addFeatureCommand.UseAnalysisStore = useAnalysis;
            addFeatureCommand.execute();
        }

        public void AddStoredFeature(IDocument targetDocument, IObjectStoreFactory targetFactory, StoredFeatureDescriptor featureDescriptor, bool useAnalysis)
        {
            calnera.objectstore.commands.AddFeatureCommand addFeatureCommand =
                new AddFeatureCommand((Document)targetDocument);
            // Unlike the overload above, this one points the command at the given factory; every
            // property is set before execute.
            addFeatureCommand.SetFactory(targetFactory);
            addFeatureCommand.UseAnalysisStore = useAnalysis;
            addFeatureCommand.DbFeature = featureDescriptor.AsDbFeature();
            addFeatureCommand.execute();
        }

        public IImage5D AddScope(IDocument document, string name, PixelBounds bounds, PixelType pixelType, out IAnalysisCommand command)
        {
            var descr = new ScopeDescription();
            // The scope id is made unique within the document's image stack, based on the
            // requested name.
            descr.Id = ((Document)document).TryGetImageStack().CreateUniqueScopeID(name);
            descr.Name = name;
            descr.Channels = bounds.SizeC;
            descr.Frames = bounds.SizeT;
            descr.Planes = bounds.SizeZ;
            descr.Bounds = bounds.Bounds2D;
            descr.PixelType = pixelType;
            // The command fills this reference when it executes; the new scope's id is then used
            // to look up the created image in the document's container.
            ScopeBasePtrReference outRef = new ScopeBasePtrReference();
            AddScopeCommand addScopeCommand = new AddScopeCommand((Document)document, outRef, descr);
            // Failure throws, so the out command is assigned only when the scope was created.
            if (!Browser.ExecuteCommand(addScopeCommand))
            {
                throw new InvalidOperationException("Creating scope failed.");
            }
            command = new CommandWrapper(addScopeCommand);
            return document.ImageContainer.GetImage(outRef.Scope.Id);
        }

        public void AddScopeRemovingListener(IDocument document, Action<IImage5D> listener)
        {
            // A second or later registration for a document only extends the delegate and the
            // count; only the first subscribes to the event.
            if (m_listeners.TryGetValue(document, out ListenerEntry? entry))
            {
                entry.Action += listener;
                // The count tracks registrations, not distinct delegates: the same delegate added
                // twice is invoked twice and needs two removals.
                ++entry.Count;
                return;
            }

            m_listeners[document] = new ListenerEntry { Action = listener, Count = 1 };

            ((Document)document).ScopeRemoving += OnScopeRemoving;
        }

        public void BeginObjectUpdate(IDocument document, bool useAnalysis)
        {
            ((Document)document).BeginObjectUpdate(useAnalysis);
        }

        public IAnalysisCommand CreateAndExecuteCommand(OperationAdapter operationAdapter)
        {
            // Wrapping lets RevertCommand recover the inner browser command later.
            return new CommandWrapper(OperationCommandImpl.CreateAndExecute(operationAdapter));
        }

        public IDocument CreateDocument(string filename, StackDescription stackDescr)
        {
            return Browser.DocumentHandler.createDocument(filename, stackDescr);
        }

        public IDocument CreateTemporaryDocument(StackDescription stackDescr)
        {
            return Browser.DocumentHandler.createTemporaryDocument(stackDescr);
        }

        public IUsageLogEntry CreateUsageLogEntry(OperationDescriptor operation)
        {
            // Two entries are built. The inner one records a use_module event carrying a module id
            // mapped from the operation identifier. The outer one records the panel run. They are
            // returned together as one entry.
            var innerUsageLogEntry = new Vision.ProductUsage.UsageLogEntry(productUsageLog)
            {
                ComponentId = operation.Identifier,
                EventName = "use_module",
                EventSource = "analysis_pipeline"
            };
            innerUsageLogEntry.AddData(new Dictionary<string, string>() { { "id", OperationIdModuleMapping.GetModuleId(operation.Identifier) } });

            var usageLogEntry = new Vision.ProductUsage.UsageLogEntry(productUsageLog)
            {
                ComponentId = operation.Identifier,
                EventName = "analysisPanel_operation_run",
                EventSource = "analysis_pipeline"
            };

            return new AnalysisUsageLogEntry(usageLogEntry, innerUsageLogEntry);
        }

        public IAnalysisCommand CreateVoxelResult(VoxelStorage inputStorage, VoxelStorage outputStorage, bool outputIsNewFile, IProgressMonitor monitor)
        {
            var voxelResultCommand = new VoxelStorageResultCommand(inputStorage, outputStorage, outputIsNewFile, monitor);
            // The command runs on the output storage's document. On failure, an execution error
            // message is rethrown as an exception; without a message the method returns null, so
            // callers must handle null.
            if (!((Document)outputStorage.Document).executeCommand(voxelResultCommand))
            {
                if (voxelResultCommand.ExecutionError is not null)
                {
                    throw new Exception(voxelResultCommand.ExecutionError);
                }
                return null;
            }
            return new CommandWrapper(voxelResultCommand);
        }

        public void EndObjectUpdate(IDocument document, bool useAnalysis)
        {
            ((Document)document).EndObjectUpdate(useAnalysis);
        }

        public IObjectStoreFactory GetObjectStoreFactory(IDocument document, bool useAnalysis)
        {
            return ((Document)document).GetObjectStoreFactory(useAnalysis);
        }

        public IDocument GetDocumentForFile(string document, bool readOnly)
        {
            return Browser.DocumentHandler.getDocumentForFile(document, readOnly);
        }

        public string GetNewDocumentDirectory(IDocument sourceDocument)
        {
            AnalysisPreferences preferences = AnalysisPreferences.Get();

            // TemporaryDirectory gives the system temp path, and Custom gives the configured path
            // unchanged. Any value not listed falls through to the working path below.
            switch (preferences.DocumentFolder)
            {
                case DocumentFolders.TemporaryDirectory:
                    return Path.GetTempPath();
                case DocumentFolders.SourceDocument:
                    // With no source document the working path is used. For a null FilePath or a
                    // root path, Path.GetDirectoryName yields null, which is returned as is.
                    return sourceDocument is null
                        ? Browser.LocationService.WorkingPath
                        : Path.GetDirectoryName(sourceDocument.FilePath);
                case DocumentFolders.Custom:
                    return preferences.CustomPath;
            }

            return Browser.LocationService.WorkingPath;
        }

        public IAnalysisCommand InsertChannels(IDocument document, IImage5D image, int channelOffset, int insertCount)
        {
            InsertChannelsCommand insertChannelsCommand = new InsertChannelsCommand((Document)document, image, channelOffset, insertCount);
            // Like AddScope, a failed command throws instead of returning a wrapper.
            if (!Browser.ExecuteCommand(insertChannelsCommand))
            {
                throw new InvalidOperationException("Creating channels failed.");
            }
            return new CommandWrapper(insertChannelsCommand);
        }

        public bool IsDocumentOpen(string filename)
        {
            return Browser.DocumentHandler.isDocumentOpen(filename);
        }

        public void RaiseChannelSettingsChanged(IDocument document, IImage5D image, int sourceChannelIndex)
        {
            ((Document)document).fireChannelNameChanged(image, sourceChannelIndex);
            ((Document)document).fireColorSettingsChanged(image, sourceChannelIndex, calnera.browser.ColorSettingsEventArgs.ChangedSettings.All, true);
        }

        public void RaiseObjectsAdded(IDocument document, long[] objectIds, bool useAnalysis)
        {
            ((Document)document).RaiseObjectChanged(new calnera.browser.ObjectEventArgs(calnera.browser.ObjectChangeType.Added, objectIds, useAnalysis));
        }

        public void RaiseObjectsAdded(IDocument document, long[] objectIds, bool useAnalysis, int t)
        {
            ((Document)document).RaiseObjectChanged(new calnera.browser.ObjectEventArgs(calnera.browser.ObjectChangeType.Added, objectIds, useAnalysis, t));
        }

        public void RaiseObjectsChanged(IDocument document, long[] objectIds, bool useAnalysis)
        {
            ((Document)document).RaiseObjectChanged(new calnera.browser.ObjectEventArgs(calnera.browser.ObjectChangeType.Changed, objectIds, useAnalysis));
        }

        public void RaiseObjectsDeleted(IDocument document, long[] objectIds, bool useAnalysis)
        {
            ((Document)document).RaiseObjectChanged(new calnera.browser.ObjectEventArgs(calnera.browser.ObjectChangeType.Removed, objectIds, useAnalysis));
        }

        public void RaiseObjectsReset(IDocument document, bool useAnalysis)
        {
            ((Document)document).RaiseObjectChanged(calnera.browser.ObjectEventArgs.Reset(useAnalysis));
        }

        public void RaiseObjectStyleRuleChanged(IDocument document, bool useAnalysis)
        {
            ((Document)document).RaiseObjectStyleRuleChanged(calnera.browser.ObjectStyleRuleArgs.Reset(useAnalysis));
        }

        public void RaiseObjectsTagsChanged(IDocument document, long[] objectIds, bool useAnalysis)
        {
            ((Document)document).RaiseObjectChanged(new calnera.browser.ObjectEventArgs(calnera.browser.ObjectModification.TAGS, objectIds, useAnalysis));
        }

        public void RaiseRegionModified(IDocument document, IImage5D image, int t, int z, Rectangle region)
        {
            ((Document)document).fireRegionModified(image, t, z, region);
        }

        public void RaiseAggregationStoreChanged(IDocument document, long runId, long regionId)
        {
            ((Document)document).RaiseAggregationStoreChanged(new AggregationStoreEventArgs()
            {
                RunId = runId,
                RegionId = regionId
            });
        }

        public void ReleaseTemporaryDocument(IDocument document)
        {
            Browser.DocumentHandler.releaseTemporaryDocument((Document)document);
        }

        public void RemoveScopeRemovingListener(IDocument document, Action<IImage5D> listener)
        {
            // An unknown document is ignored. When the count reaches zero, the entry is removed
            // and the event unsubscribed, so a later add starts fresh.
            if (m_listeners.TryGetValue(document, out ListenerEntry? entry))
            {
                entry.Action -= listener;
                --entry.Count;
                if (entry.Count == 0)
                {
                    m_listeners.Remove(document);
                    ((Document)document).ScopeRemoving -= OnScopeRemoving;
                }
            }
        }

        public bool RevertCommand(IErrorHandler errorHandler, OperationAdapter operationAdapter, IAnalysisCommand command, bool allowCancel)
        {
            // A command that is not a CommandWrapper unwraps to null and is passed on as null.
            var inner = (command as CommandWrapper)?.Command;
            return OperationCommandImpl.Revert(errorHandler, operationAdapter, inner, allowCancel);
        }

        public bool RevertCommand(IErrorHandler errorHandler, IDocument document, IAnalysisCommand undoCommand, bool allowCancel)
        {
            var inner = (undoCommand as CommandWrapper)?.Command;
            return CommandUtil.Revert(errorHandler, (Document)document, inner, allowCancel);
        }

        public void SaveDocument(IDocument document)
        {
            var doc = (Document)document;
            // The save command comes from the browser's command factory and runs on the document
            // itself.
            var command = Browser.CommandFactory.getSaveFileCommand(doc);
            doc.executeCommand(command);
        }

        public IAnalysisCommand StoreObjects(IDocument document, long[] addedObjectIds, StyleRule[] addedStyleRules)
        {
            var command = new StoreObjectCommand((Document)document);
            command.SetObjectIds(addedObjectIds);
            command.SetStyleRules(addedStyleRules);
            Browser.ExecuteCommand(command);
            return new CommandWrapper(command);
        }

        public IDocument TryOpenDocument(string path, bool openDocumentReadOnly)
        {
            var log = LogManager.GetLogger(typeof(AnalysisPipelineJob));
            var openStatus = SisOpenResult.OK;
            var preferences = AnalysisPreferences.Get();

            // Retry count plus one initial attempt, and never fewer than one: a count of 2 gives 3
            // attempts, and a count of -5 gives 1.
            var numTries = Math.Max(preferences.OpenErrorRetryCount + 1, 1);

            for (int curTry = 0; curTry < numTries; curTry++)
            {
                if (curTry != 0)
                {
                    // The interval preference is in seconds. The sleep blocks the calling thread
                    // and happens before each retry, never before the first attempt.
                    Thread.Sleep(preferences.OpenErrorRetryInterval * 1000);
                }

                // openStatus is passed by reference and overwritten by each call, so the final
                // warning reports the last status.
                var document = Browser.DocumentHandler.GetDocumentForFile(path, openDocumentReadOnly, ref openStatus, new NullProgressMonitor());

                switch (openStatus.Status)
                {
                    // A missing license ends the loop at once, without retries.
                    case SisOpenResult.OpenStatus.NO_LICENSE:
                        return null;

                    case SisOpenResult.OpenStatus.OK:
                    case SisOpenResult.OpenStatus.TEMPORARY:
                        return document;

                    case SisOpenResult.OpenStatus.ERROR:
                        // A file that no longer exists returns null at once instead of retrying.
                        if (!new FileInfo(path).Exists)
                            return null;

                        //file access lock :  get rw to renew lock and fails  => renew by closing read only connection.
                        if (openStatus.ErrorCode == 10100 && openDocumentReadOnly == true)
                        {
                            // For error 10100 on a read-only open, the document is opened
                            // read-write and a document lock is acquired and released. It is then
                            // reopened in the requested mode; success returns at once, and
                            // anything else falls through to the next attempt.
                            document = Browser.DocumentHandler.GetDocumentForFile(path, false, ref openStatus, new NullProgressMonitor());
                            if (openStatus.Status == SisOpenResult.OpenStatus.OK)
                            {
                                DocumentLock documentLock = new(document);
                                documentLock.Acquire(); documentLock.Release();
                                document = Browser.DocumentHandler.GetDocumentForFile(path, openDocumentReadOnly, ref openStatus, new NullProgressMonitor());
                                if (openStatus.Status == SisOpenResult.OpenStatus.OK)
                                    return document;
                            }
                        }
                        // Other error codes, and statuses not listed in the switch, move on to the
                        // next attempt.
                        break;
                }
            }

            // Reached only after every attempt has failed; numTries - 1 is reported as the retry
            // count.
            log.Warn($"Could not open '{path}'. Retry count of {numTries - 1} exceeded. Last error: '{openStatus.Message}' Details: '{openStatus.Details}'");
            return null;
        }

        public string GetProductName()
        {
            return Browser.Product.GetApplicationName();
        }

        public long GetAvailableMemory()
        {
            MemoryInfo info = MemoryInfo.Get();
            // Half of the smaller of total physical memory and available virtual memory; for
            // example, 16 GiB physical and 8 GiB available virtual give 4 GiB.
            var availableMemory = (long)(Math.Min(info.TotalPhysicalMemory, info.AvailableVirtualMemory) * 0.5);
            return availableMemory;
        }

        private void OnScopeRemoving(object sender, ScopeEventArgs e)
        {
            // A sender that is not an IDocument, or that has no entry, is ignored; otherwise the
            // combined delegate receives the image being removed.
            IDocument? document = sender as IDocument;

            if (document is not null && m_listeners.TryGetValue(document, out ListenerEntry? entry))
            {
                entry.Action(e.Image);
            }
        }

        /// <summary>
        /// A labelled document lock that releases on Dispose; AcquireDocumentLock acquires it, not
        /// the constructor.
        /// </summary>
        private class AnalysisDocumentLock : DocumentLock, IDisposable
        {
            public AnalysisDocumentLock(Document document, string label) : base(document)
            {
                Label = label;
            }

            public void Dispose()
            {
                Release();
            }
        }

        /// <summary>
        /// Kept as a class so that the += and -= in the listener methods update the stored entry in
        /// place through the dictionary's reference.
        /// </summary>
        private class ListenerEntry
        {
            public Action<IImage5D> Action;
            public int Count;
        }
    }
}
