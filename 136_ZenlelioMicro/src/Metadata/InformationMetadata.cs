using System;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Provides information metadata.
    /// </summary>
    public class InformationMetadata : MetadataStore
    {
        /// <summary>
        /// One shared array is returned for every call, so a caller that modifies it changes the
        /// path for all instances.
        /// </summary>
        private static string[] schemaPath = { "Information" };

        private InformationUserMetadata? user;
        private InformationInstitutionMetadata? institution;
        private InformationDocumentMetadata? document;
        private InformationImageMetadata? image;
        private InformationEnvironmentMetadata? environment;
        private InformationApplicationMetadata? application;
        private InstrumentMetadata? instrument;
        private ProcessingMetadata? processing;
        private TimelineTracksMetadataCollection? timelineTracks;
        private InformationViewerSettingsMetadata? viewerSettings;

        /// <summary>
        /// Gets a value indicating whether [has viewer settings].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [has viewer settings]; otherwise, <c>false</c>.
        /// </value>
        public bool HasViewerSettings => this.viewerSettings != null;

        /// <summary>
        /// Gets a value indicating whether this instance has image.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has image; otherwise, <c>false</c>.
        /// </value>
        public bool HasImage => this.image != null;

        /// <summary>
        /// Gets a value indicating whether this instance has instrument.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has instrument; otherwise, <c>false</c>.
        /// </value>
        public bool HasInstrument => this.instrument != null;

        /// <summary>
        /// Gets a value indicating whether this instance has institution.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has institution; otherwise, <c>false</c>.
        /// </value>
        public bool HasInstitution => this.institution != null;

        /// <summary>
        /// Gets a value indicating whether this instance has application.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has application; otherwise, <c>false</c>.
        /// </value>
        public bool HasApplication => this.application != null;

        /// <summary>
        /// Gets a value indicating whether this instance has processing.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has processing; otherwise, <c>false</c>.
        /// </value>
        public bool HasProcessing => this.processing != null;

        /// <summary>
        /// Gets a value indicating whether this instance has user.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has user; otherwise, <c>false</c>.
        /// </value>
        public bool HasUser => this.user != null;

        /// <summary>
        /// Gets a value indicating whether this instance has document.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has document; otherwise, <c>false</c>.
        /// </value>
        public bool HasDocument => this.document != null;

        /// <summary>
        /// Gets a value indicating whether this instance has timeline tracks.
        /// </summary>
        /// <value><c>true</c> if this instance has timeline tracks; otherwise, <c>false</c>.</value>
        public bool HasTimelineTracks => this.timelineTracks != null;

        /// <summary>
        /// Gets the user.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        public InformationUserMetadata User
        {
            get
            {
                this.user ??= new InformationUserMetadata();
                return this.user;
            }
        }

        /// <summary>
        /// Gets the institution.
        /// </summary>
        /// <value>
        /// The institution.
        /// </value>
        public InformationInstitutionMetadata Institution
        {
            get
            {
                this.institution ??= new InformationInstitutionMetadata();
                return this.institution;
            }
        }

        /// <summary>
        /// Gets the environment.
        /// </summary>
        /// <value>
        /// The environment.
        /// </value>
        public InformationEnvironmentMetadata Environment
        {
            get
            {
                this.environment ??= new InformationEnvironmentMetadata();
                return this.environment;
            }
        }

        /// <summary>
        /// Gets the application.
        /// </summary>
        /// <value>
        /// The application.
        /// </value>
        public InformationApplicationMetadata Application
        {
            get
            {
                this.application ??= new InformationApplicationMetadata();
                return this.application;
            }
        }

        /// <summary>
        /// Gets the document.
        /// </summary>
        /// <value>
        /// The document.
        /// </value>
        public InformationDocumentMetadata Document
        {
            get
            {
                this.document ??= new InformationDocumentMetadata();

                return this.document;
            }

            set
            {
                // A null assignment is ignored, so this setter can never make HasDocument false.
                if (value != null)
                {
                    this.document = value;
                }
            }
        }

        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        public InformationImageMetadata Image
        {
            get
            {
                this.image ??= new InformationImageMetadata();
                return this.image;
            }
        }

        /// <summary>
        /// Gets the instrument.
        /// </summary>
        /// <value>
        /// The instrument.
        /// </value>
        public InstrumentMetadata Instrument
        {
            get
            {
                this.instrument ??= new InstrumentMetadata();

                return this.instrument;
            }
        }

        /// <summary>
        /// Gets the processing.
        /// </summary>
        /// <value>
        /// The processing.
        /// </value>
        public ProcessingMetadata Processing
        {
            get
            {
                this.processing ??= new ProcessingMetadata();

                return this.processing;
            }
        }

        /// <summary>
        /// Gets the timeline tracks.
        /// </summary>
        /// <value>The timeline tracks.</value>
        public TimelineTracksMetadataCollection TimelineTracks
        {
            get
            {
                this.timelineTracks ??= new TimelineTracksMetadataCollection();

                return this.timelineTracks;
            }
        }

        /// <summary>
        /// Gets the image viewer settings.
        /// </summary>
        /// <value>
        /// The viewer settings.
        /// </value>
        public InformationViewerSettingsMetadata ViewerSettings
        {
            get
            {
                this.viewerSettings ??= new InformationViewerSettingsMetadata();

                return this.viewerSettings;
            }
        }

        /// <summary>
        /// Clears the processing metadata.
        /// </summary>
        public void ClearProcessing()
        {
            // Only the processing store can be dropped individually; it is recreated empty on the
            // next Processing read.
            this.processing = null;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public InformationMetadata Clone()
        {
            InformationMetadata result = new();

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
            // Only image sizes and dimensions follow the container; the other sub-stores are left
            // unchanged.
            this.Image.SynchronizeFrom(imageContainer, bounds);
        }

        /// <summary>
        /// Loads a single XML element.
        /// </summary>
        /// <param name="st1">The ST1.</param>
        /// <returns><c>True</c> if element is handled, <c>false</c> otherwise.</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            switch (st1.Name)
            {
                case "User":
                    st1.LoadElementData(this.User);
                    break;

                case "Institution":
                    st1.LoadElementData(this.Institution);
                    break;

                case "Environment":
                    st1.LoadElementData(this.Environment);
                    break;

                case "Application":
                    st1.LoadElementData(this.Application);
                    break;

                case "Document":
                    st1.LoadElementData(this.Document);
                    break;

                case "Image":
                    st1.LoadElementData(this.Image);
                    break;

                case "Processing":
                    st1.LoadElementData(this.Processing);
                    break;

                case "Instrument":
                    st1.LoadElementData(this.Instrument);
                    break;

                case "TimelineTracks":
                    st1.LoadElementData(this.TimelineTracks);
                    break;

                case "ViewerSettings":
                    st1.LoadElementData(this.ViewerSettings);
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="target">The target.</param>
        protected override void SaveToXmlCore(IXStorage target)
        {
            base.SaveToXmlCore(target);

            target.SaveElementDataOrRemoveElement("User", this.user);
            target.SaveElementDataOrRemoveElement("Institution", this.institution);
            target.SaveElementDataOrRemoveElement("Environment", this.environment);
            target.SaveElementDataOrRemoveElement("Application", this.application);
            target.SaveElementDataOrRemoveElement("Document", this.document);
            target.SaveElementDataOrRemoveElement("Image", this.image);
            target.SaveElementDataOrRemoveElement("Instrument", this.instrument);
            target.SaveElementDataOrRemoveElement("Processing", this.processing);
            // Null fields remove stale elements so that cleared sub-stores do not remain in the
            // saved XML.
            target.SaveElementDataOrRemoveElement("ViewerSettings", this.viewerSettings);

            // Unlike the other sub-stores, a null timeline collection does not remove an existing
            // element, so an old TimelineTracks node remains in the storage.
            if (this.timelineTracks != null)
            {
                target.SaveElementData("TimelineTracks", this.timelineTracks);
            }
        }

        /// <summary>
        /// Adds the cloned items.
        /// </summary>
        /// <param name="store">The target.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            if (store is InformationMetadata target)
            {
                if (this.user != null)
                {
                    target.user = this.user.Clone();
                }

                if (this.institution != null)
                {
                    target.institution = this.institution.Clone();
                }

                if (this.environment != null)
                {
                    target.environment = this.environment.Clone();
                }

                if (this.application != null)
                {
                    target.application = this.application.Clone();
                }

                if (this.document != null)
                {
                    target.document = this.document.Clone();
                }

                if (this.image != null)
                {
                    target.image = this.image.Clone();
                }

                if (this.instrument != null)
                {
                    target.instrument = this.instrument.Clone();
                }

                if (this.processing != null)
                {
                    target.processing = this.processing.Clone();
                }

                if (this.timelineTracks != null)
                {
                    target.timelineTracks = this.timelineTracks.Clone();
                }

                // Viewer settings are cloned but not merged in MergeCore.
                if (this.viewerSettings != null)
                {
                    target.viewerSettings = this.viewerSettings.Clone();
                }
            }
        }

        /// <summary>
        /// Merges with another metadata store.
        /// </summary>
        /// <param name="other">The metadata store to merge with, may be <c>null</c>.</param>
        protected override void MergeCore(MetadataStore? other)
        {
            base.MergeCore(other);

            if (other is InformationMetadata infoMetadata)
            {
                // The hardware setting node is replaced by the other store's XML content rather
                // than merged element by element, so local children are cleared first.
                if (infoMetadata.Storage.HasElement("HardwareSetting"))
                {
                    // We have to clear the easy merge-node because we merge the xml and not the xstorage
                    IXStorage localHardwareSetting = this.Storage.OpenElement("HardwareSetting");
                    localHardwareSetting.RemoveNodes();

                    localHardwareSetting.MergeAddXmlContent(infoMetadata.Storage.OpenElement("HardwareSetting"));
                }

                // Institution, environment, application, instrument, timeline tracks and viewer
                // settings are not merged. These calls also create empty local sub-stores when
                // they are absent on either side.
                this.User.Merge(infoMetadata.User);
                this.Document.Merge(infoMetadata.Document);
                this.Image.Merge(infoMetadata.Image);

                // The typed merge comes first; afterwards a raw XML merge adds content that the
                // typed merge does not carry.
                this.Processing.Merge(infoMetadata.Processing);

                // Temporary storages used only for the XML round trip; the names given to them are
                // not read back.
                XStorage xstorageProcessing = new("tmp");
                XStorage xstorageLocalProcessing = new("tmp");

                infoMetadata.Processing.SaveToXml(xstorageProcessing);
                this.Processing.SaveToXml(xstorageLocalProcessing);
                xstorageLocalProcessing.MergeXmlContent(xstorageProcessing);
                // Reloading replaces the local processing store with the XML-merged result, so the
                // order of these four steps matters.
                this.Processing.LoadFromXml(xstorageLocalProcessing);
            }
        }

        protected override string[] GetSchemaPath()
        {
            return schemaPath;
        }
    }
}
