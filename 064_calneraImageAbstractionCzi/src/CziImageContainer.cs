using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Zenlelio.Micro;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Metadata;

namespace calnera.ImageAbstraction.Czi {
    /// <summary>
    /// Represents the image container of a CZI image.
    /// Does not take ownership of <see cref="Zenlelio.Micro.Imaging.ImageDocument"/>.
    /// </summary>
    public class CziImageContainer : IImageContainer {
        public const long FirstImageSetId = 0;
        private string? compression;

        /// <summary>
        /// Options to be used when the image is opened.
        /// </summary>
        private static readonly Zenlelio.Micro.Imaging.ImageOpeningOptions ReopenOptions =
            new Zenlelio.Micro.Imaging.ImageOpeningOptions { IsAlignXYLocked = true, KeepBoundsOrigin = true };
        private readonly List<CziImage5D> m_images = new List<CziImage5D>();
        private readonly ICziImageContainerCallbacks callbacks;
        private bool m_isWellPlateLoaded;
        private IWellPlateDescriptor? m_wellPlate;

        internal CziImageContainer(
            Zenlelio.Micro.Imaging.ImageDocument imageDocument,
            ICziImageContainerCallbacks callbacks,
            ISubBlockCache cache,
            bool usesChannelSpecificPixelType,
            bool extendedPixelTypeSupport,
            bool isReadOnly) {
            // Constructor arguments are checked before any metadata is read, so a null document,
            // callbacks or cache fails fast with ArgumentNullException instead of failing later
            // inside the image-building steps.
            ImageDocument = imageDocument ?? throw new ArgumentNullException(nameof(imageDocument));
            this.callbacks = callbacks ?? throw new ArgumentNullException(nameof(callbacks));
            Cache = cache ?? throw new ArgumentNullException(nameof(cache));
            UsesChannelSpecificPixelType = usesChannelSpecificPixelType;
            ExtendedPixelTypeSupport = extendedPixelTypeSupport;
            IsReadOnly = isReadOnly;

            // The two display settings below are not applied by this container. Each one only
            // produces a warning through the callbacks, and construction continues either way.
            if (!imageDocument.Metadata.DisplaySetting.MergeChannels) {
                string logMessage = $"Ignoring 'MergeChannels = false' setting on CZI Image {imageDocument}.";
                callbacks.HandleUnsupportedWarning(logMessage);
            }
            if (imageDocument.Metadata.DisplaySetting.ShowRangeIndicator) {
                string logMessage = $"Ignoring 'RangeIndicator = true' setting on CZI Image {imageDocument}.";
                callbacks.HandleUnsupportedWarning(logMessage);
            }

            // When any dimension that Image5dDimensions.IsImage5dDimension accepts has more than
            // one entry, the sub-blocks are split into groups, and each group becomes its own
            // image. Otherwise a single image covers the whole document.
            SubsetBounds bounds = imageDocument.Bounds;
            if (bounds.Any(dim => Image5dDimensions.IsImage5dDimension(dim.Dimension) && dim.Size > 1)) {
                IEnumerable<KeyValuePair<Image5dDimensions, ImageSubBlockCollection>> groups =
                    Image5dDimensions.Group(imageDocument.SubBlocks);
                // With a well setup, the groups are sorted by scene, so image positions and
                // numeric ids follow scene order. Without one, they keep the order
                // Image5dDimensions.Group returns.
                if (HasWellSetup()) {
                    groups = groups.OrderBy(g => g.Key.Scene);
                }

                foreach (ImageSubBlockCollection subBlocks in groups.Select(g => g.Value)) {
                    // Each accessor is limited to its group's own bounds and is linked back to the
                    // document through SetContainerImageReference.
                    ImageAccessor accessor = new ImageAccessor(subBlocks, subBlocks.Bounds);
                    accessor.SetContainerImageReference(imageDocument);
                    // Passing m_images.Count as the numeric id numbers images 0, 1, 2… in the
                    // order they are added, so a numeric id always equals the image's list index.
                    m_images.Add(CreateImage5D(accessor, m_images.Count, extendedPixelTypeSupport,
                        usesChannelSpecificPixelType));
                }
            }
            else {
                // The bounds are cloned so that setting SizeS = 1 does not alter the document's
                // own Bounds. The single image then covers only one scene entry.
                SubsetBounds subsetBounds = bounds.Clone();
                subsetBounds.SizeS = 1;
                ImageAccessor accessor = imageDocument.CreateAccessor(subsetBounds);
                m_images.Add(CreateImage5D(accessor, 0, extendedPixelTypeSupport, usesChannelSpecificPixelType));
            }

            // Modifications can only be assigned here. A read-only container keeps no flags, so
            // IsModificationAllowed returns false for every non-zero flag.
            if (!isReadOnly) {
                Modifications |= Modifications.Resolution | Modifications.Element | Modifications.Metadata |
                                 Modifications.ImplementationDetails |
                                 Modifications.UsePlanesReader;
            }
        }
        public ImageDocument ImageDocument { get; }
        /// <summary>See <see cref="IImageContainer.ImageCount"/>.</summary>
        public int ImageCount => m_images.Count;

        /// <inheritdoc cref="IImageContainer.Compression"/>
        public string Compression => CompressionOrNull ??
                                     ImageDocument.SubBlocks.FirstOrDefault()?.OriginalCompressionMethod ??
                                     KnownImageCompressions.None;

        /// <summary>
        /// A null value means no compression was chosen. In that case Compression falls back to the
        /// first sub-block's original compression, then to KnownImageCompressions.None, and
        /// GetSavingOptions leaves the compression settings at the library defaults. Any value
        /// given is first passed through CziCompression.Validate.
        /// </summary>
        internal string? CompressionOrNull {
            get => compression;
            init => compression = CziCompression.Validate(value);
        }

        /// <summary>
        /// Indexes the first image directly, so it throws ArgumentOutOfRangeException if the
        /// constructor produced no images.
        /// </summary>
        public IImage5D DefaultImage => m_images[0];

        /// <summary>See <see cref="IImageContainer.CreationTime"/>.</summary>
        public DateTime CreationTime {
            get {
                // The creation date in the metadata's information document takes priority over the
                // file system. If neither is available, DateTime.MinValue is returned as the
                // "unknown" value.
                var informationDocument =
                    ImageDocument.Metadata.TryGetInformation()?.TryGetDocument();
                if (informationDocument != null) {
                    return informationDocument.CreationDate;
                }

                return ImageDocument.FileInfo?.CreationTimeUtc ?? DateTime.MinValue;
            }
        }

        /// <summary>See <see cref="IImageContainer.ModificationTime"/>.</summary>
        public DateTime ModificationTime => ImageDocument.FileInfo?.LastWriteTimeUtc ?? DateTime.MinValue;

        /// <summary>See <see cref="IImageContainer.Filename"/>.</summary>
        public string Filename => ImageDocument.FileName;
        public bool IsReadOnly { get; }
        public Modifications Modifications { get; }
        internal ISubBlockCache Cache { get; }

        /// <summary>See <see cref="IImageContainer.UsesChannelSpecificPixelType"/>.</summary>
        public bool UsesChannelSpecificPixelType { get; }

        /// <summary>See <see cref="IImageContainer.ExtendedPixelTypeSupport"/>.</summary>
        public bool ExtendedPixelTypeSupport { get; }
        /// <summary>
        /// Each lookup is a linear search that returns the first match, so duplicate mappings or
        /// ids resolve to the earliest image.
        /// </summary>
        public IImage5D? FindMapping(string mapping) => m_images.FirstOrDefault(x => x.DimensionMapping == mapping);
        /// <summary>
        /// Ids are the decimal form of the numeric id (see CreateImage5D), so GetImage("2") and
        /// GetImage(2L) find the same image.
        /// </summary>
        public IImage5D? GetImage(string id) => m_images.FirstOrDefault(x => x.Id == id);
        public IImage5D? GetImage(long id) => m_images.FirstOrDefault(x => x.NumericId == id);
        /// <summary>
        /// Throws ArgumentOutOfRangeException when index is outside 0 to ImageCount − 1.
        /// </summary>
        public IImage5D GetImageAt(int index) => m_images[index];

        /// <inheritdoc />
        public bool IsModificationAllowed(Modifications modification) => Modifications.HasFlag(modification);

        public void Close() {
            ImageDocument.Close();
        }

        public void Save() {
            ImageDocument.Save(GetSavingOptions());
        }

        public void SaveAs(string path, IProgressMonitor monitor) {
            // The monitor is given 100 units of work. Done is reached only if both the copy and
            // the reopen succeed; an exception skips it.
            monitor.BeginTask(100);
            // Library progress reporting is switched on only for a real monitor. For a
            // NullProgressMonitor it stays off.
            ImageDocument.SaveCopy(path, GetSavingOptions(reportProgress: monitor is not NullProgressMonitor));
            // After the copy is written, the same ImageDocument is opened on the new path using
            // the shared ReopenOptions.
            ImageDocument.Open(path, ReopenOptions);
            monitor.Done();
        }

        private Zenlelio.Micro.Imaging.ImageSavingOptions GetSavingOptions(bool reportProgress = false) {
            // XML metadata is always included. The compression method and mode are set only when a
            // compression was chosen explicitly; otherwise the library defaults apply.
            var options = new Zenlelio.Micro.Imaging.ImageSavingOptions {
                AddXmlMetadata = true,
                ReportProgress = reportProgress
            };
            if (compression != null) {
                options.CompressionMethod = compression;
                options.CompressionMode = CziCompression.GetCompressionMode(compression);
            }

            return options;
        }

        /// <summary>See <see cref="IImageContainer.TryGetPixelSize(out PixelSize)"/></summary>
        public bool TryGetPixelSize([NotNullWhen(true)] out PixelSize pixelSize) =>
            CziPixelSizeInfo.TryGetPixelSize(ImageDocument.Metadata, out pixelSize);

        /// <summary>See <see cref="IImageContainer.SetPixelSize(PixelSize)"/></summary>
        public void SetPixelSize(PixelSize pixelSize) => CziPixelSizeInfo.SetPixelSize(ImageDocument, pixelSize);

        /// <summary>
        /// Returns the palette name only when the callbacks recognise the gradient as a known one,
        /// and null otherwise.
        /// </summary>
        internal string? GetBuiltInPaletteName(ColorGradient gradient) {
            if (callbacks.IsKnownZenGradient(gradient, out string? name)) {
                return name;
            }
            else {
                return null;
            }
        }

        public IWellPlateDescriptor? WellPlate {
            // The plate is loaded lazily, on first read only. m_isWellPlateLoaded tells "not
            // loaded yet" apart from "loaded and found nothing", so a null result is not looked up
            // again.
            get {
                if (!m_isWellPlateLoaded) {
                    m_isWellPlateLoaded = true;
                    m_wellPlate = LoadWellPlate();
                }

                return m_wellPlate;
            }
            set {
                // Assigning the instance already stored is a no-op. Any other value is stored as a
                // clone, so later changes to the caller's object do not reach the container.
                // Setting a value before the first read prevents loading from metadata.
                if (!m_isWellPlateLoaded || !ReferenceEquals(value, m_wellPlate)) {
                    m_wellPlate = value == null ? null : value.Clone();
                    m_isWellPlateLoaded = true;
                }
            }
        }

        /// <summary>
        /// Returns null only when there is no accessor or no ExperimentBlocks/AcquisitionBlock
        /// element. If the acquisition block or regions setup is not activated, a descriptor is
        /// still built, with an empty name and size 0×0, so its extent comes only from the scene
        /// shapes.
        /// </summary>
        private IWellPlateDescriptor? LoadWellPlate() {
            WellSize wellSize = new WellSize(0, 0);

            ImageAccessor? accessor = ImageDocument.CreateAccessor(ImageDocument.Bounds);
            if (accessor == null) {
                return null;
            }

            IXStorage? experimentSetup =
                accessor.Metadata?.ExperimentStorage?.GetElement("ExperimentBlocks")?.GetElement("AcquisitionBlock");
            if (experimentSetup == null) {
                return null;
            }

            string wellplateName = "";
            if (IsActivated(experimentSetup)) {
                IXStorage? regionsRegionSetup = GetSubDimensionSetup(experimentSetup);
                if (IsActivated(regionsRegionSetup)) {
                    IXStorage? sampleHolderNode = regionsRegionSetup.GetElement("SampleHolder");
                    if (sampleHolderNode != null) {
                        wellSize = GetWellSize(sampleHolderNode);
                        wellplateName = GetWellplateName(sampleHolderNode);
                    }
                }
            }

            return CreateWellplateDescriptor(accessor, wellplateName, wellSize);
        }

        private IWellPlateDescriptor CreateWellplateDescriptor(ImageAccessor accessor, string plateName,
            WellSize wellSize) {
            // An empty descriptor is returned when the metadata lists no scenes.
            WritableWellPlateDescriptor descriptor = new WritableWellPlateDescriptor();
            DimensionSceneMetadataCollection scenes = accessor.Metadata.Information.Image.Dimensions.S.Scenes;
            if (scenes.Count == 0) {
                return descriptor;
            }

            Dictionary<string, List<WellDescriptor>> sceneImages =
                new Dictionary<string, List<WellDescriptor>>();
            int maxColumn = 0;
            int maxRow = 0;
            // Scenes without a shape, or without an image whose StartS equals the scene index, are
            // skipped.
            foreach (var scene in scenes.Where(s => s.HasShape)) {
                CziImage5D? image5D = FindSceneImage(scene.Index);
                if (image5D != null) {
                    int col = scene.Shape.ColumnIndex ?? 0;
                    int row = scene.Shape.RowIndex ?? 0;
                    string layerId = scene.Shape.Name;
                    // Fields are grouped by shape name. A field's index within its well is the
                    // count of earlier fields with the same name.
                    if (!sceneImages.TryGetValue(layerId, out var images)) {
                        images = new List<WellDescriptor>();
                        sceneImages.Add(layerId, images);
                    }

                    // Metadata rows and columns are one-based and WellPos is zero-based. Example:
                    // two scenes shaped "B3" with row 2 and column 3 become WellPos(1, 2, 0) and
                    // WellPos(1, 2, 1). A missing index defaults to 0 and becomes −1.
                    var well = new WellDescriptor(new WellPos(row - 1, col - 1, images.Count), image5D.Id, layerId,
                        scene.Name, plateName);
                    images.Add(well);
                    descriptor.SetWell(well);

                    maxColumn = Math.Max(maxColumn, col);
                    maxRow = Math.Max(maxRow, row);
                }
            }

            // The size is the larger of the template size and the highest row and column seen.
            // Example: a template of 8×12 with scenes reaching row 9 gives 9×12.
            descriptor.Size = new WellSize(Math.Max(wellSize.Rows, maxRow), Math.Max(wellSize.Columns, maxColumn));
            // DefaultIfEmpty(0) keeps Max from throwing when no scene produced a well; FieldCount
            // is then 0.
            descriptor.FieldCount = sceneImages.Values.Select(v => v.Count).DefaultIfEmpty(0).Max();
            return descriptor;
        }

        /// <summary>
        /// Runs during construction, before any images exist, to decide whether scene order should
        /// drive image order. Any exception while reading metadata is treated as "no well setup",
        /// so construction is not stopped by it.
        /// </summary>
        private bool HasWellSetup() {
            try {
                ImageAccessor? accessor = ImageDocument.CreateAccessor(ImageDocument.Bounds);
                if (accessor == null) {
                    return false;
                }

                IXStorage? experimentSetup =
                    accessor.Metadata?.ExperimentStorage?.GetElement("ExperimentBlocks")?.GetElement("AcquisitionBlock");
                if (experimentSetup == null) {
                    return false;
                }

                DimensionSceneMetadataCollection? scenes =
                    accessor.Metadata?.Information.Image.Dimensions.S.Scenes;
                if (scenes == null) {
                    return false;
                }

                // A scene counts as a well only if its shape has a ColumnIndex greater than 0. A
                // null shape or null ColumnIndex does not match.
                return scenes.Any(scene => scene.Shape is { ColumnIndex: > 0 });
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// A missing node or a missing attribute counts as not activated. NotNullWhen lets callers
        /// use the node without a further null check once this returns true.
        /// </summary>
        private static bool IsActivated([NotNullWhen(true)] IXStorage? node) =>
            node?.GetAttributeValue("IsActivated", false) == true;

        private CziImage5D? FindSceneImage(int sceneIndex) {
            foreach (var image5D in m_images) {
                // Matches on the first scene index of each image's bounds and returns the first
                // image that matches.
                if (image5D.SubsetBounds.StartS == sceneIndex) {
                    return image5D;
                }
            }

            return null;
        }

        private IXStorage? GetSubDimensionSetup(IXStorage acquisitionBlock) {
            IXStorage? subDimensionSetups = acquisitionBlock.GetElement("SubDimensionSetups");
            if (subDimensionSetups == null) {
                return null;
            }

            IXStorage? regionsSetup = subDimensionSetups.GetElement("RegionsSetup");
            // If the direct RegionsSetup is not activated, each activated child element is
            // searched for its own SubDimensionSetups/RegionsSetup, stopping at the first
            // activated one.
            if (!IsActivated(regionsSetup)) {
                // RegionsSetup might be inside of another setup.
                IXStorage[]? subElements = subDimensionSetups.GetElements(null);
                if (subElements != null) {
                    foreach (var element in subElements) {
                        if (IsActivated(element)) {
                            subDimensionSetups = element.GetElement("SubDimensionSetups");
                            regionsSetup = subDimensionSetups?.GetElement("RegionsSetup");
                            if (IsActivated(regionsSetup)) {
                                break;
                            }
                        }
                    }
                }
            }

            // If nothing activated is found, this can return a non-activated node or null. The
            // caller checks IsActivated again before using it.
            return regionsSetup;
        }

        /// <summary>
        /// Each dimension stays 0 when the Template, ShapeColumns or ShapeRows element is missing.
        /// Note that the result is ordered rows first, then columns.
        /// </summary>
        private WellSize GetWellSize(IXStorage sampleHolder) {
            int rows = 0;
            int columns = 0;

            IXStorage? templateNode = sampleHolder.GetElement("Template");
            if (templateNode != null) {
                templateNode.GetAttributeValue("Name", "Wellplate");

                IXStorage? colElement = templateNode.GetElement("ShapeColumns");
                if (colElement != null) {
                    columns = colElement.GetValue(0);
                }

                IXStorage? rowElement = templateNode.GetElement("ShapeRows");
                if (rowElement != null) {
                    rows = rowElement.GetValue(0);
                }
            }

            return new WellSize(rows, columns);
        }

        private string GetWellplateName(IXStorage sampleHolder) {
            IXStorage? templateNode = sampleHolder.GetElement("Template");
            if (templateNode != null) {
                // Falls back to "Wellplate" when the Template has no Name attribute. An empty
                // string is returned only when there is no Template at all.
                return templateNode.GetAttributeValue("Name", "Wellplate");
            }

            return string.Empty;
        }

        /// <summary>
        /// Both the string id and the numeric id come from the same number, and the
        /// channel-specific pixel type flag is set after construction through the initializer.
        /// </summary>
        private CziImage5D CreateImage5D(ImageAccessor accessor, int numericId, bool extendedPixelTypeSupport,
            bool usesChannelSpecificPixelType) =>
            new CziImage5D(this, numericId.ToString(), numericId, accessor, extendedPixelTypeSupport) {
                UsesChannelSpecificPixelType = usesChannelSpecificPixelType
            };
    }
}
