using System;
using calnera.ImageAbstraction;

namespace calnera.browser.commands
{
    /// <summary>
    /// A command that changes the structure or data of a document's image stack. The change is
    /// made in a revision of its own: undo goes back to the revision before it, redo to the
    /// revision after it (a revision's state is the one it had when it was left).
    /// </summary>
    public abstract class CoreRevisionCommand : UndoableCommand
    {
        private uint m_revision;
        private uint m_revisionAfter;
        private bool m_executed;

        protected CoreRevisionCommand(Document document)
            : base(document, ChangeType.Data | ChangeType.Modifying)
        {
        }

        /// <summary>Makes the change in the stack; false when nothing was changed.</summary>
        protected abstract bool executeCore(ImageStackPtr imageStack);

        /// <summary>Tells the document's listeners about the change (undone: it was taken back).</summary>
        protected abstract void fireChanged(bool undone);

        public override bool canExecute()
        {
            return Document != null && !Document.IsReadOnly && Document.TryGetImageStack().NotNull;
        }

        public override bool execute()
        {
            ImageStackPtr imageStack = Document.TryGetImageStack();
            if (imageStack.IsNull)
                return false;
            m_revision = imageStack.GetCurrentRevision();
            imageStack.CreateNewRevision();
            bool changed = executeCore(imageStack);
            m_revisionAfter = imageStack.CreateNewRevision();
            if (!changed)
                return false;
            m_executed = true;
            fireChanged(false);
            return true;
        }

        public override bool canUndo()
        {
            return m_executed;
        }

        public override bool undo()
        {
            ImageStackPtr imageStack = Document.TryGetImageStack();
            if (!m_executed || imageStack.IsNull)
                return false;
            imageStack.Undo(m_revision);
            m_executed = false;
            fireChanged(true);
            return true;
        }

        public override bool redo()
        {
            ImageStackPtr imageStack = Document.TryGetImageStack();
            if (m_executed || imageStack.IsNull)
                return false;
            imageStack.Redo(m_revisionAfter);
            m_executed = true;
            fireChanged(false);
            return true;
        }

        /// <summary>The native scope of an image of the document (found by its id).</summary>
        protected ScopeBasePtr GetScope(ImageStackPtr imageStack, IImage5D image)
        {
            return image == null ? ScopeBasePtr.Zero : imageStack.GetScope(image.Id);
        }

        /// <summary>The image of the document with the scope id; null without image container.</summary>
        protected IImage5D GetImage(string scopeId)
        {
            return scopeId == null ? null : Document.ImageContainer?.GetImage(scopeId);
        }
    }

    /// <summary>
    /// Receives the scope a command creates; <see cref="Scope"/> follows undo and redo.
    /// </summary>
    public class ScopeBasePtrReference
    {
        /// <summary>The id of the created scope; null until it is created.</summary>
        public string ScopeId { get; internal set; }

        /// <summary>The document the scope was created in.</summary>
        public Document Document { get; internal set; }

        /// <summary>The native scope while it exists in the stack.</summary>
        public ScopeBasePtr ScopePtr
        {
            get
            {
                ImageStackPtr imageStack = Document?.TryGetImageStack() ?? ImageStackPtr.Zero;
                return ScopeId == null || imageStack.IsNull ? ScopeBasePtr.Zero : imageStack.GetScope(ScopeId);
            }
        }

        /// <summary>The image of the created scope while it exists; null otherwise.</summary>
        public IImage5D Scope => ScopePtr.IsNull ? null : Document.ImageContainer?.GetImage(ScopeId);
    }

    /// <summary>Adds a scope (image set) to the document.</summary>
    public class AddScopeCommand : CoreRevisionCommand
    {
        private readonly ScopeBasePtrReference m_reference;
        private readonly ScopeDescription m_description;

        public AddScopeCommand(Document document, ScopeBasePtrReference reference, ScopeDescription description)
            : base(document)
        {
            m_reference = reference ?? new ScopeBasePtrReference();
            m_description = description;
        }

        /// <summary>A scope of the size of the document's default plane with one frame and plane.</summary>
        public AddScopeCommand(Document document, ScopeBasePtrReference reference, string scopeId, PixelType pixelType, int channels)
            : this(document, reference, new ScopeDescription(scopeId, channels, pixelType, 1, 1, document.TryGetImageStack().GetDefaultPlaneRectangle()))
        {
        }

        public ScopeBasePtrReference Reference => m_reference;

        public override bool canExecute()
        {
            return base.canExecute() && m_description != null;
        }

        protected override bool executeCore(ImageStackPtr imageStack)
        {
            ScopeDescription description = m_description;
            if (string.IsNullOrEmpty(description.Id) || imageStack.GetScope(description.Id).NotNull)
                description.Id = imageStack.CreateUniqueScopeID(string.IsNullOrEmpty(description.Id) ? "scope" : description.Id);
            ScopeBasePtr scope = imageStack.CreateScope(description);
            if (scope.IsNull)
                return false;
            m_reference.Document = Document;
            m_reference.ScopeId = scope.Id;
            return true;
        }

        protected override void fireChanged(bool undone)
        {
            if (undone)
                Document.fireScopeRemoved(GetImage(m_reference.ScopeId));
            else
                Document.fireScopeAdded(m_reference.Scope);
        }

        public override string getDescription()
        {
            return "Add image set";
        }
    }

    /// <summary>Removes planes of one frame of an image.</summary>
    public class RemovePlanesCommand : CoreRevisionCommand
    {
        private readonly IImage5D m_image;
        private readonly int m_frame;
        private readonly int m_plane;
        private readonly int m_count;

        public RemovePlanesCommand(Document document, IImage5D image, int frame, int plane, int count)
            : base(document)
        {
            m_image = image;
            m_frame = frame;
            m_plane = plane;
            m_count = count;
        }

        protected override bool executeCore(ImageStackPtr imageStack)
        {
            ScopeBasePtr scope = GetScope(imageStack, m_image);
            if (scope.IsNull || m_count <= 0)
                return false;
            scope.RemovePlanes(m_frame, m_plane, m_count);
            return true;
        }

        protected override void fireChanged(bool undone)
        {
            Document.fireStructureChanged(new DocumentStructureChangedEventArgs(m_image, undone ? DocumentStructureChangedType.PlanesInserted : DocumentStructureChangedType.RemovedPlanes, m_plane, m_count));
        }

        public override string getDescription()
        {
            return "Remove planes";
        }
    }

    /// <summary>Inserts empty planes of the given rectangle into one frame of an image.</summary>
    public class InsertPlanesCommand : CoreRevisionCommand
    {
        private readonly IImage5D m_image;
        private readonly int m_frame;
        private readonly int m_position;
        private readonly int m_count;
        private readonly System.Drawing.Rectangle m_planeRect;

        public InsertPlanesCommand(Document document, IImage5D image, int frame, int position, int count, System.Drawing.Rectangle planeRect)
            : base(document)
        {
            m_image = image;
            m_frame = frame;
            m_position = position;
            m_count = count;
            m_planeRect = planeRect;
        }

        protected override bool executeCore(ImageStackPtr imageStack)
        {
            ScopeBasePtr scope = GetScope(imageStack, m_image);
            if (scope.IsNull || m_count <= 0)
                return false;
            scope.InsertPlanes(m_frame, m_position, m_count, m_planeRect);
            return true;
        }

        protected override void fireChanged(bool undone)
        {
            Document.fireStructureChanged(new DocumentStructureChangedEventArgs(m_image, undone ? DocumentStructureChangedType.RemovedPlanes : DocumentStructureChangedType.PlanesInserted, m_position, m_count));
        }

        public override string getDescription()
        {
            return "Insert planes";
        }
    }

    /// <summary>
    /// Inserts empty frames into an image. With <see cref="FillTimepoints"/> an image with
    /// equidistant frames keeps its interval over the new frames.
    /// </summary>
    public class InsertFramesCommand : CoreRevisionCommand
    {
        private readonly IImage5D m_image;
        private readonly int m_position;
        private readonly int m_count;

        public InsertFramesCommand(Document document, IImage5D image, int position, int count)
            : base(document)
        {
            m_image = image;
            m_position = position;
            m_count = count;
        }

        public bool FillTimepoints { get; set; }

        protected override bool executeCore(ImageStackPtr imageStack)
        {
            ScopeBasePtr scope = GetScope(imageStack, m_image);
            if (scope.IsNull || m_count <= 0)
                return false;
            bool equidistant = scope.HasEquidistantFrames;
            TimeSpan interval = equidistant ? scope.FrameInterval : TimeSpan.Zero;
            DateTime first = scope.GetFrameTime(0);
            scope.InsertFrames(m_position, m_count);
            if (FillTimepoints && equidistant)
                scope.SetEquidistantFrameTime(first, interval);
            return true;
        }

        protected override void fireChanged(bool undone)
        {
            Document.fireStructureChanged(new DocumentStructureChangedEventArgs(m_image, undone ? DocumentStructureChangedType.RemovedTimePoints : DocumentStructureChangedType.FramesInserted, m_position, m_count));
        }

        public override string getDescription()
        {
            return "Insert time points";
        }
    }

    /// <summary>Inserts empty channels into an image.</summary>
    public class InsertChannelsCommand : CoreRevisionCommand
    {
        private readonly IImage5D m_image;
        private readonly int m_position;
        private readonly int m_count;

        public InsertChannelsCommand(Document document, IImage5D image, int position, int count)
            : base(document)
        {
            m_image = image;
            m_position = position;
            m_count = count;
        }

        protected override bool executeCore(ImageStackPtr imageStack)
        {
            ScopeBasePtr scope = GetScope(imageStack, m_image);
            if (scope.IsNull || m_count <= 0)
                return false;
            scope.InsertChannels(m_position, m_count);
            return true;
        }

        protected override void fireChanged(bool undone)
        {
            Document.fireStructureChanged(new DocumentStructureChangedEventArgs(m_image, undone ? DocumentStructureChangedType.ChannelsRemoved : DocumentStructureChangedType.ChannelsInserted, m_position, m_count));
        }

        public override string getDescription()
        {
            return "Insert channels";
        }
    }

    /// <summary>Deletes channels of an image.</summary>
    public class DeleteChannelsCommand : CoreRevisionCommand
    {
        private readonly IImage5D m_image;
        private readonly int[] m_channels;

        public DeleteChannelsCommand(Document document, IImage5D image, int[] channels)
            : base(document)
        {
            m_image = image;
            m_channels = channels ?? new int[0];
        }

        protected override bool executeCore(ImageStackPtr imageStack)
        {
            ScopeBasePtr scope = GetScope(imageStack, m_image);
            if (scope.IsNull || m_channels.Length == 0)
                return false;
            // Highest index first, so the lower indices stay where they are.
            int[] sorted = (int[])m_channels.Clone();
            Array.Sort(sorted);
            for (int i = sorted.Length - 1; i >= 0; i--)
                scope.RemoveChannels(sorted[i], 1);
            return true;
        }

        protected override void fireChanged(bool undone)
        {
            foreach (int channel in m_channels)
                Document.fireStructureChanged(new DocumentStructureChangedEventArgs(m_image, undone ? DocumentStructureChangedType.ChannelsInserted : DocumentStructureChangedType.ChannelsRemoved, channel, 1));
        }

        public override string getDescription()
        {
            return "Delete channels";
        }
    }

    /// <summary>Renames an image (scope).</summary>
    public class RenameScopeCommand : CoreRevisionCommand
    {
        private readonly IImage5D m_image;
        private readonly string m_name;

        public RenameScopeCommand(Document document, IImage5D image, string name)
            : base(document)
        {
            m_image = image;
            m_name = name;
        }

        protected override bool executeCore(ImageStackPtr imageStack)
        {
            ScopeBasePtr scope = GetScope(imageStack, m_image);
            if (scope.IsNull || m_name == null)
                return false;
            scope.Name = m_name;
            return true;
        }

        protected override void fireChanged(bool undone)
        {
            Document.fireScopeRenamed(m_image);
        }

        public override string getDescription()
        {
            return "Rename image set";
        }
    }

    /// <summary>Renames a channel of an image.</summary>
    public class RenameChannelCommand : CoreRevisionCommand
    {
        private readonly IImage5D m_image;
        private readonly int m_channel;
        private readonly string m_name;

        public RenameChannelCommand(Document document, IImage5D image, int channel, string name)
            : base(document)
        {
            m_image = image;
            m_channel = channel;
            m_name = name;
        }

        protected override bool executeCore(ImageStackPtr imageStack)
        {
            ScopeBasePtr scope = GetScope(imageStack, m_image);
            if (scope.IsNull || m_name == null)
                return false;
            scope.SetChannelName(m_channel, m_name);
            return true;
        }

        protected override void fireChanged(bool undone)
        {
            Document.fireChannelNameChanged(m_image, m_channel);
        }

        public override string getDescription()
        {
            return "Rename channel";
        }
    }

    /// <summary>
    /// Makes an image the document's default image. The default image is no part of a revision,
    /// so undo sets the one before back.
    /// </summary>
    public class SetDefaultScopeCommand : UndoableCommand
    {
        private readonly IImage5D m_image;
        private string m_previousId;

        public SetDefaultScopeCommand(Document document, IImage5D image)
            : base(document, ChangeType.Data)
        {
            m_image = image;
        }

        public override bool canExecute()
        {
            return m_image != null && Document != null && Document.TryGetImageStack().NotNull;
        }

        public override bool execute()
        {
            ImageStackPtr imageStack = Document.TryGetImageStack();
            ScopeBasePtr scope = imageStack.GetScope(m_image.Id);
            if (scope.IsNull)
                return false;
            m_previousId = imageStack.DefaultScope.Id;
            imageStack.DefaultScope = scope;
            Document.fireDefaultScopeChanged(m_image);
            return true;
        }

        public override bool canUndo()
        {
            return m_previousId != null;
        }

        public override bool undo()
        {
            ImageStackPtr imageStack = Document.TryGetImageStack();
            ScopeBasePtr previous = m_previousId == null ? ScopeBasePtr.Zero : imageStack.GetScope(m_previousId);
            if (previous.IsNull)
                return false;
            imageStack.DefaultScope = previous;
            Document.fireDefaultScopeChanged(Document.ImageContainer?.GetImage(m_previousId));
            return true;
        }

        public override string getDescription()
        {
            return "Set default image set";
        }
    }
}
