/*
 * Holds the shared view state of an image, which is four sets of subset bounds and nine change
 * counters, and defines the open, read, write and close sequence that a transport subclass fills
 * in. Open derives a normalized channel name and stores it with the watcher flag, then calls
 * OpenCore. Read and Write serialize callers on a private lock and then call the core methods,
 * which do nothing in this class. The same state can be saved to and loaded from XML storage, and
 * RaiseDataChanged lets a subclass notify listeners.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Zenlelio.Micro.Imaging.Sharing;

public class CommunicationChannel : IDisposable, IXPersistable, IXmlSerializable
{
    /// <summary>
    /// Only Read and Write take this lock. Subclasses cannot see it, so any locking inside the core
    /// methods needs a lock of their own.
    /// </summary>
    private readonly object accessLock = new object();

    /// <summary>
    /// These backing fields stay null until they are first read or assigned. The property getters
    /// below create an empty SubsetBounds on demand.
    /// </summary>
    private SubsetBounds bounds;
    private SubsetBounds previewBounds;
    private SubsetBounds activeBounds;
    private SubsetBounds dirtyBounds;
 
    internal const int MaxPath = 260;
    // Make sure that the channel name + '_INFO' < MaxPath (=260).
    // This is a rule that Windows API imposes on us.
    internal const int MaxChannelPath = 254;

    #region Life time
    ~CommunicationChannel()
    {
        Dispose(false);
    }
    #endregion

    #region Delegates and Events
    public event EventHandler<EventArgs> DataChanged;
    #endregion

    #region Public properties

    public SubsetBounds ActiveBounds
    {
        // The getter never returns null. A null field, including one set to null through the
        // setter, is replaced by a fresh SubsetBounds on the next read, and that instance is kept.
        get => activeBounds ?? (activeBounds = new SubsetBounds());
        set => activeBounds = value;
    }

    public SubsetBounds Bounds
    {
        get => bounds ?? (bounds = new SubsetBounds());
        set => bounds = value;
    }

    public SubsetBounds PreviewBounds
    {
        get => previewBounds ?? (previewBounds = new SubsetBounds());
        set => previewBounds = value;
    }

    public SubsetBounds DirtyBounds
    {
        get => dirtyBounds ?? (dirtyBounds = new SubsetBounds());
        set => dirtyBounds = value;
    }

    /// <summary>
    /// Only Open sets this, and it stores the normalized form produced by MakeChannelName, not the
    /// name the caller passed.
    /// </summary>
    public string ChannelName { get; private set; }
    public bool IsWatcherEnabled { get; private set; }

    /// <summary>
    /// These are plain counters with no logic in this class. They are copied as they are by the
    /// ReadCore and WriteCore overrides and by the XML methods.
    /// </summary>
    public int ActiveBoundsUpdateCounter { get; set; }
    public int BoundsUpdateCounter { get; set; }
    public int DirtyBoundsUpdateCounter { get; set; }
    public int PreviewBoundsUpdateCounter { get; set; }
    public int StructureChangedCounter { get; set; }
    public int IncrementalStructureChangedCounter { get; set; }
    public int PreviewStructureChangedCounter { get; set; }
    public int MetadataChangedCounter { get; set; }
    public int ActiveSubBlockMetadataChangedCounter { get; set; }

    #endregion
    #region Methods

    /// <summary>
    /// The name is normalized exactly as Open does it, so a check and a later Open with the same
    /// argument refer to the same channel. The base implementation always reports false.
    /// </summary>
    public bool IsChannelAvailable(string name)
    {
        var channelName = MakeChannelName(name);
        return IsChannelAvailableCore(channelName);
    }

    /// <summary>
    /// Both values must be set before OpenCore runs, because the core implementation reads
    /// ChannelName and IsWatcherEnabled.
    /// </summary>
    public void Open(string name, bool enableWatcher)
    {
        ChannelName = MakeChannelName(name);
        IsWatcherEnabled = enableWatcher;
        OpenCore();
    }

    /// <summary>
    /// Unlike Read and Write, Close does not take the lock.
    /// </summary>
    public void Close()
    {
        CloseCore();
    }

    /// <summary>
    /// The lock is held for the whole of ReadCore, so two threads using this instance never read
    /// into the properties at the same time.
    /// </summary>
    public void Read()
    {
        lock (this.accessLock)
        {
            ReadCore();
        }
    }

    public void Write()
    {
        lock (this.accessLock)
        {
            WriteCore();
        }
    }

    /// <summary>
    /// Follows the standard dispose pattern. The virtual Dispose(true) releases managed resources,
    /// and suppressing finalization stops the finalizer from calling Dispose(false) later.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);  
    }

    /// <summary>
    /// This class is a no-op transport by default; a subclass overrides these methods to move the
    /// state somewhere else.
    /// </summary>
    protected virtual bool IsChannelAvailableCore(string name) => false;
    protected virtual void OpenCore() {}
    protected virtual void CloseCore() {}
    protected virtual void ReadCore() {}
    protected virtual void WriteCore() {}
    protected virtual void Dispose(bool disposing) { }

    #endregion
    #region Events

    /// <summary>
    /// Copying the delegate to a local means that a handler removed on another thread between the
    /// null check and the call cannot cause a NullReferenceException. Handlers run on whatever
    /// thread calls this method.
    /// </summary>
    public void RaiseDataChanged()
    {
        var handler = DataChanged;
        handler?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #region IXPersistable

    /// <summary>
    /// Bounds are loaded into the instances returned by the getters. Each counter passes its
    /// current value as the default, so an element missing from storage leaves that part of the
    /// state unchanged.
    /// </summary>
    public void LoadFromXml(IXStorage st)
    {
        if (st.HasElement("Bounds"))
            st.LoadElementData("Bounds", Bounds);

        if (st.HasElement("ActiveBounds"))
            st.LoadElementData("ActiveBounds", ActiveBounds);

        if (st.HasElement("PreviewBounds"))
            st.LoadElementData("PreviewBounds", PreviewBounds);

        if (st.HasElement("DirtyBounds"))
            st.LoadElementData("DirtyBounds", DirtyBounds);

        BoundsUpdateCounter = st.GetElementValue("BoundsUpdateCounter", BoundsUpdateCounter);
        PreviewBoundsUpdateCounter = st.GetElementValue("PreviewBoundsUpdateCounter", PreviewBoundsUpdateCounter);
        DirtyBoundsUpdateCounter = st.GetElementValue("DirtyBoundsUpdateCounter", DirtyBoundsUpdateCounter);
        StructureChangedCounter = st.GetElementValue("StructureChangedCounter", StructureChangedCounter);
        IncrementalStructureChangedCounter = st.GetElementValue("IncrementalStructureChangedCounter",
            IncrementalStructureChangedCounter);
        PreviewStructureChangedCounter = st.GetElementValue("PreviewStructureChangedCounter",
            PreviewStructureChangedCounter);
        MetadataChangedCounter = st.GetElementValue("MetadataChangedCounter", MetadataChangedCounter);
        ActiveSubBlockMetadataChangedCounter = st.GetElementValue("ActiveSubBlockMetadataChangedCounter",
            ActiveSubBlockMetadataChangedCounter);

        ActiveBoundsUpdateCounter = st.GetElementValue("ActiveBoundsUpdateCounter", ActiveBoundsUpdateCounter);
    }

    /// <summary>
    /// Writes every element that LoadFromXml reads: the four bounds and the nine counters.
    /// </summary>
    public void SaveToXml(IXStorage st)
    {
        st.SaveElementData("Bounds", Bounds);
        st.SaveElementData("PreviewBounds", PreviewBounds);
        st.SaveElementData("DirtyBounds", DirtyBounds);
        st.SetElementValue("BoundsUpdateCounter", BoundsUpdateCounter);
        st.SetElementValue("PreviewBoundsUpdateCounter", PreviewBoundsUpdateCounter);
        st.SetElementValue("DirtyBoundsUpdateCounter", DirtyBoundsUpdateCounter);
        st.SetElementValue("StructureChangedCounter", StructureChangedCounter);
        st.SetElementValue("IncrementalStructureChangedCounter", IncrementalStructureChangedCounter);
        st.SetElementValue("MetadataChangedCounter", MetadataChangedCounter);
        st.SetElementValue("PreviewStructureChangedCounter", PreviewStructureChangedCounter);
        st.SaveElementData("ActiveBounds", ActiveBounds);
        st.SetElementValue("ActiveBoundsUpdateCounter", ActiveBoundsUpdateCounter);
        st.SetElementValue("ActiveSubBlockMetadataChangedCounter", ActiveSubBlockMetadataChangedCounter);
    }

    #endregion

    #region IXmlSerializable

    /// <summary>
    /// IXmlSerializable expects GetSchema to return null when no schema is provided.
    /// </summary>
    public XmlSchema GetSchema()
    {
        return null;
    }

    public void ReadXml(XmlReader reader)
    {
        XPersistableExtensions.ReadXmlContent(this, reader);
    }

    public void WriteXml(XmlWriter writer)
    {
        XPersistableExtensions.WriteXmlContent(this, writer);
    }

    #endregion

    #region Private helpers

    /// <summary>
    /// Hashes the UTF-16 bytes of the string with MD5 and joins the bytes in uppercase hex without
    /// zero padding. For example, byte 0x0A adds "A" and 0xFF adds "FF", so the result is 16 to 32
    /// characters long.
    /// </summary>
    private static string GetMD5(string myString)
    {
        using (var md5 = MD5.Create())
        {
            var arr = Encoding.Unicode.GetBytes(myString);
            byte[] array = md5.ComputeHash(arr);
            string ret = null;
            for (int i = 0; i < array.Length; i++)
            {
                ret = (ret + array[i].ToString("X"));
            }
            return ret;
        }
    }

    /// <summary>
    /// Replaces backslashes and colons with underscores, upper-cases the result and appends
    /// "_INFO", so "c:\img\a.czi" becomes "C__IMG_A.CZI_INFO". A name longer than MaxChannelPath
    /// instead uses the hash of the upper-cased original name, with its backslashes and colons
    /// kept, plus "_INFO".
    /// </summary>
    private static string MakeChannelName(string name)
    {
        var newName =
            name.Replace('\\', '_')
                .Replace(':', '_')
                .ToUpperInvariant()
            + "_INFO";

        if (newName.Length > MaxChannelPath)
        {
            newName = GetMD5(name.ToUpperInvariant()) + "_INFO";
        }

        return newName;
    }
    #endregion
}
