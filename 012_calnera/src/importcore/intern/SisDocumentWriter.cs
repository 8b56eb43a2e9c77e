/*
 * Writes imported pixel regions, channel display settings and metadata into a document held under
 * a save lock. SetupTarget must run first: it closes any earlier target, then creates, appends to
 * or updates a stack according to the mode, takes the lock through SetDocument and subscribes to
 * the document's color-settings events. Close later unsubscribes and releases the lock. Callers
 * pass scope indices that go through GetScopeSISIndexToIEDIndex, which reads the SISIndex values
 * that InitScopeMapping stores on the ImageLocator scopes. WriteRegion checks a region, crops it
 * to the plane rectangle and hands the pixels to a SetChannelDataCommand. The two color flags make
 * SetColorRange stop changing ranges once a color-settings change is seen that did not come from
 * SetColorRange itself.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.image;
using calnera.browser.importexport;
using calnera.ImageAbstraction;
using calnera.MediaHandler;
using ImageBuffer = calnera.MediaHandler.ImageBuffer;
using drawing = System.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;
using Browser = calnera.Browser;
using static calnera.Browser;
// using calnera.BrowserExtensions.calneraTypes; (absent namespace; nothing of it is used here)
using imagecore.interop;
using Newtonsoft.Json;
// using imagecore.interop.generic; (absent namespace; nothing of it is used here)
using importcore.interop;
using System.IO;
using imagecore.metadata;


namespace importcore.intern
{
    internal class SisDocumentWriter
    {
        /// <summary>
        /// Lock on the target document. It is null until SetupTarget takes a lock and null again
        /// after Close, and GetDocument reads the document through it.
        /// </summary>
        DocumentLock            m_documentLock;
        /// <summary>
        /// Set by HandleColorSettingsChanged for any color event seen while SetColorRange is not
        /// running. While it is true, SetColorRange does nothing. SetChannelInfo clears it when the
        /// imported info carries no min/max range.
        /// </summary>
        bool                    m_userColorSettingsChanged;
        /// <summary>
        /// True only around SetColorRange's own ColorCommand, so that change events raised during
        /// that command are not recorded in m_userColorSettingsChanged.
        /// </summary>
        bool                    m_ignoreColorSettingsChanged;

        public SisDocumentWriter()
        {
            m_userColorSettingsChanged      = false;
            m_ignoreColorSettingsChanged    = false;
        }
        
        /// <summary>
        /// Must be set before SetupTarget. GetScopeSISIndexToIEDIndex, InitScopeMapping,
        /// InitTimestamps and PrepareAppendStack all dereference it.
        /// </summary>
        public OutputImageLocator ImageLocator
        {
            set; get;
        }
        
        /// <summary>
        /// The base Close only detaches the handler and releases the lock, so it reports no extra
        /// work.
        /// </summary>
        public virtual bool HasWorkInClose
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Unsubscribes before releasing, so the released document keeps no reference to this
        /// writer's handler. With no lock held it skips the unsubscribe and passes null to
        /// DocumentHandler.Release.
        /// </summary>
        public virtual void Close(IProgressMonitor monitor)
        {
            if (m_documentLock != null && m_documentLock.Document != null)
            {
                m_documentLock.Document.ColorSettingsChanged -= HandleColorSettingsChanged;
            }
            Browser.DocumentHandler.Release(m_documentLock);
            // Clearing the field makes GetDocument return null until the next SetupTarget.
            m_documentLock = null;
        }

        /// <summary>
        /// Writes one buffer into a single tick, plane and channel of a scope. CheckCanWriteRegion
        /// throws on invalid parameters. It returns false only for a buffer without a data pointer,
        /// and such a region is skipped without error.
        /// </summary>
        public void WriteRegion(WriteRegionParams writeParams)
        {
            if (!CheckCanWriteRegion(writeParams))
                return;
            Document document = GetDocument();
            drawing.Rectangle intersectionRect;
            ImageBuffer intersectionBuffer;
            // The rectangle is the part of the region that lies inside the plane. The buffer is
            // either the caller's own buffer or a new cropped copy.
            ClipToScopeBounds(writeParams, document, out intersectionRect, out intersectionBuffer);
            bool success = WriteToFile(intersectionBuffer.DataPtr, document, GetScopeSISIndexToIEDIndex(writeParams.scope), writeParams.tick,
                                            writeParams.plane, writeParams.channel, intersectionRect);
            // Only a cropped copy made by ClipToScopeBounds is disposed, and the caller keeps its
            // buffer. Disposal comes before the failure check, so the copy is also released when
            // the command returns false.
            if (intersectionBuffer != writeParams.dataBuffer)
                intersectionBuffer.Dispose();
            if (!success)
                throw new Exception("An unknown error occurred, while writing to a SIS file.");
        }
        
        /// <summary>
        /// Closes any previous target first, so one writer holds at most one document lock. A mode
        /// outside the three cases opens nothing and leaves the lock null.
        /// </summary>
        public virtual void SetupTarget(string filename, StackDescription stackDescription, WriteModes mode)
        {
            Close(new NullProgressMonitor());
            switch (mode)
            {
                case WriteModes.Overwrite:
                    CreateNewStack(filename, stackDescription);
                    break;
                case WriteModes.Append:
                    PrepareAppendStack(filename, stackDescription);
                    break;
                case WriteModes.Update:
                    PrepareUpdateStack(filename, stackDescription);
                    break;
            }
            // Subscribes only when a document is locked. Close removes this same handler.
            if (m_documentLock != null && m_documentLock.Document != null)
            {
                m_documentLock.Document.ColorSettingsChanged += HandleColorSettingsChanged;
            }
        }
        
        /// <summary>
        /// Applies the imported channel name, display range, color table and
        /// gamma/contrast/brightness to one channel. A null info, a missing document or a missing
        /// image makes it return without changes.
        /// </summary>
        public virtual void SetChannelInfo(calnera.MediaHandler.ChannelInfo info, int scopeIndex, int channel)
        {
            if (info == null)
                return;
            Document document = GetDocument();
            if (document == null)
                return;
            IImage5D image = document.ImageContainer.GetImageAt(GetScopeSISIndexToIEDIndex(scopeIndex));
            if (image == null)
                return;

            RenameChannelCommand command = new RenameChannelCommand(document, image, channel, info.ChannelName);
            command.PutIntoHistory = false;
            Browser.ExecuteCommand(command);
            bool initColorSettings = true;
            // With an imported min/max the range is set directly and the user-change flag is left
            // as it is. Without one, the flag is cleared at the end so that later SetColorRange
            // calls can still apply computed ranges.
            if (info.Minimum.HasValue && info.Maximum.HasValue)
            {
                calnera.ImageAbstraction.ChannelSettings settings = image.GetChannelSettings(channel);
                settings.SetRange(info.Minimum.Value, info.Maximum.Value);
                image.SetChannelSettings(channel, settings);
                initColorSettings = false;
            }
            // A complete RGB lookup takes precedence over intensity/color points, and at most one
            // of the two is applied.
            if (info.R != null && info.G != null && info.B != null)
            {
                InitCtfFromLookup(document, image, info, channel);
            }
            else if (info.Intensity != null && info.IntensityColor != null)
            {
                InitCtfFromPoints(document, image, info, channel);
            }
            ApplyColorValues(image, channel, info);
            // Clearing here also drops any flag set by change events raised during the steps
            // above, so this writer's own initialization does not block a later SetColorRange.
            if (initColorSettings)
            {
                m_userColorSettingsChanged = false;
            }
        }
        
        /// <summary>
        /// Sets a channel's display range unless a color change from elsewhere was seen since the
        /// last reset. Equal bounds, such as 100 and 100, would give a zero-width range and are
        /// ignored.
        /// </summary>
        public void SetColorRange(int scopeIndex, int channelIndex, double minValue, double maxValue)
        {
            if (m_userColorSettingsChanged)
                return;
            if (minValue == maxValue)
                return;
            Document document = GetDocument();
            if (document == null)
                return;
            IImage5D image = document.ImageContainer.GetImageAt(GetScopeSISIndexToIEDIndex(scopeIndex));
            if (image == null)
                return;
            var cmd = new ColorCommand(document, image, channelIndex);
            cmd.RangeMin = minValue;
            cmd.RangeMax = maxValue;
            cmd.PutIntoHistory = false;
            // Brackets only the command, so HandleColorSettingsChanged ignores the events raised
            // during it.
            m_ignoreColorSettingsChanged = true;
            Browser.ExecuteCommand(cmd);
            m_ignoreColorSettingsChanged = false;
        }
        
        /// <summary>
        /// Stores imported metadata on the scope as tagged entries. Each complex item becomes one
        /// entry whose text is its Data and whose second tag depends on its Type, and all fields
        /// together form one further entry. Nothing is written when both arrays are null or empty.
        /// </summary>
        public void SetMetadata(int scopeIndex, Metadata metadata)
        {
            if (metadata == null)
                return;
            bool hasFields = metadata.Fields != null && metadata.Fields.Length > 0;
            bool hasComplex = metadata.Complex != null && metadata.Complex.Length > 0;

            if (!hasFields && !hasComplex)
                return;

            Document document = GetDocument();
            if (document == null)
                return;
            IImage5D image = document.ImageContainer.GetImageAt(GetScopeSISIndexToIEDIndex(scopeIndex));
            if (image == null)
                return;
            // One store serves every entry of this call and is disposed when the using block ends.
            using (IMetadataStore store = document.CreateMetadataStore())
            {
                if (hasComplex)
                {
                    foreach (var c in metadata.Complex)
                    {
                        MetadataEntry entry = new MetadataEntry();
                        entry.Name = "ImportMetadata";
                        entry.Region = new MetadataRegion();
                        entry.Region.ScopeId = image.Id;
                        entry.StringValue = c.Data;
                        // For example, an item with Type Xml is tagged ImportMetadata and
                        // ImportMetadata_Xml.
                        entry.Tags = new string[] { "ImportMetadata", "ImportMetadata_" + c.Type };
                        store.AddMetadata(entry);
                    }
                }
                if (hasFields)
                {
                    MetadataEntry entry = new MetadataEntry();
                    entry.Name = "ImportMetadata";
                    entry.Region = new MetadataRegion();
                    entry.Region.ScopeId = image.Id;
                    // The whole Fields array is serialized as one JSON array into a single entry,
                    // not one entry per field.
                    entry.StringValue = JsonConvert.SerializeObject(metadata.Fields);
                    entry.Tags = new string[] { "ImportMetadata", "ImportMetadata_Fields" };
                    store.AddMetadata(entry);
                }
            }
        }
        
        /// <summary>
        /// Records the source dimension identifier as a SourceDimensions entry on the mapped scope.
        /// A null or empty identifier, a missing document or a missing image writes nothing.
        /// </summary>
        public virtual void SetDimensionId(int scopeIndex, string dimensionId)
        {
            if (string.IsNullOrEmpty(dimensionId))
                return;
            Document document = GetDocument();
            if (document == null)
                return;
            IImage5D image = document.ImageContainer.GetImageAt(GetScopeSISIndexToIEDIndex(scopeIndex));
            if (image == null)
                return;

            MetadataEntry metadataEntry = new MetadataEntry();
            metadataEntry.Region = new MetadataRegion();
            metadataEntry.Region.ScopeId = image.Id;
            metadataEntry.Name = "SourceDimensions";
            metadataEntry.StringValue = dimensionId;
            metadataEntry.Tags = new string [] { "ImportMetadata", "ImportMetadata_ImageSetSource"};

            using (IMetadataStore store = document.CreateMetadataStore())
            {
                store.AddMetadata(metadataEntry);
            }
        }
        
        public Document GetDocument()
        {
            return m_documentLock?.Document;
        }
        
        /// <summary>
        /// Returns the SISIndex of the first ImageLocator scope whose IEDIndex equals the argument,
        /// which is the scope's document position as set by InitScopeMapping. Without a match the
        /// index comes back unchanged, so 3 maps to 3.
        /// </summary>
        public virtual int GetScopeSISIndexToIEDIndex(int iedScopeIndex)
        {
            var scope = (from x in ImageLocator.AllScopes where x.IEDIndex == iedScopeIndex select x).FirstOrDefault();
            if (scope != null)
                return scope.SISIndex;
            return iedScopeIndex;
        }
        
        /// <summary>
        /// Intersects the caller's region, sized by the buffer rather than by region.Width and
        /// Height, with the plane rectangle of the target tick and plane. Example: a 0,0,512,512
        /// plane and a 32x32 buffer at 500,500 give the intersection 500,500,12,12 and the crop
        /// rectangle 0,0,12,12 inside the buffer. An intersection without width or height throws.
        /// </summary>
        protected virtual void ClipToScopeBounds(WriteRegionParams writeParams, Document document, out drawing.Rectangle intersectionRect, out ImageBuffer intersectionBuffer)
        {
            drawing.Rectangle planeRect = document.ImageContainer.GetImageAt(GetScopeSISIndexToIEDIndex(writeParams.scope)).TryGetScope().GetPlaneRectangle(writeParams.tick, writeParams.plane);
            drawing.Rectangle sourceRect = new drawing.Rectangle(writeParams.region.X, writeParams.region.Y,
                                    writeParams.dataBuffer.SizeX, writeParams.dataBuffer.SizeY);
            intersectionRect = drawing.Rectangle.Intersect(planeRect, sourceRect);
            if (intersectionRect.Height == 0)
                throw new Exception("An error occurred, while writing to a SIS file: Can not write an empty region.");
            if (intersectionRect.Width == 0)
                throw new Exception("An error occurred, while writing to a SIS file: Can not write an empty region.");
            intersectionBuffer = null;
            // Only a partial overlap needs a copy. A region that lies fully inside the plane
            // reuses the caller's buffer, which WriteRegion then leaves undisposed.
            if (intersectionRect != sourceRect)
            {
                intersectionBuffer = ImageBuffer.CreateNative(writeParams.dataBuffer.PixelType);
                drawing.Rectangle cropRect = new drawing.Rectangle(intersectionRect.X - sourceRect.X, intersectionRect.Y - sourceRect.Y,
                                                                    intersectionRect.Width, intersectionRect.Height);
                ImageBufferUtil.Crop(writeParams.dataBuffer, cropRect, intersectionBuffer);
            }
            else
            {
                intersectionBuffer = writeParams.dataBuffer;
            }
        }
        
        /// <summary>
        /// scopeIndex arrives already mapped by the caller. The command's boolean result is
        /// returned, and WriteRegion turns false into an exception.
        /// </summary>
        protected virtual bool WriteToFile(IntPtr srcBuffer, Document document, int scopeIndex, int frame, int plane, int channel, drawing.Rectangle region)
        {
            IImage5D image = document.ImageContainer.GetImageAt(scopeIndex);
            return Browser.ExecuteCommand(
                new SetChannelDataCommand(document, image.TryGetScope(), srcBuffer, region, channel, plane, frame, false) { PutIntoHistory = false }
            );
        }
        
        /// <summary>
        /// Checks, in order: that a document is locked, the mapped scope index against ImageCount,
        /// that a buffer is present, that its pixel type matches the scope, that it has data, that
        /// channel, plane and tick fit the scope, and that the region is non-empty. Every failure
        /// throws except a zero data pointer, which returns false.
        /// </summary>
        protected virtual bool CheckCanWriteRegion(WriteRegionParams writeParams)
        {
            if (m_documentLock == null || m_documentLock.Document == null)
                throw new Exception("An error occurred, while writing to a SIS file: No target document available.");
            Document document = m_documentLock.Document;
            if (document.ImageContainer.ImageCount < GetScopeSISIndexToIEDIndex(writeParams.scope))
                throw new Exception("An error occurred, while writing to a SIS file: Requested scope not available.");
            IImage5D scope = document.ImageContainer.GetImageAt(GetScopeSISIndexToIEDIndex(writeParams.scope));
            if (writeParams.dataBuffer == null)
                throw new Exception("An error occurred, while writing to a SIS file: WriteRegionParams Databuffer is zero.");
            if (scope.PixelType != writeParams.dataBuffer.PixelType.ToNative())
                throw new Exception("An error occurred, while writing to a SIS file: Pixeltype of document and WriteRegionParams Databuffer are not equal.");
            if (writeParams.dataBuffer.DataPtr == IntPtr.Zero)
                return false; // Dataptr is zero, so we move on to the next region
            if (scope.Bounds.SizeC <= writeParams.channel)
                throw new Exception("An error occurred, while writing to a SIS file: Can not write to a channel larger than Stack channel count.");
            // The plane limit comes from the given tick's own depth, so a tick with 5 planes
            // accepts planes 0 to 4.
            if (scope.GetSizeZ(writeParams.tick) <= writeParams.plane)
                throw new Exception("An error occurred, while writing to a SIS file: Can not write to a plane larger than Stack plane count.");
            if (scope.Bounds.SizeT <= writeParams.tick)
                throw new Exception("An error occurred, while writing to a SIS file: Can not write to a frame larger than Stack frame count.");
            if (writeParams.region.Width <= 0)
                throw new Exception("An error occurred, while writing to a SIS file: Can not write an empty region.");
            if (writeParams.region.Height <= 0)
                throw new Exception("An error occurred, while writing to a SIS file: Can not write an empty region.");
            return true;
        }
        
        /// <summary>
        /// The command fills docRef with the new document and throws if it reports failure. After
        /// that, frame times are set on every scope, the lock is taken and each scope's document
        /// position is recorded on the locator.
        /// </summary>
        protected void CreateNewStack(string filename, StackDescription stackDescription)
        {
            DocumentReference docRef = new DocumentReference();
            if (!Browser.ExecuteCommand(CommandFactory.getNewStackCommand(docRef, filename, stackDescription)))
                throw new Exception("Unable to create the specified ImageStack.");
            InitTimestamps(docRef.Document.TryGetImageStack());
            SetDocument(docRef.Document);
            InitScopeMapping(m_documentLock.Document.ImageContainer);
        }
        
        /// <summary>
        /// Refuses an existing file unless its container allows the requested modifications, which
        /// by default are image data, structure and objects. The lock is taken only after both
        /// checks pass.
        /// </summary>
        protected void OpenDocument(string filename, Modifications modifications = Modifications.ImageData | Modifications.Structure | Modifications.Objects) // acquire, manipulate, analyze
        {
            Document doc = Browser.DocumentHandler.getDocumentForFile(filename, false);
            if (doc == null)
                throw new Exception("Unable to open document: " + filename);
            if (!doc.ImageContainer.IsModificationAllowed(modifications))
                throw new Exception("Unable to open document for writing: " + filename);
            SetDocument(doc);
        }
        
        /// <summary>
        /// Writes each document scope's position i into the SISIndex of the locator scope with the
        /// same Id, and skips document scopes unknown to the locator. It has to run after scopes
        /// are created or added so that GetScopeSISIndexToIEDIndex sees current positions.
        /// </summary>
        protected void InitScopeMapping(IImageContainer imageStack)
        {
            for (int i = 0; i < imageStack.ImageCount; ++i)
            {
                IImage5D scope = imageStack.GetImageAt(i);
                IEDScope iedScope = ImageLocator.GetScope(scope.Id);
                if (iedScope != null)
                {
                    iedScope.SISIndex = i;
                }
            }
        }
        
        /// <summary>
        /// Wraps the document in a SAVE lock labelled for import and acquires it. Close releases
        /// this same lock object, and SetupTarget closes any earlier lock before any path reaches
        /// here.
        /// </summary>
        protected void SetDocument(Document document)
        {
            m_documentLock = new DocumentLock(document);
            m_documentLock.LockType = DocumentLockType.SAVE;
            m_documentLock.Label = "Importing to document.";
            Browser.DocumentHandler.Acquire(m_documentLock);
        }

        /// <summary>
        /// Opens an existing document and adds every described scope that has at least one channel.
        /// Each added scope gets a fresh id and its frame times, and then all scopes are mapped.
        /// </summary>
        private void PrepareAppendStack(string filename, StackDescription stackDescription)
        {
            OpenDocument(filename);
            Document document = GetDocument();
            ImageStackPtr stack = document.TryGetImageStack();
            int numScopes = stackDescription.Scopes.Count;
            for (int i = 0; i < numScopes; i++)
            {
                ScopeDescription scope = stackDescription.Scopes[i];
                if (scope.Channels == 0)
                    continue;
                string oldId = scope.Id;
                // The unique id is written back both to the description and to the locator scope
                // found under the old id, so later lookups by id reach the new scope.
                scope.Id = stack.CreateUniqueScopeID(oldId);
                ImageLocator.GetScope(oldId).Identifier = scope.Id;
                ScopeBasePtr newScope = stack.CreateScope(scope);
                InitTimestamps(newScope);
                document.fireScopeAdded(document.ImageContainer.GetImage(newScope.Id));
            }
            // Better early than later.
            if(numScopes > 0)
                document.TryGetImageStack().CreateNewRevision();

            // Runs after all scopes are added, so the mapping covers both existing and appended
            // scopes.
            InitScopeMapping(document.ImageContainer);
        }

        /// <summary>
        /// Creates the file if it does not exist and opens it otherwise. Each described scope is
        /// then grown to at least the described frames, channels and planes, and scopes missing
        /// from the document are created. No scope is shrunk, and a differing pixel type throws.
        /// </summary>
        private void PrepareUpdateStack(string filename, StackDescription stackDescription)
        {
            if (!File.Exists(filename))
                CreateNewStack(filename, stackDescription);
            else
                OpenDocument(filename);
            Document document = GetDocument();
            ImageStackPtr stack = document.TryGetImageStack();
            int numScopes = stackDescription.Scopes.Count;
            for (int i = 0; i < numScopes; ++i)
            {
                ScopeDescription scope = stackDescription.Scopes[i];
                // Scopes are matched by id. An unmatched id creates a scope and then looks it up
                // again to get its IImage5D view.
                IImage5D oldScope = document.ImageContainer.GetImage(scope.Id);
                if (oldScope == null)
                {
                    ScopeBasePtr newScope = stack.CreateScope(scope);
                    oldScope = document.ImageContainer.GetImage(newScope.Id);
                    if (oldScope == null)
                        throw new Exception("Unable to add new scope " + scope.Id);
                    document.fireScopeAdded(oldScope);
                }
                if (oldScope.PixelType != scope.PixelType)
                    throw new Exception("Only same pixel type supported.");
                int oldFrames = oldScope.Bounds.SizeT;
                // Missing frames are appended after the existing ones: 3 existing and 5 described
                // inserts 2 frames at index 3.
                if (oldFrames < scope.Frames)
                {
                    int frame = oldFrames;
                    int amount = scope.Frames - oldFrames;
                    Browser.ExecuteCommand(new InsertFramesCommand(document, oldScope, frame, amount));
                }

                int oldChannels = oldScope.Bounds.SizeC;
                // Channels grow the same way: 2 existing and 4 described inserts 2 channels at
                // index 2.
                if (oldChannels < scope.Channels)
                {
                    int channel = oldChannels;
                    int amount = scope.Channels - oldChannels;
                    Browser.ExecuteCommand(new InsertChannelsCommand(document, oldScope, channel, amount) { PutIntoHistory = false });
                }

                // Planes are checked frame by frame, after the frame insertion, because each frame
                // has its own plane count. For example, a frame with 4 planes and 6 described gets
                // planes 4 and 5.
                for (int frame = 0; frame < scope.Frames; ++frame)
                {
                    int oldPlanes = oldScope.GetSizeZ(frame);
                    if (oldPlanes < scope.Planes)
                    {
                        int firstPlaneToAdd = oldPlanes;
                        int amount = scope.Planes - oldPlanes;
                        Browser.ExecuteCommand(new InsertPlanesCommand(document, oldScope, frame, firstPlaneToAdd, amount, scope.Bounds) { PutIntoHistory = false });
                    }
                }
            }

            InitScopeMapping(document.ImageContainer);
        }
        
        
        /// <summary>
        /// Forwards only values that differ from neutral, treating gamma 1, contrast 0 and
        /// brightness 0 as unset. Gamma 1.0 with contrast 0.5 therefore sends only the contrast.
        /// When all three are unset, no command runs.
        /// </summary>
        private void ApplyColorValues(IImage5D image, int channel, calnera.MediaHandler.ChannelInfo channelInfo)
        {
            float? gamma = null;
            float? contrast = null;
            float? brightness = null;
            if (channelInfo.Gamma.HasValue && channelInfo.Gamma.Value != 1.0)
            {
                gamma = (float)channelInfo.Gamma.Value;
            }
            if (channelInfo.Contrast.HasValue && channelInfo.Contrast.Value != 0.0)
            {
                contrast = (float)channelInfo.Contrast.Value;
            }
            if (channelInfo.Brightness.HasValue && channelInfo.Brightness.Value != 0.0)
            {
                brightness = (float) channelInfo.Brightness.Value;
            }

            if (gamma.HasValue || contrast.HasValue || brightness.HasValue)
            {
                ColorCommand command = new ColorCommand(GetDocument(), image, channel);
                command.PutIntoHistory = false;
                command.Gamma = gamma;
                command.Contrast = contrast;
                command.Brightness = brightness;                
                Browser.ExecuteCommand(command);
            }
        }
        
        /// <summary>
        /// Any color-settings event outside SetColorRange's bracket sets the flag. That stops
        /// further SetColorRange calls until SetChannelInfo clears the flag.
        /// </summary>
        private void HandleColorSettingsChanged(Object sender, ColorSettingsEventArgs e)
        {
            if (!m_ignoreColorSettingsChanged)
            {
                m_userColorSettingsChanged = true;
            }
        }

        
        /// <summary>
        /// Builds a palette from the imported RGB tables, cut to the channel's current display
        /// range. Only 8-bit and 16-bit unsigned images are handled, and each table must have
        /// exactly 256 or 65536 entries to match. Anything else returns without changes.
        /// </summary>
        private void InitCtfFromLookup(Document document, IImage5D image, calnera.MediaHandler.ChannelInfo info, int channel)
        {
            uint depth;
            switch (image.PixelType)
            {
                case calnera.ImageAbstraction.PixelType.UInt8: // 8 bit
                    depth = 0x100;
                    break;
                case calnera.ImageAbstraction.PixelType.UInt16: // 16 bit
                    depth = 0x10000;
                    break;
                default:
                    return;
            }
                
            if (info.B.Length != depth || info.G.Length != depth || info.R.Length != depth)
            {
                return;
            }

            byte[] red = info.R;
            byte[] gre = info.G;
            byte[] blu = info.B;
            
            calnera.ImageAbstraction.ChannelSettings settings = image.GetChannelSettings(channel);
            double rangeMin = settings.RangeMin;
            // The range is inclusive. For example, RangeMin 10 and RangeMax 137 give offset 10 and
            // width 128, so entries 10 to 137 are used, while a range reaching past the table end
            // falls back to the whole table.
            uint rangeWidth = (uint) (settings.RangeMax - rangeMin + 1);
            uint startOffset = (uint) rangeMin;
            if (startOffset < 0 || rangeWidth < 0 || startOffset + rangeWidth > depth)
            {
                startOffset = 0;
                rangeWidth = depth;
            }
            // Copies are made only for a partial range. The full range passes the imported arrays
            // directly.
            if (startOffset > 0 || rangeWidth < depth)
            {
                red = new byte[rangeWidth];
                gre = new byte[rangeWidth];
                blu = new byte[rangeWidth];
                Array.Copy(info.R, startOffset, red, 0, rangeWidth);
                Array.Copy(info.G, startOffset, gre, 0, rangeWidth);
                Array.Copy(info.B, startOffset, blu, 0, rangeWidth);
            }

            settings.InitFromPalette(red, gre, blu);
            image.SetChannelSettings(channel, settings);
            document.fireColorSettingsChanged(image, channel, ColorSettingsEventArgs.ChangedSettings.Ctf, true);
        }
        
        /// <summary>
        /// Builds a gradient from paired intensity positions and colors. Empty arrays or arrays of
        /// different lengths leave the channel unchanged.
        /// </summary>
        private void InitCtfFromPoints(Document document, IImage5D image, calnera.MediaHandler.ChannelInfo info, int channel)
        {
            double[] intensities = info.Intensity;
            int[] colors = info.IntensityColor;
            if (intensities == null || colors == null || intensities.Length == 0 || intensities.Length != colors.Length)
            {
                return;
            }
            calnera.ImageAbstraction.ChannelSettings settings = image.GetChannelSettings(channel);
            settings.InitFromGradient(intensities, colors);
            image.SetChannelSettings(channel, settings);
            document.fireColorSettingsChanged(image, channel, ColorSettingsEventArgs.ChangedSettings.Ctf, true);
        }

        /// <summary>
        /// Sets frame times from the locator scope with the same id, and scopes unknown to the
        /// locator keep their times. Several timestamps are set frame by frame. A single frame-0
        /// timestamp, or no timestamps at all, gives evenly spaced frames FrameDistance seconds
        /// apart.
        /// </summary>
        private void InitTimestamps(ScopeBasePtr scope)
        {
            IEDScope iedScope = ImageLocator.GetScope(scope.Id);
            if (iedScope == null)
            {
                return;
            }
            DateTime time = scope.GetFrameTime(0);
            // Example: only {0: start} with FrameDistance 2 gives frames at start, start+2s,
            // start+4s and so on.
            if (iedScope.TimeStamps.Count == 1 && iedScope.TimeStamps.ContainsKey(0))
            {
                time = iedScope.TimeStamps[0];
            }
            else if (iedScope.TimeStamps.Count > 0)
            {
                try
                {
                    foreach (KeyValuePair<int, DateTime> pair in iedScope.TimeStamps)
                    {
                        scope.SetFrameTime(pair.Key, pair.Value);
                    }
                    // Success returns here, so the equidistant step runs only in the
                    // single-timestamp, empty and failed cases.
                    return;
                }
                catch (Exception e)
                {
                    // After a failure, the even spacing below starts from the frame-0 time read
                    // before the loop.
                    Microsoft.Extensions.Logging.Log4NetCompatibility.Error(Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(SisDocumentWriter)), "Could not set time for time points in.", e);
                }
            }
            TimeSpan fd = TimeSpan.FromSeconds(iedScope.FrameDistance.Value);
            scope.SetEquidistantFrameTime(time, fd);
        }

        /// <summary>
        /// Applies the per-scope version to each scope of a newly created stack.
        /// </summary>
        private void InitTimestamps(ImageStackPtr stack)
        {
            for (int i = 0; i < stack.ScopeCount; i++)
            {
                ScopeBasePtr scope = stack.GetScopeAt(i);
                InitTimestamps(scope);
            }
        }

    }
}
