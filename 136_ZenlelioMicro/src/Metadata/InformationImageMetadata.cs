using System;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Provides the image relevant metadata information.
    /// </summary>
    public class InformationImageMetadata : MetadataStore
    {
        /// <summary>
        /// Element names shared by the load switch and the save calls, so a renamed constant
        /// changes both directions at once and stays readable by its own writer.
        /// </summary>
        private const string SpatialRelationsXmlElementName = "SpatialRelations";
        private const string LookupTablesXmlElementName = "LookupTables";

        /// <summary>
        /// Sub-stores below stay null until first read or load; the Has* properties test these
        /// fields directly, so reading the public getter flips the matching Has* to true.
        /// </summary>
        private DimensionsMetadata? dimensions;

        private InstrumentObjectiveSettingsMetadata? objectiveSettings;

        private ObjectReference? microscopeRef;

        private ImageMicroscopeSettingsMetadata? microscopeSettings;

        private InformationImageTubeLensMetadataCollection? tubeLensReferences;

        private ImageSpecimenInfoMetadata? specimen;

        private ImageSessionMetadata? session;
        /// <summary>
        /// Kept null when unused; it is written to XML only while it holds at least one table.
        /// </summary>
        private LookupTableMetadataCollection? lookupTableMetadataCollection;

        /// <summary>
        /// Gets a value indicating whether this instance has a microscope reference (instrument reference).
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has microscope reference; otherwise, <c>false</c>.
        /// </value>
        public bool HasMicroscopeRef => this.microscopeRef != null;

        /// <summary>
        /// Gets or sets the microscope reference (instrument reference).
        /// </summary>
        /// <value>
        /// The reference.
        /// </value>
        public ObjectReference MicroscopeRef
        {
            // Reading this getter creates an empty reference, which makes HasMicroscopeRef true
            // and causes an empty MicroscopeRef element to be saved.
            get
            {
                this.microscopeRef ??= new ObjectReference();

                return this.microscopeRef;
            }

            // Assigning null is accepted and brings back the "no reference" state that
            // HasMicroscopeRef and GetMicroscope check.
            set
            {
                this.microscopeRef = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has microscope settings.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has microscope settings; otherwise, <c>false</c>.
        /// </value>
        public bool HasMicroscopeSettings => this.microscopeSettings != null;

        /// <summary>
        /// Gets the microscope settings.
        /// </summary>
        /// <value>
        /// The microscope settings.
        /// </value>
        public ImageMicroscopeSettingsMetadata MicroscopeSettings
        {
            get
            {
                // Creating on demand means a mere read makes HasMicroscopeSettings true and the
                // element gets saved.
                this.microscopeSettings ??= new ImageMicroscopeSettingsMetadata();

                return this.microscopeSettings;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has tube lens references.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has tube lens references; otherwise, <c>false</c>.
        /// </value>
        public bool HasTubeLensReferences => this.tubeLensReferences is { Count: > 0 };

        /// <summary>
        /// Gets the tube lens references.
        /// </summary>
        /// <value>
        /// The tube lens references.
        /// </value>
        public InformationImageTubeLensMetadataCollection TubeLensReferences
        {
            get
            {
                this.tubeLensReferences ??= new InformationImageTubeLensMetadataCollection();
                return this.tubeLensReferences;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has lookup tables.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has lookup tables; otherwise, <c>false</c>.
        /// </value>
        public bool HasLookupTables => this.lookupTableMetadataCollection is { Count: > 0 };

        /// <summary>
        /// Gets lookup tables metadata.
        /// </summary>
        public LookupTableMetadataCollection LookupTables
        {
            get
            {
                // Same lazy pattern as the other sub-stores, written with an explicit assignment
                // inside the null-coalescing expression.
                return this.lookupTableMetadataCollection ?? (this.lookupTableMetadataCollection = new LookupTableMetadataCollection());
            }
        }

        /// <summary>
        /// Gets or sets the size X.
        /// </summary>
        /// <value>
        /// The size X.
        /// </value>
        public int SizeX
        {
            get
            {
                // Every size falls back to 1 when no value is stored, so an unset dimension
                // behaves like a single plane rather than zero.
                return this.GetValue("SizeX", 1);
            }

            set
            {
                this.SetValue("SizeX", value);
            }
        }

        /// <summary>
        /// Gets or sets the size Y.
        /// </summary>
        /// <value>
        /// The size Y.
        /// </value>
        public int SizeY
        {
            get
            {
                return this.GetValue("SizeY", 1);
            }

            set
            {
                this.SetValue("SizeY", value);
            }
        }

        /// <summary>
        /// Gets or sets the size z.
        /// </summary>
        /// <value>
        /// The size z.
        /// </value>
        public int SizeZ
        {
            get
            {
                return this.GetValue("SizeZ", 1);
            }

            set
            {
                this.SetValue("SizeZ", value);
            }
        }

        /// <summary>
        /// Gets or sets the size T.
        /// </summary>
        /// <value>
        /// The size T.
        /// </value>
        public int SizeT
        {
            get
            {
                return this.GetValue("SizeT", 1);
            }

            set
            {
                this.SetValue("SizeT", value);
            }
        }

        /// <summary>
        /// Gets or sets the size C.
        /// </summary>
        /// <value>
        /// The size C.
        /// </value>
        public int SizeC
        {
            get
            {
                return this.GetValue("SizeC", 1);
            }

            set
            {
                this.SetValue("SizeC", value);
            }
        }

        /// <summary>
        /// Gets or sets the size R.
        /// </summary>
        /// <value>
        /// The size R.
        /// </value>
        public int SizeR
        {
            get
            {
                return this.GetValue("SizeR", 1);
            }

            set
            {
                this.SetValue("SizeR", value);
            }
        }

        /// <summary>
        /// Gets or sets the size S.
        /// </summary>
        /// <value>
        /// The size S.
        /// </value>
        public int SizeS
        {
            get
            {
                return this.GetValue("SizeS", 1);
            }

            set
            {
                this.SetValue("SizeS", value);
            }
        }

        /// <summary>
        /// Gets or sets the size I.
        /// </summary>
        /// <value>
        /// The size I.
        /// </value>
        public int SizeI
        {
            get
            {
                return this.GetValue("SizeI", 1);
            }

            set
            {
                this.SetValue("SizeI", value);
            }
        }

        /// <summary>
        /// Gets or sets the size B.
        /// </summary>
        /// <value>
        /// The size B.
        /// </value>
        public int SizeB
        {
            get
            {
                return this.GetValue("SizeB", 1);
            }

            set
            {
                this.SetValue("SizeB", value);
            }
        }

        /// <summary>
        /// Gets or sets the size V.
        /// </summary>
        /// <value>
        /// The size V.
        /// </value>
        public int SizeV
        {
            get
            {
                return this.GetValue("SizeV", 1);
            }

            set
            {
                this.SetValue("SizeV", value);
            }
        }

        /// <summary>
        /// Gets or sets the size H.
        /// </summary>
        /// <value>
        /// The size H.
        /// </value>
        public int SizeH
        {
            get
            {
                return this.GetValue("SizeH", 1);
            }

            set
            {
                this.SetValue("SizeH", value);
            }
        }

        /// <summary>
        /// Gets or sets the size M.
        /// </summary>
        /// <value>
        /// The size M.
        /// </value>
        public int SizeM
        {
            get
            {
                return this.GetValue("SizeM", 1);
            }

            set
            {
                this.SetValue("SizeM", value);
            }
        }

        /// <summary>
        /// Gets or sets the original compression method of the image data.
        /// </summary>
        /// <value>Currently 'LZW', 'Jpeg', or 'LZO'.</value>
        public string OriginalCompressionMethod
        {
            get
            {
                // Stays empty while no compression method has been recorded.
                return this.GetValue("OriginalCompressionMethod", string.Empty);
            }

            set
            {
                this.SetValue("OriginalCompressionMethod", value);
            }
        }

        /// <summary>
        /// Gets or sets the level of data compression.
        /// </summary>
        /// <value>The original image encoding quality (higher means better quality and less compression).</value>
        public int OriginalEncodingQuality
        {
            get
            {
                // Defaults to 100, the top of the quality scale described above, when nothing is
                // stored.
                return this.GetValue("OriginalEncodingQuality", 100);
            }

            set
            {
                this.SetValue("OriginalEncodingQuality", value);
            }
        }

        /// <summary>
        /// Gets or sets the original compression parameters as string (JPEG quality setting, Huffmann/Arithm compression type, LZO compression type).
        /// <code>
        ///  <OriginalCompressionParameters>&lt;CompressionParameters>&lt;LzwParameters>&lt;aScaleFactor>0&lt;/aScaleFactor>&lt;/LzwParameters>&lt;/CompressionParameters></OriginalCompressionParameters>
        /// <OriginalCompressionParameters>&lt;CompressionParameters>&lt;LzoParameters>&lt;PreCommitStrip>false&lt;/PreCommitStrip>&lt;/LzoParameters>&lt;/CompressionParameters></OriginalCompressionParameters>
        /// <OriginalCompressionParameters>&lt;CompressionParameters>&lt;JpegParameters>&lt;EncodingType>Huffmann&lt;/EncodingType>&lt;Quality>100&lt;/Quality>&lt;EncodingHint>FixedQuality&lt;/EncodingHint>&lt;RestartInterval>0&lt;/RestartInterval>&lt;/JpegParameters>&lt;/CompressionParameters></OriginalCompressionParameters>
        /// </code>
        /// </summary>
        public string OriginalCompressionParameters
        {
            get
            {
                return this.GetValue("OriginalCompressionParameters", string.Empty);
            }

            set
            {
                this.SetValue("OriginalCompressionParameters", value);
            }
        }

        /// <summary>
        /// Gets or sets the current compression parameters as string (JPEG quality setting, Huffmann/Arithm compression type, LZO compression type).
        /// <code>
        ///  <OriginalCompressionParameters>&lt;CompressionParameters>&lt;LzwParameters>&lt;aScaleFactor>0&lt;/aScaleFactor>&lt;/LzwParameters>&lt;/CompressionParameters></OriginalCompressionParameters>
        /// <OriginalCompressionParameters>&lt;CompressionParameters>&lt;LzoParameters>&lt;PreCommitStrip>false&lt;/PreCommitStrip>&lt;/LzoParameters>&lt;/CompressionParameters></OriginalCompressionParameters>
        /// <OriginalCompressionParameters>&lt;CompressionParameters>&lt;JpegParameters>&lt;EncodingType>Huffmann&lt;/EncodingType>&lt;Quality>100&lt;/Quality>&lt;EncodingHint>FixedQuality&lt;/EncodingHint>&lt;RestartInterval>0&lt;/RestartInterval>&lt;/JpegParameters>&lt;/CompressionParameters></OriginalCompressionParameters>
        /// </code>
        /// </summary>
        public string CurrentCompressionParameters
        {
            get
            {
                return this.GetValue("CurrentCompressionParameters", string.Empty);
            }

            set
            {
                this.SetValue("CurrentCompressionParameters", value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the pixel.
        /// </summary>
        /// <value>
        /// The type of the pixel.
        /// </value>
        public PixelType PixelType
        {
            get
            {
                // The TryParse result is ignored. An unknown stored name leaves the out value at
                // default(PixelType), which is not necessarily Gray8; Gray8 applies only when no
                // value is stored.
                Enum.TryParse(this.GetValue("PixelType", nameof(PixelType.Gray8)), out PixelType pixelType);
                return pixelType;
            }

            set
            {
                // Stored by enum name rather than number, so renaming an enum member makes older
                // stored values unreadable by the getter.
                this.SetValue("PixelType", value.ToString());
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a pixel type.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has a pixel type; otherwise, <c>false</c>.
        /// </value>
        public bool HasPixelType => this.HasValue("PixelType");

        /// <summary>
        /// Gets or sets the bit count of a single component of a pixel (a pixels bit count is component bit count multiplied by the number of components).
        /// </summary>
        /// <value>The bit count of a single component of a pixel.</value>
        public int ComponentBitCount
        {
            get
            {
                // 0 means no bit count is stored; check HasComponentBitCount to tell that apart
                // from a real value.
                return this.GetValue("ComponentBitCount", 0);
            }

            set
            {
                this.SetValue("ComponentBitCount", value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a component bit count.
        /// </summary>
        /// <value><c>true</c> if this instance has a component bit count; otherwise, <c>false</c>.</value>
        public bool HasComponentBitCount => this.HasValue("ComponentBitCount");

        /// <summary>
        /// Gets the component high value.
        /// </summary>
        public double ComponentHighValue => PixelHelper.GetMaxValue(this.PixelType);

        /// <summary>
        /// Gets or sets a value indicating whether the document contains original scan data.
        /// If <c>false</c>, the image is the result of an image processing operation. Some
        /// services and dialogs can only work with original scan data.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the document contains original scan data; otherwise, <c>false</c>.
        /// </value>
        public bool OriginalScanData
        {
            get
            {
                // A missing value reads as false, meaning processed data, so services that need
                // original scan data reject metadata that never set this flag.
                return this.GetValue("OriginalScanData", false);
            }

            set
            {
                this.SetValue("OriginalScanData", value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the image.
        /// </summary>
        /// <value>The type of the image.</value>
        public string ImageType
        {
            get
            {
                return this.GetValue("ImageType", string.Empty);
            }

            set
            {
                this.SetValue("ImageType", value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has acquisition date and time.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has acquisition date and time; otherwise, <c>false</c>.
        /// </value>
        public bool HasAcquisitionDateAndTime => this.HasValue("AcquisitionDateAndTime");

        /// <summary>
        /// Gets or sets the acquisition date and time.
        /// </summary>
        public DateTime AcquisitionDateAndTime
        {
            get
            {
                // DateTime.MinValue marks "not set"; test HasAcquisitionDateAndTime instead of
                // comparing against it.
                return this.GetValue("AcquisitionDateAndTime", DateTime.MinValue);
            }

            set
            {
                this.SetValue("AcquisitionDateAndTime", value);
            }
        }

        /// <summary>
        /// Gets or sets the acquisition duration in seconds.
        /// </summary>
        /// <value>The duration.</value>
        public double AcquisitionDuration
        {
            get
            {
                // NaN when no duration is stored, so callers must use double.IsNaN; an equality
                // comparison with NaN is always false.
                return this.GetValue("AcquisitionDuration", Double.NaN);
            }

            set
            {
                this.SetValue("AcquisitionDuration", value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has dimensions.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has dimensions; otherwise, <c>false</c>.
        /// </value>
        public bool HasDimensions => this.dimensions != null;

        /// <summary>
        /// Gets the dimensions.
        /// </summary>
        /// <value>
        /// The dimensions.
        /// </value>
        public DimensionsMetadata Dimensions
        {
            get
            {
                // Touching Dimensions, which SynchronizeFrom always does, is enough to make
                // HasDimensions true.
                this.dimensions ??= new DimensionsMetadata();

                return this.dimensions;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has objective settings.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has objective settings; otherwise, <c>false</c>.
        /// </value>
        public bool HasObjectiveSettings => this.objectiveSettings != null;

        /// <summary>
        /// Gets the objective settings.
        /// </summary>
        /// <value>
        /// The objective settings.
        /// </value>
        public InstrumentObjectiveSettingsMetadata ObjectiveSettings
        {
            get
            {
                this.objectiveSettings ??= new InstrumentObjectiveSettingsMetadata();

                return this.objectiveSettings;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has specimen.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has specimen; otherwise, <c>false</c>.
        /// </value>
        public bool HasSpecimen => this.specimen != null;

        /// <summary>
        /// Gets the specimen.
        /// </summary>
        /// <value>
        /// The specimen.
        /// </value>
        public ImageSpecimenInfoMetadata Specimen
        {
            get
            {
                this.specimen ??= new ImageSpecimenInfoMetadata();

                return this.specimen;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a session.
        /// </summary>
        /// <value><c>true</c> if this instance has a session; otherwise, <c>false</c>.</value>
        public bool HasSession => this.session != null;

        /// <summary>
        /// Gets or sets the session.
        /// </summary>
        public ImageSessionMetadata Session
        {
            get
            {
                this.session ??= new ImageSessionMetadata();

                return this.session;
            }

            set
            {
                // Null is accepted here; the next read of Session then creates a fresh empty
                // session.
                this.session = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has spatial relations.
        /// </summary>
        /// <value><c>true</c> if this instance has spatial relations; otherwise, <c>false</c>.</value>
        public bool HasSpatialRelations => this.spatialRelations != null;

        /// <summary>
        /// Declared non-nullable but marked MaybeNull, because the field is null until
        /// SpatialRelations is first read or loaded.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.MaybeNull]
        private SpatialRelationsMetadata spatialRelations;

        /// <summary>
        /// Gets the spatial relations.
        /// </summary>
        /// <value>The spatial relations.</value>
        public SpatialRelationsMetadata SpatialRelations
        {
            get
            {
                this.spatialRelations ??= CreateSpatialRelations();

                return this.spatialRelations;
            }
        }

        /// <summary>
        /// Gets the microscope.
        /// </summary>
        public InstrumentMicroscopeMetadata? GetMicroscope(InstrumentMetadata? instrumentMetadata)
        {
            // Reads the field rather than the property so that looking up a microscope never
            // creates an empty reference as a side effect.
            if (this.microscopeRef != null)
            {
                string microscopeId = this.microscopeRef.Id;
                if (instrumentMetadata != null && instrumentMetadata.HasMicroscopes)
                {
                    // Returns whatever Find yields for the stored id; null is returned when there
                    // is no reference or no instrument microscopes.
                    return instrumentMetadata.Microscopes.Find(microscopeId);
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the size.
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        /// <param name="size">The size.</param>
        public void SetSize(ImageDimension dimension, int size)
        {
            // Dimensions with no case here are ignored silently and their size stays unchanged.
            switch (dimension)
            {
                case ImageDimension.X:
                    this.SizeX = size;
                    break;
                case ImageDimension.Y:
                    this.SizeY = size;
                    break;
                case ImageDimension.Z:
                    this.SizeZ = size;
                    break;
                case ImageDimension.T:
                    this.SizeT = size;
                    break;
                case ImageDimension.C:
                    this.SizeC = size;
                    break;
                case ImageDimension.R:
                    this.SizeR = size;
                    break;
                case ImageDimension.S:
                    this.SizeS = size;
                    break;
                case ImageDimension.I:
                    this.SizeI = size;
                    break;
                case ImageDimension.B:
                    this.SizeB = size;
                    break;
                case ImageDimension.V:
                    this.SizeV = size;
                    break;
                case ImageDimension.H:
                    this.SizeH = size;
                    break;
                case ImageDimension.M:
                    this.SizeM = size;
                    break;
            }
        }

        /// <summary>
        /// Clear all size properties.
        /// </summary>
        public void ClearSizeProperties()
        {
            // Reset all size values to one if existing.
            if (this.Storage.HasElement("SizeX"))
            {
                // Only sizes that already exist are reset; absent ones stay absent, because their
                // getters already report 1.
                this.SizeX = 1;
            }

            if (this.Storage.HasElement("SizeY"))
            {
                this.SizeY = 1;
            }

            if (this.Storage.HasElement("SizeZ"))
            {
                this.SizeZ = 1;
            }

            if (this.Storage.HasElement("SizeT"))
            {
                this.SizeT = 1;
            }

            if (this.Storage.HasElement("SizeC"))
            {
                this.SizeC = 1;
            }

            if (this.Storage.HasElement("SizeR"))
            {
                this.SizeR = 1;
            }

            if (this.Storage.HasElement("SizeS"))
            {
                this.SizeS = 1;
            }

            if (this.Storage.HasElement("SizeI"))
            {
                this.SizeI = 1;
            }

            if (this.Storage.HasElement("SizeB"))
            {
                this.SizeB = 1;
            }

            if (this.Storage.HasElement("SizeV"))
            {
                this.SizeV = 1;
            }

            if (this.Storage.HasElement("SizeH"))
            {
                this.SizeH = 1;
            }

            if (this.Storage.HasElement("SizeM"))
            {
                this.SizeM = 1;
            }
        }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns>A cloned instance.</returns>
        public InformationImageMetadata Clone()
        {
            // The clone copies the stored values and every sub-store that is currently present,
            // through AddClonedItems.
            var result = new InformationImageMetadata();

            this.AddClonedItems(result);

            return result;
        }

        /// <summary>
        /// Synchronizes with data from an image container.
        /// </summary>
        /// <param name="imageContainer">The image container.</param>
        /// <param name="bounds">The bounds to use. If set to <c>null</c>, the image's bounds are used if image is set.</param>
        public void SynchronizeFrom(IImageContainer imageContainer, SubsetBounds? bounds)
        {
            if (bounds == null && imageContainer != null)
            {
                // A null container with null bounds reaches the loop with null bounds and throws
                // there, after the sizes have already been reset.
                bounds = imageContainer.Bounds;
            }

            // Resetting first means a dimension missing from the new bounds drops back to 1
            // instead of keeping its old size.
            this.ClearSizeProperties();

            // Set specific size properties, if not provided the image is set back to defaults
            foreach (ImageDimensionRange range in bounds!)
            {
                this.SetSize(range.Dimension, range.Size);
            }

            // Runs after the sizes are set, so Dimensions is synchronized from the same bounds
            // that were chosen above.
            this.Dimensions.SynchronizeFrom(imageContainer, bounds);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        protected override void ClearCore()
        {
            // Session is reset here like the other sub-stores.
            base.ClearCore();
            this.dimensions = null;
            this.session = null;
            this.objectiveSettings = null;
            this.specimen = null;
            this.microscopeRef = null;
            this.microscopeSettings = null;
            this.tubeLensReferences = null;
            this.spatialRelations = null;
            this.lookupTableMetadataCollection = null;
        }

        /// <summary>
        /// Adds the cloned items.
        /// </summary>
        /// <param name="store">The target.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            if (store is InformationImageMetadata target)
            {
                if (this.dimensions != null)
                {
                    target.dimensions = this.dimensions.Clone();
                }

                if (this.objectiveSettings != null)
                {
                    target.objectiveSettings = this.objectiveSettings.Clone();
                }

                if (this.specimen != null)
                {
                    target.specimen = this.specimen.Clone();
                }

                if (this.microscopeRef != null)
                {
                    target.microscopeRef = this.microscopeRef.Clone();
                }

                if (this.microscopeSettings != null)
                {
                    target.microscopeSettings = this.microscopeSettings.Clone();
                }

                // An empty collection is not cloned, so the target keeps null and reports
                // HasTubeLensReferences false.
                if (this.tubeLensReferences is { Count: > 0 })
                {
                    target.tubeLensReferences =  this.tubeLensReferences.Clone();
                }

                if (this.session != null)
                {
                    // Goes through the setter, which just stores the clone, matching direct field
                    // assignment.
                    target.Session = this.session.Clone();
                }

                // Copies null as well, so an existing target value is overwritten, unlike the
                // guarded copies above.
                target.spatialRelations = this.spatialRelations?.Clone();

                if (this.lookupTableMetadataCollection is { Count: > 0 })
                {
                    target.lookupTableMetadataCollection = this.lookupTableMetadataCollection.Clone();
                }
            }
        }

        /// <summary>
        /// Loads a single XML element.
        /// </summary>
        /// <param name="st1">The ST1.</param>
        /// <returns><c>True</c> if element is handled, <c>false</c> otherwise.</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // The base class handles the shared elements first; only the names it leaves are
            // dispatched below.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            switch (st1.Name)
            {
                case "Dimensions":
                    // Loading through the public getters creates each sub-store, so any element
                    // present in the XML sets its Has* flag.
                    st1.LoadElementData(this.Dimensions);
                    break;

                case "ObjectiveSettings":
                    st1.LoadElementData(this.ObjectiveSettings);
                    break;

                case "Specimen":
                    st1.LoadElementData(this.Specimen);
                    break;

                case "MicroscopeRef":
                    st1.LoadElementData(this.MicroscopeRef);
                    break;

                case "MicroscopeSettings":
                    st1.LoadElementData(this.MicroscopeSettings);
                    break;

                case "TubeLenses":
                    st1.LoadElementData(this.TubeLensReferences);
                    break;

                case "Session":
                    st1.LoadElementData(this.Session);
                    break;

                case SpatialRelationsXmlElementName:
                    st1.LoadElementData(this.SpatialRelations);
                    break;

                case LookupTablesXmlElementName:
                    st1.LoadElementData(this.LookupTables);
                    break;

                default:
                    // Reporting false leaves an unknown element to the caller instead of consuming
                    // it.
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="st">The storage.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Null fields remove any stale element from the storage, so clearing a sub-store also
            // removes it from saved XML.
            st.SaveElementDataOrRemoveElement("Dimensions", this.dimensions);
            st.SaveElementDataOrRemoveElement("ObjectiveSettings", this.objectiveSettings);
            st.SaveElementDataOrRemoveElement("Specimen", this.specimen);
            st.SaveElementDataOrRemoveElement("MicroscopeRef", this.microscopeRef);
            st.SaveElementDataOrRemoveElement("MicroscopeSettings", this.microscopeSettings);
            st.SaveElementDataOrRemoveElement("TubeLenses", this.tubeLensReferences);
            // The session is written only when it has a SessionId; otherwise the element is
            // removed. Reading Session here creates an empty one when none exists.
            st.SaveElementDataOrRemoveElement("Session", this.Session, this.Session.SessionId.HasValue);
            st.SaveElementDataOrRemoveElement(SpatialRelationsXmlElementName, this.spatialRelations);
            // The lookup tables are written only when at least one exists; an empty collection
            // removes the element.
            st.SaveElementDataOrRemoveElement(LookupTablesXmlElementName, this.LookupTables, this.HasLookupTables);
        }

        /// <summary>
        /// Gets the schema path.
        /// </summary>
        protected override string[] GetSchemaPath()
        {
            // Places this store under an "Image" element.
            return new[] { "Image" };
        }

        /// <summary>
        /// Creates the spatial relations.
        /// </summary>
        private static SpatialRelationsMetadata CreateSpatialRelations()
        {
            return new SpatialRelationsMetadata();
        }
    }
}
