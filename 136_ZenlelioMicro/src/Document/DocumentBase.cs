using System.Globalization;
using System;
using System.ComponentModel;
using System.IO;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Storage;

namespace Zenlelio.Micro.Document
{
    /// <summary>
    /// Operations a document may refuse.
    /// </summary>
    public enum DocumentBaseOperation
    {
        ApplyOperators,
        InsertOperator,
        RemoveOperator,
        Save,
        SaveAs,
        Close,
    }

    public class DocumentOpenEventArgs : EventArgs
    {
        public DocumentOpenEventArgs(IStorageItem storageItem, bool succeeded, bool isPreview)
        {
            StorageItem = storageItem;
            Succeeded = succeeded;
            IsPreview = isPreview;
        }

        public IStorageItem StorageItem { get; }

        public bool Succeeded { get; }

        public bool IsPreview { get; }
    }

    public class DocumentSaveEventArgs : EventArgs
    {
        public DocumentSaveEventArgs(IStorageItem oldStorageItem, IStorageItem newStorageItem, bool saveCopy)
        {
            OldStorageItem = oldStorageItem;
            NewStorageItem = newStorageItem;
            SaveCopy = saveCopy;
        }

        public IStorageItem OldStorageItem { get; }

        public IStorageItem NewStorageItem { get; }

        public bool SaveCopy { get; }
    }

    public class DocumentCloseEventArgs : EventArgs
    {
        public DocumentCloseEventArgs(DocumentBase document)
        {
            Document = document;
        }

        public DocumentBase Document { get; }
    }

    /// <summary>
    /// How a document is saved in the background.
    /// </summary>
    public class DocumentSavingOptions
    {
        public bool ReportProgress { get; set; }
    }

    /// <summary>
    /// The base of the documents: the storage item a document is opened from and saved to, its
    /// name, its modified state, the open/save/close sequence and the change events. Derived
    /// documents read and write their content in <see cref="OpenCore"/> and <see cref="SaveCore(IStorageItem, bool)"/>.
    /// </summary>
    public abstract class DocumentBase : BindableObject, IDisposable, ILockable
    {
        private readonly LockableSupport lockable = new LockableSupport();
        private IStorageItem storageItem;
        private string name;
        private bool isModified;
        private bool isReadOnly;
        private bool dataChangedPending;

        /// <param name="documentType">The kind of document, such as "Image" or "Scaling".</param>
        protected DocumentBase(string documentType)
        {
            DocumentType = documentType;
        }

        public event EventHandler DataChanged;

        /// <summary>The kind of document, such as "Image" or "Scaling".</summary>
        public string DocumentType { get; }

        /// <summary>The extension (with dot) a new file of this document gets.</summary>
        public string DefaultExtension { get; set; }

        public event EventHandler<DocumentOpenEventArgs> Opened;

        public event EventHandler<DocumentSaveEventArgs> Saved;

        public event EventHandler<DocumentCloseEventArgs> Closed;

        private readonly List<(WeakReference Target, System.Reflection.MethodInfo Method)> weakClosedHandlers = new List<(WeakReference, System.Reflection.MethodInfo)>();

        /// <summary>Raised with <see cref="Closed"/>; holds its handlers through weak references, so it does not keep the subscribers alive.</summary>
        public event EventHandler<DocumentCloseEventArgs> WeakClosed
        {
            add
            {
                lock (weakClosedHandlers)
                {
                    foreach (EventHandler<DocumentCloseEventArgs> single in value.GetInvocationList())
                    {
                        weakClosedHandlers.Add((single.Target == null ? null : new WeakReference(single.Target), single.Method));
                    }
                }
            }

            remove
            {
                lock (weakClosedHandlers)
                {
                    foreach (EventHandler<DocumentCloseEventArgs> single in value.GetInvocationList())
                    {
                        int index = weakClosedHandlers.FindIndex(h => h.Method == single.Method && (h.Target == null ? single.Target == null : ReferenceEquals(h.Target.Target, single.Target)));
                        if (index >= 0)
                        {
                            weakClosedHandlers.RemoveAt(index);
                        }
                    }
                }
            }
        }

        /// <summary>The storage item the document was opened from or last saved to; null for a new document.</summary>
        public IStorageItem StorageItem
        {
            get => storageItem;
            protected set
            {
                if (!Equals(storageItem, value))
                {
                    storageItem = value;
                    OnPropertyChanged(nameof(StorageItem));
                    OnPropertyChanged(nameof(FileName));
                }
            }
        }

        /// <summary>The local file of the document, or null.</summary>
        public string FileName => storageItem?.LocalFileName;

        /// <summary>The local file of the document, or null when it has none.</summary>
        public FileInfo FileInfo
        {
            get => string.IsNullOrEmpty(FileName) ? null : new FileInfo(FileName);
            set => StorageItem = value == null ? null : new FileStorageItem(value.FullName);
        }

        /// <summary>Marks the document as changed since it was opened or saved.</summary>
        public new void SetModified() => IsModified = true;

        /// <summary>The document-level metadata (title, author, ...).</summary>
        public InformationDocumentMetadata GetDocumentMetadata() => GetDocumentMetadataCore();

        /// <summary>The name shown for the document; the storage item's name unless one was set.</summary>
        public string Name
        {
            get => name ?? storageItem?.Name;
            set => SetProperty(ref name, value);
        }

        public new bool IsModified
        {
            get => isModified;
            set => SetProperty(ref isModified, value);
        }

        public bool IsReadOnly
        {
            get => isReadOnly;
            protected set => SetProperty(ref isReadOnly, value);
        }

        public bool IsDisposed { get; private set; }

        public void Lock(Access access) => lockable.Lock(access);

        public void Unlock(Access access) => lockable.Unlock(access);

        public virtual bool CanExecuteOperation(DocumentBaseOperation operation) => true;

        public bool CanOpen(IStorageItem storageItem) => CanOpenCore(storageItem);

        public bool CanSaveAs(IStorageItem storageItem) => CanSaveAsCore(storageItem);

        public void Open(IStorageItem storageItem)
        {
            Open(storageItem, false);
        }

        public virtual void Open(IStorageItem storageItem, bool readOnly)
        {
            if (storageItem == null)
            {
                throw new ArgumentNullException(nameof(storageItem));
            }

            OpenCore(storageItem, readOnly, false);
            IsReadOnly = readOnly;
            InternalEndOpen(storageItem, EventArgs.Empty);
        }

        public void Save()
        {
            if (storageItem == null)
            {
                throw new InvalidOperationException("The document has no storage item yet; use SaveAs.");
            }

            SaveAs(storageItem);
        }

        /// <summary>Saves the document into the file of the given name.</summary>
        public void SaveAs(string fileName)
        {
            SaveAs(new FileStorageItem(fileName));
        }

        public void SaveAs(IStorageItem target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            if (!CanSaveAsCore(target))
            {
                throw new NotSupportedException(string.Format("{0} cannot be saved as '{1}'.", GetType().Name, target.UserFriendlyUriString));
            }

            IStorageItem old = storageItem;
            OnBeginSave(target);
            SaveCore(target, false);
            SetEndOpenState(target);
            IsModified = false;
            OnEndSave();
            OnSaved(new DocumentSaveEventArgs(old, target, false));
        }

        public void SaveCopy(IStorageItem target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            OnBeginSave(target);
            SaveCore(target, true);
            OnEndSave();
            OnSaved(new DocumentSaveEventArgs(storageItem, target, true));
        }

        public object GetThumbnail() => GetThumbnailCore();

        public ProgressInfo GetProgressInfo() => GetProgressInfoCore();

        /// <summary>Releases the files the document holds open.</summary>
        public void CloseFiles() => CloseFilesCore();

        public void Close()
        {
            CloseFiles();
            var closeArgs = new DocumentCloseEventArgs(this);
            Closed?.Invoke(this, closeArgs);
            RaiseWeakClosed(closeArgs);
            Dispose();
        }

        private void RaiseWeakClosed(DocumentCloseEventArgs e)
        {
            (WeakReference Target, System.Reflection.MethodInfo Method)[] handlers;
            lock (weakClosedHandlers)
            {
                weakClosedHandlers.RemoveAll(h => h.Target != null && !h.Target.IsAlive);
                handlers = weakClosedHandlers.ToArray();
            }

            foreach (var (target, method) in handlers)
            {
                object instance = target?.Target;
                if (target == null || instance != null)
                {
                    method.Invoke(instance, new object[] { this, e });
                }
            }
        }

        public void RaiseDataChanged()
        {
            RaiseDataChanged(GetDefaultDataChangedEventArgs());
        }

        protected void RaiseDataChanged(EventArgs e)
        {
            if (AreEventsFrozen)
            {
                dataChangedPending = true;
                return;
            }

            RaiseDataChangedOverride(e ?? GetDefaultDataChangedEventArgs());
        }

        protected bool IsDataChangedNull() => DataChanged == null;

        protected virtual EventArgs GetDefaultDataChangedEventArgs() => EventArgs.Empty;

        protected virtual void RaiseDataChangedOverride(EventArgs e)
        {
            OnDataChanged(e);
        }

        protected virtual void OnDataChanged(EventArgs e)
        {
            DataChanged?.Invoke(this, e);
        }

        protected override void FreezeEventsCore(bool freeze)
        {
            base.FreezeEventsCore(freeze);
            if (!freeze && !AreEventsFrozen && dataChangedPending)
            {
                dataChangedPending = false;
                RaiseDataChangedOverride(GetDefaultDataChangedEventArgs());
            }
        }

        /// <summary>Takes the storage item as the document's own after an open or save.</summary>
        protected void SetEndOpenState(IStorageItem storageItem)
        {
            StorageItem = storageItem;
        }

        /// <summary>Ends an open: takes the storage item, clears the modified state and raises the events.</summary>
        protected void InternalEndOpen(IStorageItem storageItem, EventArgs dataChangedEventArgs)
        {
            SetEndOpenState(storageItem);
            IsModified = false;
            OnEndOpen();
            RaiseDataChanged(dataChangedEventArgs);
            OnOpened(new DocumentOpenEventArgs(storageItem, true, false));
        }

        protected virtual void OnOpened(DocumentOpenEventArgs e) => Opened?.Invoke(this, e);

        protected virtual void OnSaved(DocumentSaveEventArgs e) => Saved?.Invoke(this, e);

        protected virtual void OnEndOpen()
        {
        }

        protected virtual void OnBeginSave(IStorageItem storageItem)
        {
        }

        protected virtual void OnEndSave()
        {
        }

        protected virtual bool CanOpenCore(IStorageItem storageItem) => storageItem != null && storageItem.Exists();

        protected virtual bool CanSaveAsCore(IStorageItem storageItem) => storageItem != null;

        protected abstract void OpenCore(IStorageItem storageItem, bool readOnly, bool loadOnDemand);

        protected abstract void SaveCore(IStorageItem storageItem, bool saveCopy);

        protected virtual object GetThumbnailCore() => null;

        protected virtual bool GetHasRatingCore() => false;

        protected virtual bool CanSaveAsyncCore() => false;

        protected virtual ProgressInfo GetProgressInfoCore() => ProgressInfo.Zero;

        protected virtual void CloseFilesCore()
        {
        }

        /// <summary>The document-level metadata (title, author, ...).</summary>
        public InformationDocumentMetadata DocumentMetadata
        {
            get => GetDocumentMetadataCore();
            set => SetDocumentMetadataCore(value);
        }

        /// <summary>Deletes the document's file, to the recycle bin where asked and possible.</summary>
        public void DeleteFile(bool shouldUseRecycleBin) => DeleteFileCore(shouldUseRecycleBin);

        /// <summary>Moves the document's file to a new storage item.</summary>
        public void RenameFile(IStorageItem newStorageItem) => RenameFileCore(newStorageItem);

        private InformationDocumentMetadata documentMetadata;

        protected virtual InformationDocumentMetadata GetDocumentMetadataCore() => documentMetadata ?? (documentMetadata = new InformationDocumentMetadata());

        protected virtual void SetDocumentMetadataCore(InformationDocumentMetadata newDocumentMetadata)
        {
            documentMetadata = newDocumentMetadata;
        }

        /// <summary>The save done by the background worker of an asynchronous save.</summary>
        protected virtual void AsyncSaveWorkerDoWorkCore(IStorageItem storage, bool saveCopy, DocumentSavingOptions options)
        {
            SaveCore(storage, saveCopy);
        }

        protected virtual void DeleteFileCore(bool shouldUseRecycleBin)
        {
            if (!shouldUseRecycleBin || !storageItem.TryDeleteRestorable())
            {
                storageItem.Delete();
            }
        }

        protected virtual void RenameFileCore(IStorageItem newStorageItem)
        {
            CloseFiles();
            File.Move(storageItem.GetLocalFileNameOrThrowNotSupported(this), newStorageItem.GetLocalFileNameOrThrowNotSupported(this));
            SetEndOpenState(newStorageItem);
        }

        private bool isDataModified;
        private bool isMetadataModified;
        private long size;

        /// <summary>True while no change events are raised (set through a suppression scope of the document).</summary>
        protected bool SuppressAllEvents { get; set; }

        /// <summary>True when the pixel data changed since the document was opened or saved.</summary>
        public bool IsDataModified
        {
            get => isDataModified;
            set
            {
                if (SetProperty(ref isDataModified, value) && value)
                {
                    IsModified = true;
                }
            }
        }

        /// <summary>True when the metadata changed since the document was opened or saved.</summary>
        public bool IsMetadataModified
        {
            get => isMetadataModified;
            set
            {
                if (SetProperty(ref isMetadataModified, value) && value)
                {
                    IsModified = true;
                }
            }
        }

        /// <summary>True for a document whose file is a temporary one (not yet saved by the user).</summary>
        public bool IsTempFile { get; set; }

        /// <summary>True when the document must be opened again from its file before further use.</summary>
        public bool IsReOpenRequired { get; private set; }

        /// <summary>The size of the document's data in bytes.</summary>
        public long Size => size;

        /// <summary>Raised before the document is opened again from its file.</summary>
        public event EventHandler BeforeReOpenDocument;

        /// <summary>Raised when a save ends, with its error if it failed.</summary>
        public event EventHandler<AsyncCompletedEventArgs> SaveCompleted;

        protected void SetSize(long newSize)
        {
            if (size != newSize)
            {
                size = newSize;
                OnPropertyChanged(nameof(Size));
            }
        }

        protected void SetReOpenRequired(bool required)
        {
            IsReOpenRequired = required;
        }

        protected void RaiseBeforeReOpenDocument(EventArgs e)
        {
            BeforeReOpenDocument?.Invoke(this, e);
        }

        /// <summary>Gives the document the default name of its type ("Image", "Image 2", ... are left to the name provider).</summary>
        protected void SetDefaultName()
        {
            Name = DocumentType;
        }

        /// <summary>The storage item of a URI or file name.</summary>
        protected IStorageItem ResolveUri(string uriString)
        {
            if (string.IsNullOrEmpty(uriString))
            {
                throw new ArgumentException("No file name given.", nameof(uriString));
            }

            var resolver = ApplicationServiceProvider.Instance?.TryGetService<IUriResolverService>();
            if (resolver != null)
            {
                return resolver.Resolve(uriString);
            }

            return new FileStorageItem(uriString.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(uriString).LocalPath : uriString);
        }

        /// <summary>Throws the error of a file name the document cannot be opened or saved with.</summary>
        protected static void ThrowInvalidFileNameException(string fileName)
        {
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The file '{0}' has no known image format.", fileName), nameof(fileName));
        }

        /// <summary>Starts an open: takes the read-only state; an incremental open keeps the current content.</summary>
        protected void InternalStartOpen(IStorageItem storageItem, bool readOnly, bool isIncrementalOpen)
        {
            IsReadOnly = readOnly;
            if (!isIncrementalOpen)
            {
                IsReOpenRequired = false;
            }
        }

        /// <summary>Starts a save; false when the document cannot be saved to the target (then nothing is done).</summary>
        protected bool InternalStartSave(IStorageItem target)
        {
            IStorageItem effectiveTarget = target ?? storageItem;
            if (effectiveTarget == null || !CanSaveAsCore(effectiveTarget))
            {
                return false;
            }

            OnBeginSave(effectiveTarget);
            return true;
        }

        /// <summary>
        /// Ends a save: on success the target becomes the document's storage item (unless a copy
        /// was saved) and the modified state is cleared; the completion is raised in both cases,
        /// and a failure is thrown again.
        /// </summary>
        protected void InternalEndSave(IStorageItem target, bool saveCopy, Exception error)
        {
            IStorageItem effectiveTarget = target ?? storageItem;
            OnEndSave();
            if (error == null)
            {
                IStorageItem old = storageItem;
                if (!saveCopy)
                {
                    SetEndOpenState(effectiveTarget);
                    IsDataModified = false;
                    IsMetadataModified = false;
                    IsModified = false;
                    IsTempFile = false;
                }

                OnSaved(new DocumentSaveEventArgs(old, effectiveTarget, saveCopy));
            }

            SaveCompleted?.Invoke(this, new AsyncCompletedEventArgs(error, false, effectiveTarget));
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>Saves in the background; <see cref="SaveCompleted"/> tells the outcome.</summary>
        protected void InternalBeginSave(IStorageItem target, bool saveCopy, DocumentSavingOptions options)
        {
            if (!InternalStartSave(target))
            {
                return;
            }

            System.Threading.Tasks.Task.Run(() =>
            {
                Exception error = null;
                try
                {
                    AsyncSaveWorkerDoWorkCore(target ?? storageItem, saveCopy, options);
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                try
                {
                    InternalEndSave(target, saveCopy, error);
                }
                catch (Exception)
                {
                    // The failure was handed to SaveCompleted.
                }
            });
        }

        public void Dispose()
        {
            if (!IsDisposed)
            {
                Dispose(true);
                IsDisposed = true;
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Zenlelio.Micro.Document
{
    /// <summary>
    /// Marks a class as a document type of the application.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DocumentAttribute : Attribute
    {
    }
}
