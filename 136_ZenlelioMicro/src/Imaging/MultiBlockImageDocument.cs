using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.SharedPatterns.Collections;
using Zenlelio.Micro.Storage;
using Zenlelio.Micro.Utilities;

#nullable enable

namespace Zenlelio.Micro.Imaging;

/// <summary>
/// A ImageDocument is in charge to open / or create mltiblockimage files (*.czmblk) and provides
/// functionality to save images to disk. It can hold infinite number of images and has a property "Documents" where all image documents are listed.
/// Saving is done explicitly and the physical images are saved to individual files; the multiblockimage document holds links to those.
/// On document container load, the file names of the contained images are read; the images are opened on demand.
/// It supports the common document methodology like CanExecuteOperation, supporting pathing file list of images hold within
/// (in document explorer), and all document notifications like IsModified.
/// </summary>
[Document]
[PlugIn(typeof(IRegisterFileTypeInfos))]
public class MultiBlockImageDocument : DocumentBase, IXPersistable, IMultiBlockImageDocument, IRegisterFileTypeInfos
{
    public const string Extension = ".czmbi";

    private static int untitledImageCount;
    private static BitmapImage? thumbnailBitmap;

    private readonly ObservableCollection<IMultiBlockItem> docCollection;
    private readonly WeakReadOnlyObservableCollection<IMultiBlockItem> readOnlyDocCollection;
    private bool isModificationLocked;
    /// <summary>
    /// Set in the constructor and replaced on load, so metadata can be read before any block image
    /// is opened.
    /// </summary>
    private IMultiBlockImageMetadata? metadata; // metadata that might already be available without hold data itself

    // Holds the given number of least recently used block images
    private const int DefaultLruQueueSize = 25;
    /// <summary>
    /// The LRU is a ring buffer of block indices; -1 marks an unused slot. A size of 1 or less
    /// disables it entirely (lruList stays null).
    /// </summary>
    private int lruQueueSize;
    private List<int>? lruList;
    private int curLruIndex;
    private bool lruListHasChanged;

    public MultiBlockImageDocument()
        : this(DefaultLruQueueSize)
    {
    }

    PropertyStore propertyStore = new();

    public MultiBlockImageDocument(int lengthOfLruList)
        : base("MultiBlockImage")
    {
        metadata = new MultiBlockImageDocumentMetadata();
        docCollection = [];
        InitializeLruQueue(lengthOfLruList);
        readOnlyDocCollection = new WeakReadOnlyObservableCollection<IMultiBlockItem>(docCollection);
    }

    void IRegisterFileTypeInfos.RegisterFileTypeInfos(IFileTypeInfoPoolService fileTypeInfoPoolService)
    {
        var filterString = "Image files";
        fileTypeInfoPoolService.AddInfo(new FileTypeInfo("czmbi", "Zenlelio Multi Block Image Files", typeof(MultiBlockImageDocument), filterString,
                                                         FileTypeUsage.CanBeOpened | FileTypeUsage.IsDataFile, typeof(MultiBlockImageDocument)));
    }

    public void SetDefaultNameForCategory(string namingCategory, string additionalToken)
    {
        IIndexedNameProviderService indexedNameService = ApplicationServiceProvider.Instance.GetService<IIndexedNameProviderService>();
        if (indexedNameService.IndexedNames.Contains(namingCategory))
        {
            Name = indexedNameService.IndexedNames[namingCategory].CreateNewName(additionalToken, string.Empty);
        }
        else
        {
            Name = "Untitled" + (++untitledImageCount).ToString();
        }
    }

    public void AssociateCzmblkFile(string filename)
    {
        FileInfo = new FileInfo(filename);
    }

    public void Save(System.Threading.CancellationToken token)
    {
        SaveContainedImages(token);
    }

    public void SaveToXml(IXStorage st)
    {
        if (st == null)
        {
            throw new ArgumentNullException(nameof(st));
        }

        // Do some XML magic to get the string representation of the DOM, and merge this into the storage afterwards
        var xmlContent = st.StorageElement as XElement ?? new XElement("tmp");
        using (XmlWriter xmlWriter = xmlContent.CreateWriter())
        {
            WriteXml(xmlWriter);
        }
        if (xmlContent != st.StorageElement)
        {
            st.RemoveNodes();
            st.MergeXmlContent(new XStorage(xmlContent));
        }
    }

    public void LoadFromXml(IXStorage st)
    {
        LoadFromXml(string.Empty, st);
    }

    public void LoadFromXml(string basePath, IXStorage st)
    {
        IEnumerable<MultiBlockmageDocumentMetadataXmlPersistence.DocumentItems> loadedDocuments = MultiBlockmageDocumentMetadataXmlPersistence.LoadDocumentsFromXml(st);

        // The LRU holds indices into docCollection, so it must be reset together with the
        // collection; otherwise stale indices would keep unrelated blocks from eviction.
        docCollection.Clear();
        ClearLruQueue();

        foreach (MultiBlockmageDocumentMetadataXmlPersistence.DocumentItems documentItem in loadedDocuments)
        {
            string path = documentItem.Path;
            // Relative block paths are resolved against the folder of the container file; rooted
            // paths are kept as they are.
            if (!Path.IsPathRooted(documentItem.Path) && !string.IsNullOrEmpty(basePath))
            {
                path = Path.Combine(basePath, path);
            }

            docCollection.Add(new MultiBlockItemImpl() { FileName = path });
        }

        Metadata = MultiBlockmageDocumentMetadataXmlPersistence.LoadGroupingFromXml(st);
        OnPropertyChanged("MultiBlockDocuments");
    }

    public override bool CanExecuteOperation(DocumentBaseOperation operation)
    {
        switch (operation)
        {
            case DocumentBaseOperation.ApplyOperators:
            case DocumentBaseOperation.InsertOperator:
            case DocumentBaseOperation.RemoveOperator:
            {
                return false;
            }
        }

        return true;
    }

    protected override bool CanSaveAsCore(IStorageItem storageItem)
    {
        // We can't change the file path, but may be able to save a copy of image (if we implement this feature)
        return Equals(StorageItem, storageItem);
    }

    protected override void OpenCore(IStorageItem storageItem, bool readOnly, bool loadOnDemand)
    {
        var localFileName = storageItem.GetLocalFileNameOrThrowNotSupported(this);
        var path = Path.GetDirectoryName(localFileName);

        // reset modified state, since the state might have been changed by new / adding entries while loading...
        NoSetModified(() =>
        {
            XPersistableExtensions.LoadFromXmlFile(x => LoadFromXml(path!, x), storageItem);
        });
    }

    protected override void SaveCore(IStorageItem storageItem, bool saveCopy)
    {
        SaveContainedImages(System.Threading.CancellationToken.None);
    }

    protected override object? GetThumbnailCore()
    {
        if (thumbnailBitmap == null)
        {
            // A single frozen bitmap is shared by all instances; Freeze makes it usable from
            // threads other than the one that created it.
            thumbnailBitmap = new BitmapImage(new Uri("pack://application:,,,/Zenlelio.Micro.Imaging;component/Imaging/_multiblockImage/czmblk.png")); // czmblk, czlmblk
            thumbnailBitmap.Freeze();
        }
        return thumbnailBitmap;
    }

    protected override void Dispose(bool disposing)
    {
        if (docCollection != null)
        {
            foreach (var item in docCollection)
            {
                // Locked documents are left undisposed; only unlocked ones are disposed here.
                if (item != null && item.ImageDocument != null && !item.ImageDocument.IsLocked)
                {
                    item.ImageDocument.Dispose();
                }
            }
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Tries to set "IsModified" flag. It doesn't suceed, if the Document is currently locked! This method can be used to control
    /// the modified flag independently from contained documents state.
    /// </summary>
    /// <param name="isModified">indicates, if document contents are modified.</param>
    private void SetIsModified(bool isModified)
    {
        if (!isModificationLocked)
        {
            IsModified = isModified;
        }
    }

    /// <summary>
    /// Executes the specified delegate without modifying "IsModified" state...
    /// </summary>
    /// <param name="a">delegate for an action that is expected not to change the IsModified state.</param>
    private void NoSetModified(System.Action a)
    {
        // Restores the previous lock state instead of false, so nested calls don't unlock an outer
        // NoSetModified early.
        bool lockModified = isModificationLocked;
        isModificationLocked = true;
        try
        {
            a();
        }
        finally
        {
            isModificationLocked = lockModified;
        }
    }

    private class MultiBlockItemImpl : IMultiBlockItem
    {
        private ImageDocument? imageDocument;
        /// <summary>
        /// An evicted document is kept only weakly: it stays reachable until collected, and is
        /// reopened by EnsureLoaded after that.
        /// </summary>
        private System.WeakReference<ImageDocument>? evictedImageDocument;

        public MultiBlockItemImpl(IMultiBlockItem mbi)
        {
            this.ImageDocument = mbi.ImageDocument;
            this.FileName = mbi.FileName;
        }

        public MultiBlockItemImpl()
        {
            this.ImageDocument = null;
            this.FileName = null;
        }

        public ImageDocument? ImageDocument
        {
            get
            {
                ImageDocument? image = imageDocument;
                if (image == null)
                {
                    // Until the garbage collector runs, a document that was evicted is still
                    // returned from here.
                    evictedImageDocument?.TryGetTarget(out image);
                }
                return image;
            }
            set
            {
                imageDocument = value;
            }
        }

        public string? FileName { get; set; }

        public void Evict()
        {
            var im = imageDocument;
            if (im != null)
            {
                imageDocument = null;    // save and prevent further access
                evictedImageDocument = new(im);
            }
        }

        public void Unevict()
        {
            if (imageDocument == null)
            {
                // Goes through the getter to recover a still-alive evicted document and pin it
                // strongly again.
                var im = this.ImageDocument;
                if (im != null)
                {
                    imageDocument = im;
                    evictedImageDocument = null;
                }
            }
        }
    }

    public WeakReadOnlyObservableCollection<IMultiBlockItem> MultiBlockItems => readOnlyDocCollection;

    public IPropertyBag TransientPropertyStore => propertyStore;

    public IMultiBlockImageMetadata? Metadata
    {
        get => metadata;

        private set
        {
            if (metadata != value)
            {
                metadata = value;
                OnPropertyChanged("Metadata");
            }
        }
    }

    /// <summary>
    /// Add a single cziblock file name to the MultiImage Document.
    /// </summary>
    /// <param name="filename">
    /// File name of the cziblock file, possibly including the full path.
    /// </param>
    /// <returns>
    /// Index to the just added document info in the internal list of documents.
    /// </returns>
    public int AppendDocument(string filename)
    {
        int a = docCollection.Count;
        docCollection.Add(new MultiBlockItemImpl() { FileName = filename });
        return a;
    }

    /// <summary>
    /// Adds a new entry with the given filename to the internal document list, with the constraint that it must not
    /// have been added before.
    /// </summary>
    /// <param name="filename">the filename to be added.</param>
    /// <returns>an index to the newly added filename.</returns>
    /// <remarks>This method is O(n) in time and space, do not use it when loading a lot of elements!</remarks>
    public int AppendDocumentIfNotAlreadyPresent(string filename)
    {
        // linear search, since arrays and ManagedType arrays can not use the Custom BinarySearch(IComparer)
        int index = docCollection.FindIndex(doc => doc.FileName == filename);
        if (index >= 0)
        {
            return index;
        }

        return AppendDocument(filename);
    }

    /// <summary>
    /// Replaces an image document within the MultiBlockImageDocument that might have been constructed temporarily and empty
    /// more or less, by freshly re-opening the document with the settings useMapping = true, readOnly = true, useOnDemandLoad = true and
    /// useAdditionalPreviewFile = false.
    /// </summary>
    /// <param name="index">
    /// Index of the image document to be reloaded (or reopened); a negative value reloads all documents.
    /// </param>
    public void ReloadImageDocumentIfNeeded(int index)
    {
        if (index < 0)
        {
            // reload all documents
            var count = docCollection.Count;
            for (int i = 0; i < count; ++i)
            {
                ReloadImageDocumentIfNeeded(i);
            }
        }
        else
        {
            IMultiBlockItem item = docCollection[index];
            var mbi = item as MultiBlockItemImpl;

            // Only documents already in memory are reopened; unloaded entries stay unloaded until
            // EnsureLoaded.
            if (item.ImageDocument != null)
            {
                ImageOpeningOptions imageOpeningOptions = new()
                {
                    UseSharedPixelAccess = true,
                    UseFileMapping = true,
                    IsReadOnly = true,
                    IsLoadOnDemand = true,
                    UseAdditionalPreviewFile = false
                };
                item.ImageDocument.Open(new FileStorageItem(item.FileName!), imageOpeningOptions);
            }
        }
    }

    /// <summary>
    /// Ensures document is loaded, loads it if needed. Update LRU list at each access.
    /// </summary>
    /// <param name="index">Index of the document to be loaded.</param>
    public void EnsureLoaded(int index)
    {
        IMultiBlockItem item = docCollection[index];
        MultiBlockItemImpl? mbi = item as MultiBlockItemImpl;

        if (mbi != null)
        {
            // Must run before the null check so that a still-alive evicted document is reused
            // instead of being opened a second time.
            mbi.Unevict();
        }

        if (item.ImageDocument == null)
        {
            // ensure mutable format
            if (mbi == null)
            {
                // Entries of another IMultiBlockItem type are wrapped so that their document can
                // be set and evicted.
                mbi = new MultiBlockItemImpl(item);
                docCollection[index] = mbi;
            }

            ImageDocument imageDocument = new();
            ImageOpeningOptions imageOpeningOptions = new()
            {
                UseSharedPixelAccess = true,
                UseFileMapping = true,
                IsReadOnly = true,
                IsLoadOnDemand = true,
                UseAdditionalPreviewFile = false
            };
            imageDocument.Open(new FileStorageItem(item.FileName!), imageOpeningOptions);
            // The handler is attached by weak reference, so it does not by itself keep this
            // container alive.
            imageDocument.WeakPropertyChanged += OnContainedDocumentPropertyChanged;
            mbi.ImageDocument = imageDocument;
        }

        // Add just to LRU queue
        AddToLruQueue(index);
    }

    /// <summary>
    /// Replaces least recently used images with Image Documents that might have been constructed temporarily and empty
    /// more or less. Reload the image documents only, whenever requested...
    /// </summary>
    public void EvictLeastRecentlyUsedDocuments()
    {
        InternalEvictLeastRecentlyUsed();
    }

    public void SetMetadata(IMultiBlockImageMetadata newMetadata)
    {
        Metadata = newMetadata;
    }

    #region document implementation

    /// <summary>
    /// Cares about modification state of each contained document, in order to update the state of the MultiBlockDocument accordingly.
    /// </summary>
    /// <param name="sender">
    /// An ImageDocument instance.
    /// </param>
    /// <param name="e">
    /// Event info - for ImageDocument only, if property changed event is IsModified.
    /// </param>
    private void OnContainedDocumentPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is ImageDocument doc)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || string.CompareOrdinal(e.PropertyName, "IsModified") == 0)
            {
                if (doc.IsModified)
                {
                    SetIsModified(true);
                }
                else
                {
                    EvaluateModifiedStateFromContainedItems();
                }
            }
        }
    }

    private void EvaluateModifiedStateFromContainedItems()
    {
        foreach (IMultiBlockItem item in MultiBlockItems)
        {
            ImageDocument? d = item.ImageDocument;
            if (d != null && d.IsModified)
            {
                SetIsModified(true);
                return;
            }
        }
        SetIsModified(false);
    }

    private void SaveContainedImages(System.Threading.CancellationToken token)
    {
        foreach (IMultiBlockItem item in MultiBlockItems)
        {
            ImageDocument? d = item.ImageDocument;
            if (d != null)
            {
                if (d.IsModified)
                {
                    d.Save();
                }
            }
            // Checked after each item, so a cancel leaves earlier items saved and skips resetting
            // IsModified.
            token.ThrowIfCancellationRequested();
        }
        SetIsModified(false);
    }

    #endregion

    #region Image Interface implementation

    /// <inheritdoc />
    public SubsetBounds Bounds => new();

    #endregion
    #region LRU

    private void InitializeLruQueue(int lruMaxSize)
    {
        if (lruMaxSize > 1)
        {
            lruQueueSize = lruMaxSize;
            lruList = new List<int>(lruQueueSize);
            lruList.AddRange(Enumerable.Repeat(-1, lruQueueSize));
            curLruIndex = 0;
            lruListHasChanged = false;
        }
        else
        {
            lruList = null;
        }
    }

    private void ClearLruQueue()
    {
        if (lruList == null)
        {
            return;
        }

        for (int i = 0; i < lruList.Count; i++)
        {
            lruList[i] = -1;
        }
        curLruIndex = 0;
    }

    private void AddToLruQueue(int index)
    {
        if (lruList == null)
        {
            return;
        }

        // Only consecutive repeats are skipped; an index accessed again later takes an extra slot,
        // so fewer than lruQueueSize distinct blocks may be retained.
        if (lruList[curLruIndex] == index)
        {
            // this is the element that is processed most recently - nothing will change
            return;
        }

        // Add the new index to the lru queue
        int nextLruIndex = curLruIndex + 1;
        if (nextLruIndex >= lruQueueSize)
        {
            nextLruIndex = 0;
        }

        // Overwrites the oldest slot. Example: size 25 keeps the 25 most recent accesses.
        lruList[nextLruIndex] = index;
        curLruIndex = nextLruIndex;
        lruListHasChanged = true;
    }

    private void InternalEvictLeastRecentlyUsed()
    {
        // Skips the full scan when nothing was accessed since the last eviction.
        if (lruList == null || !lruListHasChanged)
        {
            return;
        }

        for (int mbiIndex = 0; mbiIndex < docCollection.Count; ++mbiIndex)
        {
            var mbi = docCollection[mbiIndex] as MultiBlockItemImpl;
            // Modified documents are kept even when they are outside the LRU, because eviction
            // does not save them.
            if (mbi != null
                && mbi.ImageDocument != null
                && !mbi.ImageDocument.IsModified    // must not throw away modified documents, since we do not save them..
                && !lruList.Contains(mbiIndex))
            {
                mbi.Evict();
            }
        }
        lruListHasChanged = false;
    }

    #endregion

    #region CZMBI File I/O

    /// <summary>
    /// Writes a complete multiblockdocument .czmbi file. Provides information about it's internal metadata, and the referenced
    /// multi block documents.
    /// </summary>
    /// <param name="czmbiFileName">
    /// File name for the new .czmbi file, including the absolute or relative path. If filenames for the contained
    /// multi block files are relative, they refer to the location provided in this file name.
    /// </param>
    /// <param name="cziFileNames">
    /// File names for all cziblocks that are registered within this multiblock document. File paths will be calculated
    /// relative to the czimb file that will be written.
    /// </param>
    /// <param name="multiBlockImageMetadata">
    /// Metadata of the multiblock document that is written along with the file names.
    /// </param>
    /// <param name="doNotModifyFilenames">
    /// When set to true, the file names will not be modified - they are believed as relative to the original file path that is given.
    /// </param>
    public static void WriteToXmlFile(string czmbiFileName, IEnumerable<string> cziFileNames, IMultiBlockImageMetadata? multiBlockImageMetadata, bool doNotModifyFilenames = false)
    {
        using (Stream stream = new FileStream(czmbiFileName, FileMode.Create))
        {
            XmlWriterSettings settings = new()
            {
                Indent = true,
                OmitXmlDeclaration = false,
                Encoding = Encoding.UTF8
            };

            IEnumerable<string> files;

            var pathFrom = new FileInfo(czmbiFileName);

            if (doNotModifyFilenames)
            {
                files = cziFileNames;
            }
            else
            {
                // Paths are made relative to the .czmbi file so that the container and its blocks
                // can be moved together.
                files = cziFileNames.Select(item => new { item, finfo = new FileInfo(item) }).Select(a => PathHelper.GetRelativePath(pathFrom, a.finfo));
            }

            using (XmlWriter w = XmlWriter.Create(stream, settings))
            {
                WriteXml(w, files, multiBlockImageMetadata);
            }
        }
    }

    public static void WriteXml(XmlWriter xmlWriter, IEnumerable<string> cziFileNames, IMultiBlockImageMetadata? multiBlockImageMetadata)
    {
        xmlWriter.WriteStartElement("MultiImageDocument");
        xmlWriter.WriteAttributeString("version", "1.0");
        MultiBlockmageDocumentMetadataXmlPersistence.Write(multiBlockImageMetadata, xmlWriter);
        WriteDocuments(xmlWriter, cziFileNames);

        // End element: MultiImageDocument
        xmlWriter.WriteEndElement();
    }

    public void WriteXml(XmlWriter xmlWriter)
    {
        // Assumes every item has a file name; a null name would be written into the XML as an
        // empty Document element.
        WriteXml(xmlWriter, MultiBlockItems.Select(x => x.FileName!), this.Metadata);
    }

    public void WriteToXmlFile(string czmbiFileName)
    {
        WriteToXmlFile(czmbiFileName, MultiBlockItems.Select(item => item.FileName!), this.Metadata);
    }

    private static void WriteDocuments(XmlWriter xmlWriter, IEnumerable<string> fileNames)
    {
        xmlWriter.WriteStartElement("Documents");

        // iterate through the list of documents
        foreach (string s in fileNames)
        {
            xmlWriter.WriteStartElement("Document");
            xmlWriter.WriteString(s);

            // end element: Document
            xmlWriter.WriteEndElement();
        }
        // end element: Documents collection
        xmlWriter.WriteEndElement();
    }
    #endregion
}
