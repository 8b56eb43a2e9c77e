using System;
using System.Collections.Generic;
using System.IO;
using calnera.browser.commands;
using calnera.ImageAbstraction;
using imagecore.interop;

namespace calnera.browser
{
    /// <summary>
    /// An open image document: its image stack and image container, the values other parts keep
    /// with it, and the events that tell viewers and tools what changed. Documents are opened and
    /// closed through the DocumentHandler. The document is the context of the commands on it.
    /// </summary>
    public partial class Document : IDocument, IAdaptable, IContext
    {
        private readonly ImageStackPtr m_imageStack;
        private readonly string m_filePath;
        private readonly List<IDocumentPart> m_parts = new List<IDocumentPart>();

        public Document(string filePath, ImageStackPtr imageStack, IImageContainer imageContainer, bool isTemporary = false)
        {
            m_filePath = filePath;
            m_imageStack = imageStack;
            ImageContainer = imageContainer;
            IsTemporary = isTemporary;
        }

        public virtual IImageContainer ImageContainer { get; }

        public string FilePath => m_filePath;

        /// <summary>A temporary document is deleted when it closes.</summary>
        public bool IsTemporary { get; }

        public bool IsClosed { get; internal set; }

        /// <summary>Made by the DocumentHandler's createDocument and not saved since.</summary>
        public bool IsNew { get; internal set; }

        public virtual UserDataStore UserData { get; } = new UserDataStore();

        public virtual string getFilePath()
        {
            return m_filePath;
        }

        public virtual string getFileName()
        {
            return Path.GetFileName(m_filePath);
        }

        /// <summary>
        /// The native image stack of the document, or ImageStackPtr.Zero when the document has
        /// none or is closed.
        /// </summary>
        public ImageStackPtr TryGetImageStack()
        {
            return IsClosed ? ImageStackPtr.Zero : m_imageStack;
        }

        public virtual bool NeedsSaving => !IsClosed && m_imageStack.NotNull && m_imageStack.NeedsSaving;

        public bool IsReadOnly => ImageContainer?.IsReadOnly ?? (m_imageStack.IsNull || m_imageStack.WriteMode == imagecore.interop.OpenMode.ReadOnly);

        public void Save()
        {
            if (ImageContainer != null)
            {
                ImageContainer.Save();
            }
            else
            {
                ImageCore.DataCore.Save(m_imageStack);
            }
            foreach (IDocumentPart part in GetDocumentParts())
            {
                part.OnSave(this);
            }
            IsNew = false;
            getCommandStack().markSaved();
        }

        #region Document parts

        public virtual void AddDocumentPart(IDocumentPart part)
        {
            lock (m_parts)
            {
                m_parts.Add(part);
            }
        }

        public virtual void RemoveDocumentPart(IDocumentPart part)
        {
            lock (m_parts)
            {
                m_parts.Remove(part);
            }
        }

        public virtual IDocumentPart[] GetDocumentParts()
        {
            lock (m_parts)
            {
                return m_parts.ToArray();
            }
        }

        #endregion

        public T GetAdapter<T>() where T : class
        {
            return this as T ?? ImageContainer as T;
        }

        #region Commands

        public Document getDocument()
        {
            return this;
        }

        /// <summary>The undo history of the document's commands.</summary>
        public virtual ICommandStack getCommandStack()
        {
            return CommandStack.Of(this);
        }

        /// <summary>Executes the command through the document's command stack.</summary>
        public virtual bool executeCommand(Command command)
        {
            return getCommandStack().execute(command);
        }

        public event EventHandler<CommandStackEventArgs> CommandStackChanged
        {
            add { CommandStack.Of(this).CommandStackChanged += value; }
            remove { CommandStack.Of(this).CommandStackChanged -= value; }
        }

        #endregion

        /// <summary>Opens the document's metadata store; dispose it when done.</summary>
        public imagecore.metadata.IMetadataStore CreateMetadataStore()
        {
            return TryGetImageStack().CreateMetadataStore();
        }

        #region Audit trail

        /// <summary>Writes an entry to the document's audit trail.</summary>
        public long AddAuditTrailEntry(imagecore.interop.AuditTrailEntry entry)
        {
            return imagecore.interop.AuditTrail.Add(TryGetImageStack(), entry);
        }

        /// <summary>The entries of the document's audit trail, oldest first.</summary>
        public imagecore.interop.AuditTrailEntry[] GetAuditTrail()
        {
            return imagecore.interop.AuditTrail.GetEntries(TryGetImageStack());
        }

        #endregion

        #region Events

        public event ScopeEventHandler ScopeAdded;
        public event ScopeEventHandler ScopeRemoving;
        public event ScopeEventHandler ScopeRemoved;
        public event ScopeEventHandler ScopeRenamed;
        public event ScopeEventHandler DefaultScopeChanged;
        public event ScopeEventHandler PixelSizeChanged;
        public event ScopeEventHandler FrameTimeChanged;
        public event DocumentStructureChangedEventHandler StructureChanged;
        public event RegionModifiedEventHandler RegionModified;
        public event ColorSettingsHandler ColorSettingsChanged;
        public event ChannelNameEventHandler ChannelNameChanged;
        public event ImageBoundsEventHandler ImageBoundsChanged;
        public event MetadataEventHandler MetadataChanged;
        public event ObjectHandler ObjectChanged;
        public event ObjectTagHandler ObjectTagChanged;
        public event EventHandler WellPlateChanged;

        public void fireScopeAdded(IImage5D image)
        {
            ScopeAdded?.Invoke(this, new ScopeEventArgs(image));
        }

        public void fireScopeRemoving(IImage5D image)
        {
            ScopeRemoving?.Invoke(this, new ScopeEventArgs(image));
        }

        public void fireScopeRemoved(IImage5D image)
        {
            ScopeRemoved?.Invoke(this, new ScopeEventArgs(image));
        }

        public void fireScopeRenamed(IImage5D image)
        {
            ScopeRenamed?.Invoke(this, new ScopeEventArgs(image));
        }

        public void fireDefaultScopeChanged(IImage5D image)
        {
            DefaultScopeChanged?.Invoke(this, new ScopeEventArgs(image));
        }

        public void firePixelSizeChanged(IImage5D image)
        {
            PixelSizeChanged?.Invoke(this, new ScopeEventArgs(image));
        }

        public void fireFrameTimeChanged(IImage5D image)
        {
            FrameTimeChanged?.Invoke(this, new ScopeEventArgs(image));
        }

        public void fireStructureChanged(DocumentStructureChangedEventArgs args)
        {
            StructureChanged?.Invoke(this, args);
        }

        public void firePlanesInserted(IImage5D image, int index, int count)
        {
            fireStructureChanged(new DocumentStructureChangedEventArgs(image, DocumentStructureChangedType.PlanesInserted, index, count));
        }

        /// <summary>Planes were inserted at index into one frame of the image.</summary>
        public void firePlanesInserted(IImage5D image, int frame, int index, int count)
        {
            fireStructureChanged(new DocumentStructureChangedEventArgs(image, DocumentStructureChangedType.PlanesInserted, index, count));
        }

        /// <summary>Planes are removed at index from one frame of the image.</summary>
        public void firePlanesRemoved(IImage5D image, int frame, int index, int count)
        {
            fireStructureChanged(new DocumentStructureChangedEventArgs(image, DocumentStructureChangedType.RemovedPlanes, index, count));
        }

        public void fireFramesRemoved(IImage5D image, int index, int count)
        {
            fireStructureChanged(new DocumentStructureChangedEventArgs(image, DocumentStructureChangedType.RemovedTimePoints, index, count));
        }

        public void fireRegionModified(IImage5D image, int frame, int plane)
        {
            RegionModified?.Invoke(this, new RegionModifiedEventArgs(image, frame, plane));
        }

        /// <summary>
        /// The region of one plane of one frame was written; listeners reload the plane.
        /// </summary>
        public void fireRegionModified(IImage5D image, int frame, int plane, System.Drawing.Rectangle region)
        {
            RegionModified?.Invoke(this, new RegionModifiedEventArgs(image, frame, plane, region));
        }

        public void fireGlobalRegionModified(IImage5D image)
        {
            RegionModified?.Invoke(this, new RegionModifiedEventArgs(image));
        }

        public void fireColorSettingsChanged(IImage5D image, int channel, ColorSettingsEventArgs.ChangedSettings causes, bool isChannelChange)
        {
            ColorSettingsChanged?.Invoke(this, new ColorSettingsEventArgs(image, channel, causes, isChannelChange));
        }

        public void fireChannelNameChanged(IImage5D image, int channel)
        {
            ChannelNameChanged?.Invoke(this, new ChannelNameEventArgs(image, channel));
        }

        public void fireImageBoundsChanged(IImage5D image)
        {
            ImageBoundsChanged?.Invoke(this, new ImageBoundsEventArgs(image));
        }

        public void fireMetadataChanged(long metadataId, MetadataEventArgs.ChangeType change)
        {
            MetadataChanged?.Invoke(this, new MetadataEventArgs(metadataId, change));
        }

        public void RaiseObjectChanged(ObjectEventArgs args)
        {
            if (HoldObjectChange(args))
                return;
            ObjectChanged?.Invoke(this, args);
        }

        public void RaiseObjectTagChanged(ObjectTagArgs args)
        {
            ObjectTagChanged?.Invoke(this, args);
        }

        public void RaiseWellPlateChanged()
        {
            WellPlateChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        public override string ToString()
        {
            return getFileName();
        }
    }
}
