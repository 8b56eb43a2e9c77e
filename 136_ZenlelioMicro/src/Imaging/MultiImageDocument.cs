/*
 * A document type that holds a grid of image documents in an ArrangedDocumentCollection and stores
 * it as an XML file. It registers its file extension with the file type pool. It keeps its own
 * IsModified flag in step with the collection's "ModificationId" change notifications. While a
 * file is being opened, those notifications are ignored so that loading does not mark the document
 * as modified.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Imaging
{
    [DocumentAttribute]
    [PlugIn(typeof(IRegisterFileTypeInfos))]
    public class MultiImageDocument : DocumentBase, IRegisterFileTypeInfos, IXPersistable
    {
        #region Fields

        /// <summary>
        /// Shared by all instances, so fallback names keep counting across documents: Untitled1,
        /// then Untitled2, and so on.
        /// </summary>
        private static int untitledImageCount;

        /// <summary>
        /// Created on the first thumbnail request and then reused by every instance.
        /// </summary>
        private static BitmapImage thumbnailBitmap;

        /// <summary>
        /// The file extension
        /// </summary>
        public static readonly string Extension = ".czspl";

        #endregion Fields

        #region Private Fields

        /// <summary>
        /// Always assigned through InternalSetArrangedDocuments, so that the PropertyChanged
        /// subscription always follows the current collection.
        /// </summary>
        private ArrangedDocumentCollection arrangedDocuments;

        /// <summary>
        /// Set only for the duration of OpenCore.
        /// </summary>
        private bool isModificationLocked;

        #endregion Private Fields

        #region Constructor

        /// <summary>
        /// Creates a multi-image document instance.
        /// </summary>
        public MultiImageDocument()
            : base("MultiImage")
        {
        }

        #endregion

        #region Public

        /// <summary>
        /// Gets a reference to the collections ArrangedDocument object.
        /// </summary>
        public ArrangedDocumentCollection ArrangedDocuments
        {
            get
            {
                // The getter never returns null. After Dispose clears the field, a later read
                // creates a new, empty collection.
                if (arrangedDocuments == null)
                {
                    InternalSetArrangedDocuments(new ArrangedDocumentCollection());
                }

                return arrangedDocuments;
            }
            set
            {
                // Assigning the same instance again does nothing, so no duplicate subscription and
                // no redundant notification.
                if (!Object.ReferenceEquals(arrangedDocuments, value))
                {
                    InternalSetArrangedDocuments(value);
                    OnPropertyChanged("ArrangedDocuments");
                }
            }
        }

        #endregion

        #region IRegisterFileTypeInfos

        void IRegisterFileTypeInfos.RegisterFileTypeInfos(IFileTypeInfoPoolService fileTypeInfoPoolService)
        {
            const string shortFileDialogFormatsLocID = "Image files";
            FileTypeInfo czSplFile = new FileTypeInfo(
                                      "czspl",
                                      "Zenlelio Multi Image Files",
                                      typeof(MultiImageDocument),
                                      shortFileDialogFormatsLocID,
                                      FileTypeUsage.ForDocuments | FileTypeUsage.ImageFile,
                                      typeof(MultiImageDocument));

            fileTypeInfoPoolService.AddInfo(czSplFile);
        }

        #endregion IRegisterFileTypeInfos

        #region Public Methods

        /// <summary>
        /// Uses the dynamic placement overload, which may add rows or columns and rearrange the
        /// grid.
        /// </summary>
        public void AddDocument(ImageDocument document)
        {
            this.ArrangedDocuments.Add(document);
        }

        public void SetDefaultNameForCategory(string namingCategory, string additionalToken)
        {
            IIndexedNameProviderService indexedNameProviderService = ApplicationServiceProvider.Instance.GetService<IIndexedNameProviderService>();

            // A known naming category takes its name from the indexed name service; any other
            // category falls back to the static counter.
            if (indexedNameProviderService.IndexedNames.Contains(namingCategory))
            {
                this.Name = indexedNameProviderService.CreateNewName(namingCategory, this, additionalToken, string.Empty);
            }
            else
            {
                untitledImageCount++;
                this.Name = "Untitled" + untitledImageCount;
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // The whole collection is written as a single "ArrangedDocuments" element.
            st.SaveElementData("ArrangedDocuments", ArrangedDocuments);
        }

        public void LoadFromXml(IXStorage st)
        {
            // Loads into the collection the getter returns, so the existing instance is reused and
            // a new one is created only when none exists.
            st.LoadElementData("ArrangedDocuments", ArrangedDocuments);
        }

        #endregion

        #region DocumentBase

        protected override bool CanSaveAsCore(IStorageItem storageItem)
        {
            // Save As is allowed only to storage items that have the .czspl extension.
            return storageItem.HasExtension(Extension);
        }

        protected override void OpenCore(IStorageItem storageItem, bool readOnly, bool loadOnDemand)
        {
            try
            {
                // Set before loading and cleared in finally, so a failed load does not leave
                // modification tracking switched off.
                isModificationLocked = true;
                this.LoadFromXmlFile(storageItem);
            }
            finally
            {
                isModificationLocked = false;
            }
        }

        protected override void SaveCore(IStorageItem storageItem, bool saveCopy)
        {
            this.SaveToXmlFile("MultiImageDocument", storageItem);
        }

        protected override object GetThumbnailCore()
        {
            if (thumbnailBitmap == null)
            {
                // Freeze makes the shared bitmap immutable, so it can be used from any thread.
                thumbnailBitmap = new BitmapImage(new Uri("pack://application:,,,/Zenlelio.Micro.Imaging;component/Imaging/_multiImage/czspl.png"));
                thumbnailBitmap.Freeze();
            }

            return thumbnailBitmap;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Passing null detaches the PropertyChanged handler from the current collection and
            // drops the reference to it.
            InternalSetArrangedDocuments(null);
        }

        #endregion DocumentBase

        #region Private Methods

        private void InternalSetArrangedDocuments(ArrangedDocumentCollection arrangedDocuments)
        {
            if (this.arrangedDocuments != null)
            {
                // Unsubscribe first, so that a replaced collection can no longer mark this
                // document as modified.
                this.arrangedDocuments.PropertyChanged -= ArrangedDocumentsPropertyChanged;
            }

            this.arrangedDocuments = arrangedDocuments;

            if (this.arrangedDocuments != null)
            {
                this.arrangedDocuments.PropertyChanged += ArrangedDocumentsPropertyChanged;
            }
        }

        private void ArrangedDocumentsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this property name marks the document modified; other notifications, such as
            // RowCount or Items, are ignored here.
            if (e.PropertyName == "ModificationId")
            {
                SetIsModified(true);
            }
        }

        private void SetIsModified(bool isModified)
        {
            if (!isModificationLocked)
            {
                this.IsModified = isModified;
            }
        }

        #endregion Private Methods
    }
}
