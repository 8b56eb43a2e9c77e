using System;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    public delegate void DocumentEventHandler(object sender, DocumentEventArgs e);
    public delegate void DocumentClosingEventHandler(object sender, DocumentClosingEventArgs e);
    public delegate void DocumentChangedEventHandler(ViewModel sender, DocumentChangedEventArgs e);
    public delegate void DocumentStructureChangedEventHandler(object sender, DocumentStructureChangedEventArgs e);
    public delegate void ScopeEventHandler(object sender, ScopeEventArgs e);
    public delegate void FramePlaneEventHandler(object sender, FramePlaneEventArgs e);
    public delegate void ViewPortChangedEventHandler(object sender, ViewPortChangedEventArgs e);
    public delegate void ViewSelectionEventHandler(ViewSelection sender, ViewSelectionEventArgs e);
    public delegate void ObjectHandler(object sender, ObjectEventArgs e);
    public delegate void ObjectTagHandler(object sender, ObjectTagArgs e);
    public delegate void RegionModifiedEventHandler(object sender, RegionModifiedEventArgs e);
    public delegate void ColorSettingsHandler(object sender, ColorSettingsEventArgs e);
    public delegate void ChannelVisibilityChangedEventHandler(StackViewModel sender, ChannelVisibilityChangedEventArgs e);
    public delegate void ChannelNameEventHandler(object sender, ChannelNameEventArgs e);
    public delegate void ImageBoundsEventHandler(object sender, ImageBoundsEventArgs e);
    public delegate void MetadataEventHandler(object sender, MetadataEventArgs e);
    public delegate void DocumentLockEventHandler(object sender, DocumentLockEventArgs e);

    /// <summary>A document was opened or is about to close.</summary>
    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    /// <summary>A document is about to close; a handler may cancel the close.</summary>
    public class DocumentClosingEventArgs : DocumentEventArgs
    {
        public DocumentClosingEventArgs(Document document, object sourceComponent = null) : base(document)
        {
            SourceComponent = sourceComponent;
        }

        public object SourceComponent { get; }

        public bool Cancel { get; set; }
    }

    /// <summary>The document shown in a viewer changed.</summary>
    public class DocumentChangedEventArgs : EventArgs
    {
        public DocumentChangedEventArgs(Document oldDocument, Document newDocument, object sourceComponent = null)
        {
            OldDocument = oldDocument;
            NewDocument = newDocument;
            SourceComponent = sourceComponent;
        }

        public Document OldDocument { get; }
        public Document NewDocument { get; }
        public object SourceComponent { get; }
    }

    /// <summary>The shown scope changed, or a scope was added to or removed from a document.</summary>
    public class ScopeEventArgs : EventArgs
    {
        public ScopeEventArgs(IImage5D image)
        {
            Image = image;
        }

        public IImage5D Image { get; }
    }

    public enum DocumentStructureChangedType
    {
        ChannelsInserted,
        ChannelsRemoved,
        ChannelsDeleted = ChannelsRemoved,
        PlanesInserted,
        RemovedPlanes,
        FramesInserted,
        RemovedTimePoints
    }

    /// <summary>Channels, planes or frames of a scope were inserted or removed.</summary>
    public partial class DocumentStructureChangedEventArgs : ScopeEventArgs
    {
        public DocumentStructureChangedEventArgs(IImage5D image, DocumentStructureChangedType change, int index, int count) : base(image)
        {
            Change = change;
            Index = index;
            Count = count;
        }

        public DocumentStructureChangedType Change { get; }
        public int Index { get; }
        public int Count { get; }

        public bool IsChannelChange => Change == DocumentStructureChangedType.ChannelsInserted || Change == DocumentStructureChangedType.ChannelsRemoved;
        public bool IsPlaneChange => Change == DocumentStructureChangedType.PlanesInserted || Change == DocumentStructureChangedType.RemovedPlanes;
        public bool IsFrameChange => Change == DocumentStructureChangedType.FramesInserted || Change == DocumentStructureChangedType.RemovedTimePoints;
    }

    /// <summary>The shown frame or plane changed.</summary>
    public class FramePlaneEventArgs : EventArgs
    {
        public FramePlaneEventArgs(int frame, int plane)
        {
            Frame = frame;
            Plane = plane;
        }

        public int Frame { get; }
        public int Plane { get; }
    }

    [Flags]
    public enum ViewPortChange
    {
        ZoomFactor = 1,
        Offset = 2,
        Bounds = 4,
        SceneUnloaded = 8 // the trace tool's preview (086) drops its pointer marker on it; no viewer of the tree raises it
    }

    /// <summary>Zoom, offset or bounds of a viewer changed.</summary>
    public class ViewPortChangedEventArgs : EventArgs
    {
        public ViewPortChangedEventArgs(ViewPortChange change)
        {
            Change = change;
        }

        public ViewPortChange Change { get; }

        public bool Contains(ViewPortChange change)
        {
            return (Change & change) == change;
        }
    }

    /// <summary>A property of the view selection changed.</summary>
    public partial class ViewSelectionEventArgs : EventArgs
    {
        public ViewSelectionEventArgs(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    public enum ObjectChangeType
    {
        Created,
        Added,
        Modified,
        Removed,
        TAG,
        /// <summary>Objects were merged into one.</summary>
        Merged,
        /// <summary>The colour coding of the objects changed.</summary>
        ObjectColorCoding,
        /// <summary>All objects were removed at once.</summary>
        Cleared,
        Changed = Modified,
        Edited = Modified,
        PropertyChange = Modified,
        ObjectMerge = Merged,
        ADD = Added,
        ADDED = Added,
        INSERT = Added,
        CHANGED = Modified,
        Updated = Modified,
        REMOVED = Removed,
        Delete = Removed,
        Deleted = Removed,
        ObjectDeleted = Removed
    }

    /// <summary>What of the objects changed, when the change is a modification.</summary>
    [Flags]
    public enum ObjectModification
    {
        None = 0,
        Name = 1 << 0,
        Type = 1 << 1,
        Points = 1 << 2,
        TAGS = 1 << 3,
        Region = 1 << 4,
        Shape = 1 << 5,
        Geometry = 1 << 6,
        Position = 1 << 7,
        COLORS = 1 << 8,
        Style = 1 << 9,
        Details = 1 << 10,
        Features = 1 << 11,
        Selection = 1 << 12,
        Appearance = 1 << 13,
        Visibility = 1 << 14,
        ClassOnly = 1 << 15,
        ClassAndTags = 1 << 16,
        ObjectColorCodingRule = 1 << 17,
        ObjectAdded = 1 << 18,
        Deleted = 1 << 19,
        Updated = 1 << 20,
        All = (1 << 21) - 1,
        Tags = TAGS,
        Tag = TAGS,
        TagsChanged = TAGS,
        InstanceTags = TAGS,
        Color = COLORS,
        StyleChange = Style
    }

    /// <summary>Objects of a document's object store changed.</summary>
    public partial class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(ObjectChangeType change, long[] objectIds, bool useAnalysis)
        {
            Change = change;
            Modification = ObjectModification.All;
            ObjectIds = objectIds ?? new long[0];
            UseAnalysis = useAnalysis;
        }

        public ObjectEventArgs(ObjectChangeType change, long objectId, bool useAnalysis)
            : this(change, new[] { objectId }, useAnalysis)
        {
        }

        /// <summary>The objects were modified in what the modification names.</summary>
        public ObjectEventArgs(ObjectModification modification, long[] objectIds, bool useAnalysis)
            : this(ObjectChangeType.Modified, objectIds, useAnalysis)
        {
            Modification = modification;
        }

        /// <summary>Any object may have changed: the id list is empty.</summary>
        public static ObjectEventArgs Reset(ObjectModification modification, bool useAnalysis)
        {
            return new ObjectEventArgs(modification, null, useAnalysis);
        }

        public static ObjectEventArgs Reset(bool useAnalysis)
        {
            return Reset(ObjectModification.All, useAnalysis);
        }

        public ObjectChangeType Change { get; }
        public ObjectModification Modification { get; }
        public long[] ObjectIds { get; }
        public bool UseAnalysis { get; }
    }

    /// <summary>The tags of a document's object store (or of its analysis store) changed.</summary>
    public class ObjectTagArgs : EventArgs
    {
        public ObjectTagArgs(bool useAnalysis)
        {
            UseAnalysis = useAnalysis;
        }

        public bool UseAnalysis { get; }
    }

    /// <summary>Pixels of a scope were written: one plane of one frame, or everywhere (Global).</summary>
    public partial class RegionModifiedEventArgs : ScopeEventArgs
    {
        public RegionModifiedEventArgs(IImage5D image, int frame, int plane) : base(image)
        {
            Frame = frame;
            Plane = plane;
        }

        public RegionModifiedEventArgs(IImage5D image) : this(image, -1, -1)
        {
            Global = true;
        }

        public int Frame { get; }
        public int Plane { get; }
        public bool Global { get; }
    }

    /// <summary>The display settings of a channel (or all channels) changed.</summary>
    public partial class ColorSettingsEventArgs : ScopeEventArgs
    {
        public const int ALL_CHANNELS = -1;

        [Flags]
        public enum ChangedSettings
        {
            Range = 1,
            ChannelColor = 2,
            Ctf = 4,
            ChannelVisibility = 8,
            All = Range | ChannelColor | Ctf | ChannelVisibility,
            ALL = All,
            RANGES_CHANGED = Range,
            COLOR_RANGE = Range
        }

        public ColorSettingsEventArgs(IImage5D image, int channel, ChangedSettings causes, bool isChannelChange) : base(image)
        {
            Channel = channel;
            Causes = causes;
            IsChannelChange = isChannelChange;
        }

        public int Channel { get; }
        public ChangedSettings Causes { get; }
        public bool IsChannelChange { get; }

        public bool IncludesChange(ChangedSettings settings) => (Causes & settings) != 0;
    }

    /// <summary>Channels of a viewer were shown or hidden.</summary>
    public class ChannelVisibilityChangedEventArgs : ScopeEventArgs
    {
        public ChannelVisibilityChangedEventArgs(IImage5D image, uint[] visibleChannels) : base(image)
        {
            VisibleChannels = visibleChannels;
        }

        public uint[] VisibleChannels { get; }
    }

    /// <summary>A channel was renamed.</summary>
    public class ChannelNameEventArgs : ScopeEventArgs
    {
        public ChannelNameEventArgs(IImage5D image, int channel) : base(image)
        {
            Channel = channel;
        }

        public int Channel { get; }
    }

    /// <summary>The bounds (offset or size) of a scope changed.</summary>
    public class ImageBoundsEventArgs : ScopeEventArgs
    {
        public ImageBoundsEventArgs(IImage5D image) : base(image)
        {
        }
    }

    /// <summary>A metadata entry of a document was added, changed or removed.</summary>
    public class MetadataEventArgs : EventArgs
    {
        public enum ChangeType
        {
            Added,
            Changed,
            Removed,
            Create = Added,
            Created = Added,
            Edit = Changed,
            Modified = Changed,
            Updated = Changed,
            Replaced = Changed,
            TagsChanged = Changed,
            Delete = Removed,
            Deleted = Removed
        }

        public MetadataEventArgs(long metadataId, ChangeType change)
        {
            MetadataId = metadataId;
            Change = change;
        }

        public long MetadataId { get; }
        public ChangeType Change { get; }
    }

    /// <summary>A document lock was acquired or released.</summary>
    public class DocumentLockEventArgs : EventArgs
    {
        public DocumentLockEventArgs(DocumentLock documentLock)
        {
            DocumentLock = documentLock;
        }

        public DocumentLock DocumentLock { get; }
        public Document Document => DocumentLock.Document;
    }
}
