/*
 * Exports the colocalization selection, applied to a source region, as image data in a target
 * scope, one plane and one 1024-pixel tile at a time. run calls the virtual initTargetScope to
 * create or pick the target, then walks every t and z of the region. processPlane cuts each plane
 * into tiles, and ProcessTile reads both channels and masks them with MaskSourceChannelOperation.
 * writeChannelData then stores each result with SetChannelDataCommand. Properties such as
 * ChannelMode, RemoveOffset and InvertMask must be set before run.
 */
using System;
using System.Drawing;

using calnera;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.image;
using calnera.browser.commands;
// using calnera.browser.exception; // a namespace this code base lacks; nothing of it is used

using Colocalization.data;

namespace Colocalization.filter
{
    internal class SaveAsScopeJob : DocumentJob
    {
        public SaveAsScopeJob(SourceRegion region, ColocSelection selection) : base(region.Document)
        {
            m_sourceRegion = region;
            m_selection = selection;

            Name = "Create colocalization image set";
            Rule = new DocumentSchedulingRule(region.Document);
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            int totalPlaneCount = m_sourceRegion.SizeZ * m_sourceRegion.SizeT;
            // One progress unit covers target setup and one covers each plane, so a region of 5 z
            // planes and 2 time points gives 11 units.
            monitor.BeginTask("Preparing target image set", totalPlaneCount + 1);
            
            initTargetScope();

            monitor.Worked();

            // Only the first write of the job is flagged for history, because writeChannelData
            // clears the flag after each write.
            m_putInHistory = true;
            for (int t = m_sourceRegion.T1; t <= m_sourceRegion.T2; ++t)
            {
                for (int z = m_sourceRegion.Z1; z <= m_sourceRegion.Z2; ++z)
                {
                    // Argument {1} is the time point and {0} the plane, both shown 1-based.
                    monitor.Task = String.Format("Processing time point {1}, plane {0}", z + 1, t + 1);

                    SubProgressMonitor subMon = new SubProgressMonitor(monitor, 1, SubProgressMonitorStyles.None);
                    processPlane(subMon, z, t);
                    subMon.Done();
                }
            }
            return JobResult.OK;
        }

        public bool RemoveOffset { get; set; }

        public string TargetScopeName { get; set; }

        public string ExistingScopeId { get; set; }

        public ExportChannelModes ChannelMode { get; set; }
        
        public bool InvertMask { get; set; }

        /// <summary>
        /// Creates a fresh scope in the source document. A scope with id ExistingScopeId is deleted
        /// first and its display name carried over, which frees that id for createScopeInfo to
        /// reuse; the delete command's result is not checked. Failure to add the new scope throws.
        /// </summary>
        protected virtual void initTargetScope()
        {
            m_targetDocument = m_sourceRegion.Document;
            m_targetChannel1 = 0;
            m_targetChannel2 = 1;

            if (ExistingScopeId != null)
            {
                IImage5D scope = m_targetDocument.ImageContainer.GetImage(ExistingScopeId);
                if (scope != null)
                {
                    TargetScopeName = scope.Name;
                    Browser.ExecuteCommand(Browser.CommandFactory.getDeleteScopeCommand(m_targetDocument, scope));
                }
            }

            ScopeDescription scopeInfo = createScopeInfo();

            ScopeBasePtrReference targetScope = new ScopeBasePtrReference();
            if (!Browser.ExecuteCommand(new AddScopeCommand(m_targetDocument, targetScope, scopeInfo)) || targetScope.Scope == null)
                throw new Exception("Unable to create colocalization scope");

            m_targetScope = targetScope.Scope;

            copyScopeSettings();
        }

        /// <summary>
        /// Gives the target the source's pixel size. Outside mask mode, it also gives target
        /// channels 0 and 1 the settings of source channels X and Y, then raises one color-settings
        /// change for all channels.
        /// </summary>
        protected void copyScopeSettings()
        {
            PixelSize pixelSize = m_sourceRegion.Scope.PixelSize;
            Browser.ExecuteCommand(new PixelSizeCommand(m_targetDocument, m_targetScope, pixelSize));

            if (ChannelMode != ExportChannelModes.Mask)
            {
                m_targetScope.SetChannelSettings(0, m_sourceRegion.Scope.GetChannelSettings(m_sourceRegion.ChannelX));
                m_targetScope.SetChannelSettings(1, m_sourceRegion.Scope.GetChannelSettings(m_sourceRegion.ChannelY));

                m_targetDocument.fireColorSettingsChanged(m_targetScope, ColorSettingsEventArgs.ALL_CHANNELS, ColorSettingsEventArgs.ChangedSettings.ALL, true);
            }
        }

        /// <summary>
        /// The id starts as ExistingScopeId or "coloc"; if that id is already taken in the target
        /// document, coloc1, coloc2 and so on are tried until one is free. Mask mode gives one
        /// channel and other modes two. Only SourceChannel mode keeps the source pixel type; the
        /// others use GRAY8.
        /// </summary>
        protected ScopeDescription createScopeInfo()
        {
            string name = String.IsNullOrWhiteSpace(ExistingScopeId) ? "coloc" : ExistingScopeId;

            if (m_targetDocument != null)
            {
                var ic = m_targetDocument.ImageContainer;

                int counter = 0;
                while (ic.GetImage(name) != null)
                {
                    name = String.Format("{0}{1}", "coloc", ++counter);
                }
            }

            var info = new ScopeDescription();
            info.Id = name;
            // Without RemoveOffset the scope reaches out to the region's far edges, so source
            // coordinates fit unchanged: bounds at X 100 with width 50 give a width of 150, or 50
            // with RemoveOffset. Frames and planes follow the same rule with T1 and Z1.
            info.Bounds = RemoveOffset ? new Rectangle(0, 0, m_sourceRegion.Bounds.Width, m_sourceRegion.Bounds.Height) : new Rectangle(0, 0, m_sourceRegion.Bounds.Right, m_sourceRegion.Bounds.Bottom);
            info.Frames = RemoveOffset ? m_sourceRegion.SizeT : m_sourceRegion.SizeT + m_sourceRegion.T1;
            info.Planes    = RemoveOffset ? m_sourceRegion.SizeZ : m_sourceRegion.SizeZ + m_sourceRegion.Z1;
            info.Channels  = ChannelMode == ExportChannelModes.Mask ? 1 : 2;
            info.PixelType = ChannelMode == ExportChannelModes.SourceChannel ? m_sourceRegion.Scope.PixelType : PixelType.GRAY8;

            if(TargetScopeName != null)
            {
                info.Name = TargetScopeName;
            }

            return info;
        }

        private void processPlane(IProgressMonitor progressMonitor, int z, int t)
        {
            var region = m_sourceRegion.Bounds;

            // Tile counts round up: a width of 2500 gives 2 full tiles plus one of 452 pixels, so
            // 3 in X. The last tile in each row and column is clipped to the region's edge.
            int tileSize = 1024;
            int numberOfTilesInX = region.Width / tileSize;
            if (region.Width % tileSize != 0)
                numberOfTilesInX++;

            int numberOfTilesInY = region.Height / tileSize;
            if (region.Height % tileSize != 0)
                numberOfTilesInY++;

            int numerOfTiles = numberOfTilesInX * numberOfTilesInY;
            progressMonitor.BeginTask(String.Empty, numerOfTiles);
            int endX;
            int endY;
            for (int startY = region.Top; startY < region.Bottom; startY = endY)
            {
                endY = Math.Min(startY + tileSize, region.Bottom);

                for (int startX = region.Left; startX < region.Right; startX = endX)
                {
                    // Cancellation is checked per tile and abandons the rest of the plane.
                    if (progressMonitor.IsCanceled)
                        return;

                    endX = Math.Min(startX + tileSize, region.Right);

                    Rectangle currentRegion = Rectangle.FromLTRB(startX, startY, endX, endY);

                    ProcessTile(z, t, currentRegion);

                    progressMonitor.Worked();
                }
            }
        }

        private void ProcessTile(int z, int t, Rectangle region)
        {
            ChannelData ch1Info = new ChannelData(m_sourceRegion, m_sourceRegion.ChannelX, z, t);
            ChannelData ch2Info = new ChannelData(m_sourceRegion, m_sourceRegion.ChannelY, z, t);

            // All four buffers start empty, and ReadRawAndScaled sizes them. For GRAY8 sources the
            // raw buffers stay empty and the 8-bit data lands in the mask buffers.
            ManagedImageBuffer rawCh1 = new ManagedImageBuffer(PixelType.GRAY8, 0, 0, 0, 0);
            ManagedImageBuffer maskCh1 = new ManagedImageBuffer(PixelType.GRAY8, 0, 0, 0, 0);
            ManagedImageBuffer rawCh2 = new ManagedImageBuffer(PixelType.GRAY8, 0, 0, 0, 0);
            ManagedImageBuffer maskCh2 = new ManagedImageBuffer(PixelType.GRAY8, 0, 0, 0, 0);

            Rectangle scopeBounds = m_sourceRegion.Scope.Bounds.Bounds2D;
            ChannelDataReader.ReadRawAndScaled(ch1Info, rawCh1, maskCh1, scopeBounds, region);
            ChannelDataReader.ReadRawAndScaled(ch2Info, rawCh2, maskCh2, scopeBounds, region);

            var operation = new MaskSourceChannelOperation();
            operation.invert = InvertMask;
            operation.scaledCh1 = maskCh1.Data as byte[];
            operation.scaledCh2 = maskCh2.Data as byte[];
            operation.pixelCount = region.Width * region.Height;

            if (ChannelMode == ExportChannelModes.Mask)
            {
                // A GRAY8 target takes its mask in the scaled buffer. Any other target type, such
                // as the source scope when channels are appended, reuses the raw channel 1 buffer
                // as output of the source element type.
                operation.targetCh1 = m_targetScope.PixelType == PixelType.GRAY8 ? maskCh1.Data : rawCh1.Data;
                operation.RunBinary(m_targetScope.PixelType, ref m_selection);
                writeChannelData(m_targetChannel1, z, t, region, operation.targetCh1);
            }
            else
            {
                if (ChannelMode == ExportChannelModes.ScaledSourceChannel)
                {
                    operation.targetCh1 = maskCh1.Data;
                    operation.targetCh2 = maskCh2.Data;
                }
                else
                {
                    // SourceChannel mode keeps original values outside the masked pixels. For
                    // 8-bit targets, Run substitutes the scaled arrays, which covers the empty raw
                    // buffers of GRAY8 sources.
                    operation.targetCh1 = rawCh1.Data;
                    operation.targetCh2 = rawCh2.Data;
                }

                operation.Run(m_targetScope.PixelType, ref m_selection);
                writeChannelData(m_targetChannel1, z, t, region, operation.targetCh1);
                writeChannelData(m_targetChannel2, z, t, region, operation.targetCh2);
            }
        }
        
        private void writeChannelData(int targetChannel, int sourceZ, int sourceT, Rectangle region, Array data)
        {
            // Makes plane, time and tile position relative to the source region's origin, matching
            // the zero-based scope that createScopeInfo builds when RemoveOffset is set.
            if(RemoveOffset)
            {
                sourceZ -= m_sourceRegion.Z1;
                sourceT -= m_sourceRegion.T1;
                region.X = region.X - m_sourceRegion.Bounds.X;
                region.Y = region.Y - m_sourceRegion.Bounds.Y;
            }
            // The command writes from the pinned samples when it runs; it keeps no copy.
            var pin = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
            // The array stays pinned until the command has executed, and the pin is released even
            // if the command throws.
            try
            {
            var command = new SetChannelDataCommand(m_targetDocument, m_targetScope.TryGetScope(), pin.AddrOfPinnedObject(), region, targetChannel, sourceZ, sourceT, m_putInHistory);
            command.PutIntoHistory = m_putInHistory;
            Browser.ExecuteCommand(command);
            }
            finally
            {
                pin.Free();
            }
            m_putInHistory = false;
        }

        protected SourceRegion m_sourceRegion;
        protected ColocSelection m_selection;

        protected Document m_targetDocument;
        protected IImage5D m_targetScope;
        protected int m_targetChannel1;
        protected int m_targetChannel2;

        protected bool m_putInHistory;
    }
}
