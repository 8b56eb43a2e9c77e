/*
 * Finds the channel and object-tag identifiers that reach a pipeline input port, and creates the
 * voxel and object storages that analysis steps read from or write to. Every lookup starts from
 * the pipeline's FindCompatibleOutputs for the port, passing false for channel queries and true
 * for most object-tag queries, then reads each output port's Extent. Creation methods build an
 * Extent or a VoxelStorageCreateParams and construct a concrete storage. CreateSourceVoxelStorage
 * and CreateVoxelStorage go through InternalCreateVoxelStorage, which closes a storage whose
 * opening fails. CreateVoxelStorage uses the filename and format helpers to pick a unique output
 * path next to the source document.
 */
using calnera.ImageAbstraction;
using System.Collections.Concurrent;
using System.Linq;
using calnera.analysis.intern;
using calnera.analysis.runner;

namespace calnera.analysis.core
{
    /// <summary>
    /// Has no instance state: every member is static, apart from the nested grouping types.
    /// </summary>
    public class StorageFactory
    {
        /// <summary>
        /// File extensions returned by DetermineSupportedImageFormats, in preference order;
        /// CreateUniqueVoxelStorageFilename uses the first one it returns.
        /// </summary>
        public const string SIS_FILE_FORMAT = "sis";
        public const string CZI_FILE_FORMAT = "czi";

        /// <summary>
        /// Returns one entry per reference, in reference order, matched by Id against all channels
        /// of the compatible outputs. Null references and Ids with no match give null, and if
        /// several channels share an Id the first wins. For example, references [A, null, X] where
        /// no channel has X's Id give [channelA, null, null]. The Select is lazy and runs when the
        /// caller enumerates, but it runs against the snapshot taken below.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<ChannelIdentifier> GetChannelIdentifiers(InputPort inputPort, System.Collections.Generic.IEnumerable<InputId> references) {
            if (inputPort == null || references == null) {
                return System.Array.Empty<ChannelIdentifier>();
            }

            // Materialised once so the pipeline query is not rerun for every reference.
            var allChannels = InternalFindAllChannels(inputPort).ToArray();

            return references.Select(r => r != null ? allChannels.FirstOrDefault(c => c.Id == r.Id) : null);
        }

        /// <summary>
        /// Returns the first channel whose Id equals the reference's Id, or null if none matches.
        /// </summary>
        public static ChannelIdentifier GetChannelIdentifier(InputPort inputPort, InputId reference) {
            if (inputPort == null || reference == null) {
                return null;
            }

            return InternalFindAllChannels(inputPort).FirstOrDefault(x => x.Id == reference.Id);
        }

        /// <summary>
        /// Works like GetChannelIdentifiers, but over object tags, which come from the compatible
        /// outputs queried with true.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<ObjectTagIdentifier> GetObjectTagIdentifiers(InputPort inputPort, System.Collections.Generic.IEnumerable<InputId> references) {
            if (inputPort == null || references == null) {
                return System.Array.Empty<ObjectTagIdentifier>();
            }

            var allTags = InternalFindAllObjectTags(inputPort).ToArray();

            return references.Select(r => r != null ? allTags.FirstOrDefault(c => c.Id == r.Id) : null);
        }

        /// <summary>
        /// Returns the first object tag whose Id equals the reference's Id, or null if none
        /// matches.
        /// </summary>
        public static ObjectTagIdentifier GetObjectTagIdentifier(InputPort inputPort, InputId reference) {
            if (inputPort == null || reference == null) {
                return null;
            }

            return InternalFindAllObjectTags(inputPort).FirstOrDefault(x => x.Id == reference.Id);
        }

        /// <summary>
        /// Keeps one channel per OriginalId across the operation groups, taken in group order. A
        /// later channel with an OriginalId seen before replaces the earlier one at the same
        /// position, so the list order follows first appearance and each value is the last one
        /// seen. Example: op1 [a(orig 1), b(orig 2)] then op2 [c(orig 1)] gives [c, b]. Channels
        /// with a null OriginalId are dropped, and a null port gives an empty list.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<ChannelIdentifier> FindLatestChannels(InputPort inputPort) {
            var result = new System.Collections.Generic.List<ChannelIdentifier>();
            // Serves only as a membership test: Add returns false for an OriginalId already taken.
            var oIds = new System.Collections.Generic.SortedSet<string>();

            foreach (var operation in FindOperationChannels(inputPort)) {
                foreach (var channel in operation) {
                    string oId = channel.OriginalId;
                    if (oId == null) {
                        continue;
                    }

                    if (oIds.Add(oId)) {
                        result.Add(channel);
                    } else {
                        // Always finds an index, because each id is added to oIds and result
                        // together, so every id in the set has exactly one entry in the list.
                        int index = result.FindIndex(x => x.OriginalId == oId);
                        result[index] = channel;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A lazy iterator over outputs queried with false that carry object tags. Only the first
        /// tag of each port is examined, and it is yielded when any of its object types is one the
        /// input port supports. A null port yields nothing.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<ObjectTagIdentifier> FindPrimaryObjectTags(InputPort inputPort) {
            if (inputPort == null) {
                yield break;
            }

            foreach (var port in inputPort.Owner.Pipeline.FindCompatibleOutputs(inputPort, false).Where(port => port.Extent?.ObjectTags != null && port.Extent.ObjectTags.Any())) {
                var tag = port.Extent.ObjectTags.First();
                if (tag.ObjectTypes.Any(type => inputPort.SupportedObjectTypes.Contains(type))) {
                    yield return tag;
                }
            }
        }


        /// <summary>
        /// Uses the same latest-wins rule as FindLatestChannels, applied to object tags.
        /// FindOperationObjectTags has already filtered these by the port's supported object types.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<ObjectTagIdentifier> FindLatestObjectTags(InputPort inputPort) {
            var result = new System.Collections.Generic.List<ObjectTagIdentifier>();
            var oIds = new System.Collections.Generic.SortedSet<string>();

            foreach (var operation in FindOperationObjectTags(inputPort)) {
                foreach (var tag in operation) {
                    string oId = tag.OriginalId;
                    if (oId == null) {
                        continue;
                    }

                    if (oIds.Add(oId)) {
                        result.Add(tag);
                    } else {
                        int index = result.FindIndex(x => x.OriginalId == oId);
                        result[index] = tag;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Flattens the channels of every compatible output into one sequence. Duplicates across
        /// ports are kept. The query is lazy, so the pipeline is searched again on each
        /// enumeration.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<ChannelIdentifier> FindChannels(InputPort inputPort) {
            var pipeline = inputPort?.Owner?.Pipeline;
            if (pipeline == null) {
                return System.Array.Empty<ChannelIdentifier>();
            }
            
            var channels =
                from port in pipeline.FindCompatibleOutputs(inputPort, false)
                where port.Extent?.Channels != null
                    && port.Extent.Channels.Any()
                from channel in port.Extent.Channels
                select channel;

            return channels;
        }

        /// <summary>
        /// Groups the ports that carry channels by their owning operation. Each group is wrapped in
        /// an OperationGrouping that yields the ports' channels when enumerated. LINQ grouping
        /// orders the groups by the first appearance of each operation.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<System.Linq.IGrouping<Operation, ChannelIdentifier>> FindOperationChannels(InputPort inputPort) {
            var pipeline = inputPort?.Owner?.Pipeline;
            if (pipeline == null) {
                return System.Array.Empty<System.Linq.IGrouping<Operation, ChannelIdentifier>>();
            }

            var channels =
                from port in pipeline.FindCompatibleOutputs(inputPort, false)
                where port.Extent?.Channels != null
                    && port.Extent.Channels.Any()
                group port by port.Owner into g
                select OperationGrouping.ForChannelIdentifier(g.Key, g);

            return channels;
        }

        /// <summary>
        /// Flattens object tags from outputs queried with true. A tag is kept only if at least one
        /// of its object types is supported by the input port.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<ObjectTagIdentifier> FindObjectTags(InputPort inputPort) {
            var pipeline = inputPort?.Owner?.Pipeline;
            if (pipeline == null) {
                return System.Array.Empty<ObjectTagIdentifier>();
            }

            var tags =
                from port in pipeline.FindCompatibleOutputs(inputPort, true)
                where port.Extent?.ObjectTags != null
                    && port.Extent.ObjectTags.Any()
                from tag in port.Extent.ObjectTags
                where tag.ObjectTypes.Any(type => inputPort.SupportedObjectTypes.Contains(type))
                select tag;

            return tags;
        }

        /// <summary>
        /// Groups tags rather than ports by their owning operation, using LINQ's own grouping.
        /// Because tags are filtered before grouping, an operation with no supported tag produces
        /// no group.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<System.Linq.IGrouping<Operation, ObjectTagIdentifier>> FindOperationObjectTags(InputPort inputPort) {
            var pipeline = inputPort?.Owner?.Pipeline;
            if (pipeline == null) {
                return System.Array.Empty<System.Linq.IGrouping<Operation, ObjectTagIdentifier>>();
            }

            var tags =
                from port in pipeline.FindCompatibleOutputs(inputPort, true)
                where port.Extent?.ObjectTags != null
                    && port.Extent.ObjectTags.Any()
                from tag in port.Extent.ObjectTags
                where tag.ObjectTypes.Any(type => inputPort.SupportedObjectTypes.Contains(type))
                group tag by port.Owner;

            return tags;
        }

        /// <summary>
        /// Maps each requested Id to the first compatible output port, in query order, whose
        /// channels include that Id. The dictionary keys are the channel objects taken from the
        /// port, not the caller's InputId instances, and Ids that are never matched are absent.
        /// </summary>
        public static System.Collections.Generic.IDictionary<InputId, OutputPort> ResolveChannelOutputPorts(InputPort input, System.Collections.Generic.IEnumerable<InputId> inputIds) {
            var portsForIds = new System.Collections.Generic.Dictionary<InputId, OutputPort>();

            if (input?.Owner?.Pipeline == null || inputIds == null) {
                return portsForIds;
            }

            // speed up for release builds: work on copy of input identifiers and remove them after resolving them...
            var remainingInputIds = new System.Collections.Generic.HashSet<InputId>(inputIds.Where(x => x != null));
            // After null entries are dropped, an empty request returns before the pipeline is
            // queried.
            if (remainingInputIds.Count == 0) {
                return portsForIds;
            }

            foreach (var port in input.Owner.Pipeline.FindCompatibleOutputs(input, false).Where(p => p.Extent?.Channels != null)) {
                // As in the queries above, ports with a null Extent or Channels are skipped
                // here.
                foreach (var channel in port.Extent.Channels) {
                    // Matching compares Id values. A matched Id leaves the set, so a later port
                    // exposing the same Id is not recorded and the first port wins. Several
                    // requested entries with one Id are all removed by a single match.
                    int count = remainingInputIds.RemoveWhere(c => c.Id == channel.Id);
                    if (count > 0) {
                        portsForIds[channel] = port;
                    }
                }
            }

            return portsForIds;
        }

        /// <summary>
        /// Does for object tags what ResolveChannelOutputPorts does for channels, with one
        /// difference: a tag is matched by the HashSet's equality for InputId instead of by
        /// comparing Id values.
        /// </summary>
        public static System.Collections.Generic.IDictionary<InputId, OutputPort> ResolveObjectOutputPorts(InputPort input, System.Collections.Generic.IEnumerable<InputId> inputIds) {
            var portsForIds = new System.Collections.Generic.Dictionary<InputId, OutputPort>();

            if (input?.Owner?.Pipeline == null || inputIds == null) {
                return portsForIds;
            }

            // speed up for release builds: work on copy of input identifiers and remove them after resolving them...
            var remainingInputIds = new System.Collections.Generic.HashSet<InputId>(inputIds.Where(x => x != null));
            if (remainingInputIds.Count == 0) {
                return portsForIds;
            }

            foreach (var port in input.Owner.Pipeline.FindCompatibleOutputs(input, true).Where(p => p.Extent?.ObjectTags != null)) {
                foreach (var tag in port.Extent.ObjectTags) {
                    // Remove succeeds only once per requested identifier, so the first port, in
                    // query order, that exposes it is the one recorded.
                    if (remainingInputIds.Remove(tag)) {
                        portsForIds[tag] = port;
                    }
                }
            }

            return portsForIds;
        }

        /// <summary>
        /// Drops the component and deduplicates by channel, using the channel type's default
        /// equality. For example, [(ch1, c0), (ch1, c1), (ch2, c0)] gives [ch1, ch2]. Null entries
        /// become a single null channel.
        /// </summary>
        public static VoxelStorage GetInputVoxelStorage(InputPort inputPort, System.Collections.Generic.IEnumerable<ChannelIdentifierWithComponent> channels, bool removeOffset = false) {
            var distinct = channels.Select(c => c?.Channel).Distinct().ToArray();
            return new InputVoxelStorage(inputPort, distinct, removeOffset);
        }

        /// <summary>
        /// Passes the channels through as given, without deduplicating them.
        /// </summary>
        public static VoxelStorage GetInputVoxelStorage(InputPort inputPort, System.Collections.Generic.IEnumerable<ChannelIdentifier> channels, bool removeOffset = false) {
            return new InputVoxelStorage(inputPort, channels, removeOffset);
        }

        /// <summary>
        /// Returns the storage of the first output found with true, if it is an ObjectStorage. It
        /// returns null when there is no pipeline or no such output, or when that storage is some
        /// other type.
        /// </summary>
        public static ObjectStorage GetInputObjectStorage(InputPort inputPort) {
            return inputPort.Owner?.Pipeline?.FindCompatibleOutputs(inputPort, true)?.FirstOrDefault()?.Storage as ObjectStorage;
        }

        /// <summary>
        /// Unlike the input overload above, this reads ch.Channel without a null check, so every
        /// entry must be non-null.
        /// </summary>
        public static VoxelStorage GetOrCreatePreviewVoxelStorage(InputPort inputPort, System.Collections.Generic.IEnumerable<ChannelIdentifierWithComponent> channels, bool removeOffset = false) {
            var distinct = channels.Select(ch => ch.Channel).Distinct().ToArray();
            return GetOrCreatePreviewVoxelStorage(inputPort, distinct, removeOffset);
        }

        /// <summary>
        /// Constructs a new PreviewVoxelStorage on every call.
        /// </summary>
        public static VoxelStorage GetOrCreatePreviewVoxelStorage(InputPort inputPort, System.Collections.Generic.IEnumerable<ChannelIdentifier> channels, bool removeOffset = false) {
            return new PreviewVoxelStorage(inputPort, channels, removeOffset);
        }

        /// <summary>
        /// Opens the document of the pipeline's selection operation, using its FilePath as the
        /// document name.
        /// </summary>
        public static VoxelStorage CreateSourceVoxelStorage(InputPort inputPort, string imageSetId, Extent extent) {
            var filePath = Compatibility.GetSelectionOperation(inputPort.Owner.Pipeline).FilePath;
            return CreateSourceVoxelStorage(filePath, imageSetId, extent);
        }

        /// <summary>
        /// Opens the image set read-only. The storage's extent is a clone of the given extent whose
        /// cropped and complete bounds are replaced by those of extent.Original, so reading covers
        /// the original coordinate ranges. All other extent settings come from the clone.
        /// </summary>
        public static VoxelStorage CreateSourceVoxelStorage(string documentName, string imageSetId, Extent extent) {
            var createParams = new VoxelStorageCreateParams() {
                DocumentName = documentName,
                SourceScopeID = imageSetId,
                Mode = VoxelStorageCreateMode.OpenReadonly
            };

            var adapted = extent.Clone();
            var croppedBounds = extent.CroppedBounds;
            // All eight limits (X, Y, T and Z, each with 1 and 2) are copied, then the bounds are
            // written back to the clone.
            croppedBounds.X1 = extent.Original.CroppedBounds.X1;
            croppedBounds.X2 = extent.Original.CroppedBounds.X2;
            croppedBounds.Y1 = extent.Original.CroppedBounds.Y1;
            croppedBounds.Y2 = extent.Original.CroppedBounds.Y2;
            croppedBounds.T1 = extent.Original.CroppedBounds.T1;
            croppedBounds.T2 = extent.Original.CroppedBounds.T2;
            croppedBounds.Z1 = extent.Original.CroppedBounds.Z1;
            croppedBounds.Z2 = extent.Original.CroppedBounds.Z2;
            adapted.CroppedBounds = croppedBounds;

            var completeBounds = extent.CompleteBounds;
            completeBounds.X1 = extent.Original.CompleteBounds.X1;
            completeBounds.X2 = extent.Original.CompleteBounds.X2;
            completeBounds.Y1 = extent.Original.CompleteBounds.Y1;
            completeBounds.Y2 = extent.Original.CompleteBounds.Y2;
            completeBounds.T1 = extent.Original.CompleteBounds.T1;
            completeBounds.T2 = extent.Original.CompleteBounds.T2;
            completeBounds.Z1 = extent.Original.CompleteBounds.Z1;
            completeBounds.Z2 = extent.Original.CompleteBounds.Z2;
            adapted.CompleteBounds = completeBounds;

            // The mode is OpenReadonly, so InternalCreateVoxelStorage builds a
            // SelectionVoxelStorage here.
            var result = InternalCreateVoxelStorage(createParams, adapted);

            try {
                // If UpdateZTCFromImageSet throws, the already opened storage is closed with null
                // handlers and the exception is rethrown. The caller therefore never gets a
                // storage that is only partly set up.
                if (result is SelectionVoxelStorage storage) {
                    storage.UpdateZTCFromImageSet();
                }
            } catch(System.Exception) {
                result.Close(new calnera.ImageAbstraction.NullErrorHandler(), true, false, new calnera.ImageAbstraction.NullProgressMonitor());
                throw;
            }

            return result;
        }

        /// <summary>
        /// Builds an extent covering the whole image and opens a WriteVoxelStorage on the given
        /// document directly, bypassing InternalCreateVoxelStorage. When channels is null, every
        /// channel index is used; for example, SizeC = 3 gives [0, 1, 2].
        /// </summary>
        public static VoxelStorage CreateReadWriteVoxelStorage(calnera.ImageAbstraction.IDocument document, string imageSetId, int[] channels = null) {
            var image = document.ImageContainer.GetImage(imageSetId);
            var bounds = image.Bounds;
            var extent = new Extent() {
                CompleteBounds = new calnera.analysis.core.Bounds4D(bounds.Bounds2D, bounds.Z, bounds.MaxZ, bounds.T, bounds.MaxT),
            };
            // The cropped bounds equal the complete bounds, so the storage spans the full image.
            extent.CroppedBounds = extent.CompleteBounds;
            extent.PixelSize = image.PixelSize;

            extent.Channels = ChannelIdentifierBuilder.FromImageSet(null, image, channels ?? System.Linq.Enumerable.Range(0, bounds.SizeC).ToArray(), true);
            var voxelStorage = new WriteVoxelStorage(extent);
            voxelStorage.Open(document, imageSetId);

            return voxelStorage;
        }

        /// <summary>
        /// The extent may be null; it is passed as-is to RedirectedVoxelStorage.
        /// </summary>
        public static VoxelStorage CreateTemporaryVoxelStorage(string documentName, System.Collections.Generic.IEnumerable<ChannelIdentifier> channels, Extent extent = null) {
            return new RedirectedVoxelStorage(documentName, channels, extent);
        }

        /// <summary>
        /// Chooses the storage type from createParams.Mode, and each branch reads different fields.
        /// NewDocument uses DocumentName, ScopeName and Compression. NewScope uses DocumentName and
        /// ScopeName. OpenForWrite, OpenReadonly and NewChannels use DocumentName and
        /// SourceScopeID. The default case uses DocumentName and Compression. Only NewDocument and
        /// the default case receive metricFactory.
        /// </summary>
        internal static VoxelStorage InternalCreateVoxelStorage(VoxelStorageCreateParams createParams, Extent extent, IReaderWriterMetricFactory metricFactory = null) {
            if (createParams == null) {
                throw new System.ArgumentNullException(nameof(createParams));
            }

            if (extent == null) {
                throw new System.ArgumentNullException(nameof(extent));
            }

            // Declared outside the try so the catch block can close whatever was constructed.
            VoxelStorage result = null;

            try {
                switch (createParams.Mode) {
                    case VoxelStorageCreateMode.NewDocument: {
                        var storage = new NewDocumentVoxelStorage(extent, metricFactory);
                        result = storage;
                        storage.Open(createParams.DocumentName, createParams.ScopeName, createParams.Compression, extent);
                        break;
                    }

                    case VoxelStorageCreateMode.NewScope: {
                        var storage = new NewScopeVoxelStorage(extent);
                        result = storage;
                        storage.Open(createParams.DocumentName, createParams.ScopeName, extent);
                        break;
                    }

                    case VoxelStorageCreateMode.OpenForWrite: {
                        var storage = new WriteVoxelStorage(extent);
                        result = storage;
                        storage.Open(createParams.DocumentName, createParams.SourceScopeID);
                        break;
                    }

                    case VoxelStorageCreateMode.OpenReadonly: {
                        var storage = new SelectionVoxelStorage(extent);
                        result = storage;
                        storage.Open(createParams.DocumentName, createParams.SourceScopeID);
                        break;
                    }

                    case VoxelStorageCreateMode.NewChannels: {
                        var storage = new NewChannelVoxelStorage(extent);
                        result = storage;
                        storage.Open(createParams.DocumentName, createParams.SourceScopeID);
                        break;
                    }

                    // Temporary, and any mode not listed above, produce a TempVoxelStorage.
                    default: {
                        var storage = new TempVoxelStorage(extent, metricFactory);
                        result = storage;
                        storage.Open(createParams.DocumentName, createParams.Compression, extent);
                        break;
                    }
                }
            }
            catch (System.Exception) {
                // result is assigned before Open, so a storage whose Open throws is still closed
                // with its changes reverted. Errors while closing are
                // swallowed so the original exception is the one rethrown.
                if (result != null) {
                    // Closing uses the site's error handler when there is one and a
                    // NullErrorHandler otherwise.
                    try {
                        result.Close(
                            AnalysisCore.Site.ErrorHandler ?? new calnera.ImageAbstraction.NullErrorHandler(),
                            true, false, new calnera.ImageAbstraction.NullProgressMonitor());
                    }
                    catch(System.Exception) {}
                }

                throw;
            }

            return result;
        }

        /// <summary>
        /// Wraps an existing storage; readOnly is passed on to Open.
        /// </summary>
        public static VoxelStorage CreateDelegateVoxelStorage(VoxelStorage voxelStorage, bool readOnly) {
            if (voxelStorage == null) {
                throw new System.ArgumentNullException(nameof(voxelStorage));
            }

            var result = new DelegateVoxelStorage();
            result.Open(voxelStorage, readOnly);

            return result;
        }


        /// <summary>
        /// Creates the output storage for an operation. By default it is a temporary storage named
        /// next to the document of the pipeline's primary voxel storage. A voxel operation whose
        /// output mode is NewDocument switches to NewDocument mode and uses its own OutputFilePath
        /// instead. Compression follows the GZip preference.
        /// </summary>
        public static VoxelStorage CreateVoxelStorage(OperationAdapter adapter, Extent extent) {
            if (adapter == null) {
                throw new System.ArgumentNullException("operation");
            }

            calnera.ImageAbstraction.IDocument sourceDocument = null;
            var storage = FindPrimaryVoxelStorage(adapter);
            if (storage != null) {
                // The source document only decides the directory and base name of the generated
                // filename.
                sourceDocument = storage.Document;
            }

            var createParams = new VoxelStorageCreateParams() {
                DocumentName = CreateUniqueVoxelStorageFilename(adapter, extent, sourceDocument),
                Mode = VoxelStorageCreateMode.Temporary,
            };

            if (adapter.Operation is IVoxelOperation op && op.OutputMode == VoxelOperationOutputMode.NewDocument) {
                createParams.Mode = VoxelStorageCreateMode.NewDocument;
                createParams.DocumentName = op.OutputFilePath;
            }

            // A preference value not listed below leaves Compression as this method found it.
            switch (calnera.analysis.preferences.AnalysisPreferences.Get().GZipCompression) {
                case calnera.analysis.preferences.AnalysisGZipCompression.Always: {
                    createParams.Compression = calnera.ImageAbstraction.KnownImageCompressions.Gzip;
                    break;
                }

                case calnera.analysis.preferences.AnalysisGZipCompression.Never: {
                    createParams.Compression = calnera.ImageAbstraction.KnownImageCompressions.None;
                    break;
                }

                // Chooses Gzip only when the selection document's image container uses Gzip. A
                // blank path, a missing document or a missing container all give None.
                case calnera.analysis.preferences.AnalysisGZipCompression.AsInput: {
                    string filePath = Compatibility.GetSelectionOperation(adapter.Pipeline)?.FilePath;
                    var document = string.IsNullOrWhiteSpace(filePath) ? null : AnalysisCore.Site.GetDocumentForFile(filePath, true);
                    var container = document?.ImageContainer;

                    if (container == null || container.Compression != calnera.ImageAbstraction.KnownImageCompressions.Gzip) {
                        createParams.Compression = calnera.ImageAbstraction.KnownImageCompressions.None;
                    } else {
                        createParams.Compression = calnera.ImageAbstraction.KnownImageCompressions.Gzip;
                    }
                    break;
                }
            }

            // adapter.Metric takes effect only in the NewDocument and Temporary branches.
            return InternalCreateVoxelStorage(createParams, extent, adapter.Metric);
        }

        /// <summary>
        /// Defaults: no access to extended bounds, and the document lock is acquired.
        /// </summary>
        public static VoxelStorage CreateReadonlyVoxelStorage(calnera.ImageAbstraction.IDocument document, calnera.ImageAbstraction.IImage5D image) {
            return CreateReadonlyVoxelStorage(document, image, false, true);
        }

        /// <summary>
        /// Acquires the document lock by default.
        /// </summary>
        public static VoxelStorage CreateReadonlyVoxelStorage(calnera.ImageAbstraction.IDocument document, calnera.ImageAbstraction.IImage5D image, bool allowsAccessToExtendedBounds) {
            return CreateReadonlyVoxelStorage(document, image, allowsAccessToExtendedBounds, true);
        }

        /// <summary>
        /// Builds an extent covering the whole image with every channel, and opens a
        /// SelectionVoxelStorage on the given document and image directly, bypassing
        /// InternalCreateVoxelStorage.
        /// </summary>
        public static VoxelStorage CreateReadonlyVoxelStorage(calnera.ImageAbstraction.IDocument document, calnera.ImageAbstraction.IImage5D image, bool allowsAccessToExtendedBounds, bool acquireDocumentLock) {
            if (document == null) {
                throw new System.ArgumentNullException(nameof(document));
            }
            if (image == null) {
                throw new System.ArgumentNullException(nameof(image));
            }

            var imageBounds = image.Bounds;
            var imageExtent = new Extent() {
                CompleteBounds = new calnera.analysis.core.Bounds4D(imageBounds.Bounds2D, imageBounds.Z, imageBounds.MaxZ, imageBounds.T, imageBounds.MaxT),
            };
            imageExtent.CroppedBounds = imageExtent.CompleteBounds;
            imageExtent.PixelSize = image.PixelSize;

            imageExtent.Channels = ChannelIdentifierBuilder.FromImageSet(null, image, System.Linq.Enumerable.Range(0, imageBounds.SizeC).ToArray(), true);
            var storage = new SelectionVoxelStorage(imageExtent) {
                AllowsAccessToExtendedBounds = allowsAccessToExtendedBounds,
            };

            storage.Open(document, image, acquireDocumentLock);
            return storage;
        }

        /// <summary>
        /// Wraps the base storage with the zoomed extent.
        /// </summary>
        public static ZoomedVoxelStorage CreateZoomedVoxelStorage(VoxelStorage baseStorage, Extent zoomedExtent) {
            return new ZoomedVoxelStorageImpl(baseStorage, zoomedExtent);
        }

        /// <summary>
        /// Acquires the document lock by default.
        /// </summary>
        public static ObjectStorage CreateObjectStorage(VoxelStorage voxelStorage, Extent extent) {
            return new ObjectStorageImpl(voxelStorage, extent, true);
        }

        public static ObjectStorage CreateObjectStorage(VoxelStorage voxelStorage, Extent extent, bool acquireDocumentLock) {
            return new ObjectStorageImpl(voxelStorage, extent, acquireDocumentLock);
        }

        public static ObjectStorage CreateObjectStorage(OperationAdapter operation, VoxelStorage voxelStorage, Extent extent) {
            return CreateObjectStorage(operation, voxelStorage, extent, true);
        }

        /// <summary>
        /// When no voxel storage is given, it uses the voxel storage behind the nearest preceding
        /// object port's storage, or else the selection operation's primary voxel storage. The
        /// result can still be null.
        /// </summary>
        public static ObjectStorage CreateObjectStorage(OperationAdapter operation, VoxelStorage voxelStorage, Extent extent, bool acquireDocumentLock) {
            if (voxelStorage == null) {
                var object_storage = FindPrimaryObjectStorage(operation);
                if (object_storage != null) {
                    voxelStorage = object_storage.VoxelStorage;
                } else {
                    voxelStorage = FindPrimaryVoxelStorage(operation);
                }
            }

            var storage = CreateObjectStorage(voxelStorage, extent, acquireDocumentLock);

            // a selection operation has a different ImageSet id...
            if (operation.Operation is ObjectSourceOperation op) {
                storage.UpdateSettings(op);
            }

            return storage;
        }

        /// <summary>
        /// Takes the storage of the selection operation's first output port. The result is null
        /// when there is no selection operation or that storage is not a VoxelStorage.
        /// </summary>
        public static VoxelStorage FindPrimaryVoxelStorage(OperationAdapter operation) {
            return Compatibility.GetSelectionOperation(operation.Pipeline)?.OutputPorts[0].Storage as VoxelStorage;
        }

        public static ObjectStorage FindPrimaryObjectStorage(OperationAdapter operation) {
            var port = FindPrimaryObjectPort(operation);
            return port?.Storage as ObjectStorage;
        }

        /// <summary>
        /// Walks backwards from the operation just before adapter.Index and returns the nearest
        /// match. A selection operation gives its output port 2, and a voxelresult operation gives
        /// its output port 1. Example: for [selection, voxelresult, X] with X at index 2, the loop
        /// stops at index 1 and returns the voxelresult's port 1. An adapter at index 0 gets null.
        /// </summary>
        public static OutputPort FindPrimaryObjectPort(OperationAdapter adapter) {
            var pipeline = adapter.Pipeline;
            if (pipeline == null) {
                return null;
            }

            for (int i = adapter.Index - 1; i >= 0; i--) {
                // Reuses the parameter as the loop cursor.
                adapter = pipeline[i];
                if (adapter.OperationDescriptor.Identifier == "calnera.analysis.selection") {
                    return adapter.Operation.OutputPorts[2];
                }
                if (adapter.OperationDescriptor.Identifier == "calnera.analysis.voxelresult") {
                    return adapter.Operation.OutputPorts[1];
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike FindPrimaryObjectPort, the position in the pipeline is ignored: it always returns
        /// port 2 of the selection operation.
        /// </summary>
        public static OutputPort GetSelectionObjectPort(OperationAdapter adapter) {
            if (adapter == null) {
                return null;
            }

            var pipeline = adapter.Pipeline;
            if (pipeline == null) {
                return null;
            }

            var selection = Compatibility.GetSelectionOperation(pipeline);
            return selection?.OutputPorts[2];
        }

        /// <summary>
        /// Builds "&lt;source name&gt;-&lt;operation name&gt;.&lt;ext&gt;" in the site's
        /// new-document directory, using "untitled" when there is no source document. If the file
        /// exists, it tries " (1)", " (2)" and so on. Example: "cells" with "Threshold" and sis
        /// gives "cells-Threshold.sis"; if that exists, then "cells-Threshold (1).sis".
        /// </summary>
        public static string CreateUniqueVoxelStorageFilename(OperationAdapter operation, Extent extent, calnera.ImageAbstraction.IDocument sourceDocument) {
            string dir, name;
            if (sourceDocument != null) {
                dir = AnalysisCore.Site.GetNewDocumentDirectory(sourceDocument);
                name = System.IO.Path.GetFileNameWithoutExtension(sourceDocument.FilePath);
            } else {
                dir = AnalysisCore.Site.GetNewDocumentDirectory(null);
                name = "untitled";
            }

            if (extent == null) {
                // Falls back to the extent of the operation's first voxel output port. It may stay
                // null, in which case both formats are allowed and sis is chosen.
                extent = operation?.Operation?.OutputPorts?.FirstOrDefault(p => p.StorageType == StorageType.Voxel)?.Extent;
            }

            string opName = operation?.Name;
            int count = 0;
            if (string.IsNullOrWhiteSpace(opName)) {
                opName = "VoxelOperation";
            }

            // Each invalid filename character becomes an underscore; for example, "a/b" becomes
            // "a_b", and runs of invalid characters become runs of underscores.
            opName = string.Join("_", opName.Split(System.IO.Path.GetInvalidFileNameChars()));

            var supportedFormats = DetermineSupportedImageFormats(extent);
            // Only the first, preferred format is used.
            string ext = supportedFormats[0];
            // count is still 0 here, so the plain pattern is always chosen first; the increment in
            // the next call makes later candidates start at (1).
            string fileNameFormat = (count == 0) ? "{0}-{1}.{3}" : "{0}-{1} ({2}).{3}";

            string result = System.IO.Path.Combine(dir, string.Format(fileNameFormat, name, opName, count++, ext));
            // Only files already on disk are checked, so two names generated before either file is
            // written can be the same.
            while (System.IO.File.Exists(result)) {
                result = System.IO.Path.Combine(dir, string.Format("{0}-{1} ({2}).{3}", name, opName, count++, ext));
            }

            return result;
        }

        /// <summary>
        /// The caller takes element 0, so the order here is the preference. Compound pixel types
        /// allow only czi and Float32 allows only sis; every other type allows both, with sis
        /// first.
        /// </summary>
        public static string[] DetermineSupportedImageFormats(Extent extent) {
            // sis and czi are supported formats
            if (extent == null) {
                return new[] { SIS_FILE_FORMAT, CZI_FILE_FORMAT };
            }

            // Compared with true, so a null IsCompound counts as not compound.
            if (extent.PixelType.Info().IsCompound == true) {
                return new[] { CZI_FILE_FORMAT };
            }

            if (extent.PixelType == calnera.ImageAbstraction.PixelType.Float32) {
                return new[] { SIS_FILE_FORMAT };
            }

            return new[] { SIS_FILE_FORMAT, CZI_FILE_FORMAT };
        }

        /// <summary>
        /// A lazy iterator over the channels of every compatible output queried with false. Because
        /// the null check runs only when enumeration starts, a null port gives an empty sequence.
        /// </summary>
        static System.Collections.Generic.IEnumerable<ChannelIdentifier> InternalFindAllChannels(InputPort input) {
            if (input?.Owner?.Pipeline == null) {
                yield break;
            }

            var channels =
                from port in input.Owner.Pipeline.FindCompatibleOutputs(input, false)
                where port.Extent?.Channels != null
                select port;

            foreach (var port in channels) {
                foreach (var channel in port.Extent.Channels) {
                    yield return channel;
                }
            }
        }

        /// <summary>
        /// A lazy iterator over the object tags of every compatible output queried with true.
        /// Unlike FindObjectTags, it applies no object-type filter.
        /// </summary>
        static System.Collections.Generic.IEnumerable<ObjectTagIdentifier> InternalFindAllObjectTags(InputPort input) {
            if (input?.Owner?.Pipeline == null) {
                yield break;
            }

            var tags =
                from port in input.Owner.Pipeline.FindCompatibleOutputs(input, true)
                where port.Extent?.ObjectTags != null
                select port;

            foreach (var port in tags) {
                foreach (var tag in port.Extent.ObjectTags) {
                    yield return tag;
                }
            }
        }

        /// <summary>
        /// Pairs an operation with its ports and selects each port's Extent.Channels.
        /// FindOperationChannels has already kept only ports whose Channels are non-null.
        /// </summary>
        class OperationGrouping {
            public static System.Linq.IGrouping<Operation, ChannelIdentifier> ForChannelIdentifier(Operation operation, System.Collections.Generic.IEnumerable<OutputPort> outputPorts) {
                return new OperationGrouping<ChannelIdentifier>(operation, outputPorts, port => port.Extent.Channels);
            }
        }

        /// <summary>
        /// An IGrouping whose key is the operation. The ports are copied at construction, but the
        /// elements are produced by the selector on each enumeration, so they reflect what each
        /// port's Extent holds at that moment.
        /// </summary>
        class OperationGrouping<TElement> : System.Linq.IGrouping<Operation, TElement> {
            readonly Operation m_operation;
            readonly OutputPort[] m_outputPorts;
            readonly System.Func<OutputPort, System.Collections.Generic.IEnumerable<TElement>> m_selector;

            internal OperationGrouping(Operation operation, System.Collections.Generic.IEnumerable<OutputPort> outputPorts, System.Func<OutputPort, System.Collections.Generic.IEnumerable<TElement>> selector) {
                m_operation = operation;
                // Copies the ports so that later enumerations do not rerun the grouping query.
                m_outputPorts = outputPorts.ToArray();
                m_selector = selector;
            }

            public Operation Key {
                get { return m_operation; }
            }

            public System.Collections.Generic.IEnumerator<TElement> GetEnumerator() {
                return m_outputPorts.SelectMany(m_selector).GetEnumerator();
            }
            #region IEnumerable Member

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }

            #endregion IEnumerable Member
        }
    }
}
