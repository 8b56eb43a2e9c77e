#if WINDOWS
#pragma warning disable CA1416
#endif

namespace calnera.analysis.integration
{
    using System;
    using System.Drawing;
    using System.Linq;
    using calnera.analysis.core;
    using calnera.analysis.preferences;
    using calnera.analysis.runner;
    using calnera.browser;
    using calnera.browser.commands;
    using calnera.browser.labelprovider;
    using calnera.ImageAbstraction;
    using Microsoft.Extensions.Logging;
    using AuditTrailEntry = imagecore.interop.AuditTrailEntry;
    using Range = calnera.browser.filter.Range;

    /// <summary>
    /// Copies the content of one voxel storage into another one.
    /// </summary>
    internal class VoxelStorageResultCommand : Command
    {
        private VoxelStorage m_input;
        private VoxelStorage m_output;
        private IProgressMonitor m_monitor;

        private Document m_document;
        bool m_outputIsNewFile;
        string m_executionError;
        string m_scopeId;
        uint m_revisionBefore;
        uint m_revisionAfter;
        ChannelIdentifier[] m_outputChannels;
        Bounds4D m_outputBounds;

        public VoxelStorageResultCommand(
            VoxelStorage input,
            VoxelStorage output,
            bool outputIsNewFile,
            IProgressMonitor monitor)
        {
            m_input = input;
            m_output = output;
            m_monitor = monitor;

            ChangeType = browser.commands.ChangeType.Modifying;
            PutIntoHistory = true;
            m_document = (Document)m_output.Document;
            m_outputIsNewFile = outputIsNewFile;
            m_scopeId = m_output.Scope.Id;
        }

        public string ExecutionError
        {
            get
            {
                return m_executionError;
            }
        }

        public override bool canExecute()
        {
            if (m_input == null || m_output == null)
            {
                return false;
            }

            if (m_input.IsClosed)
            {
                return false;
            }

            if (m_output.IsClosed)
            {
                return false;
            }

            return true;
        }

        public override bool canUndo()
        {
            return hasUndoSupport();
        }

        public override bool execute()
        {
            ImageStackPtr stack = m_document.TryGetImageStack();
            m_revisionBefore = stack == ImageStackPtr.Zero ? 0 : stack.GetCurrentRevision();
            try
            {
                m_revisionAfter = stack == ImageStackPtr.Zero ? 0 : stack.CreateNewRevision();
            }
            catch (Exception ex)
            {
                m_executionError = @"Unable to create stack revision";

                Log4NetCompatibility.Error(LogManager.GetLogger(typeof(VoxelStorageResultCommand)), m_executionError, ex);

                return false;
            }
            try
            {
                if (!ExecuteCore())
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                m_executionError = ex.Message;
                return false;
            }
            m_revisionAfter = stack == ImageStackPtr.Zero ? 0 : stack.GetCurrentRevision();

            m_outputChannels = m_output.Extent.Channels;
            m_outputBounds = m_output.Extent.CroppedBounds;

            m_input = null;
            m_output = null;
            m_monitor = null;
            return true;
        }

        public override bool undo()
        {
            IImage5D image;
            ImageStackPtr stack = m_document.TryGetImageStack();
            if (m_outputIsNewFile && stack == ImageStackPtr.Zero)
            {
                return true;
            }
            else if (stack == ImageStackPtr.Zero)
            {
                return false;
            }
            else
            {
                try
                {
                    stack.Undo(m_revisionBefore);

                    image = m_document.ImageContainer.GetImage(m_scopeId);
                    if (image != null)
                    {
                        m_document.fireGlobalRegionModified(image);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Log4NetCompatibility.Error(LogManager.GetLogger(typeof(VoxelStorageResultCommand)), @"Exception in VoxelStorageResultCommand.undo", ex);
                }
            }
            return false;
        }

        public override bool redo()
        {
            IImage5D image;
            ImageStackPtr stack = m_document.TryGetImageStack();
            if (m_outputIsNewFile && stack == ImageStackPtr.Zero)
            {
                return true;
            }
            else if (stack == ImageStackPtr.Zero)
            {
                return false;
            }
            else
            {
                try
                {
                    stack.Redo(m_revisionAfter);

                    image = m_document.ImageContainer.GetImage(m_scopeId);
                    if (image != null)
                    {
                        m_document.fireGlobalRegionModified(image);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Log4NetCompatibility.Error(LogManager.GetLogger(typeof(VoxelStorageResultCommand)), @"Exception in VoxelStorageResultCommand.redo", ex);
                }
            }
            return false;
        }

        public override bool hasUndoSupport()
        {
            if (m_document == null)
            {
                return false;
            }

            return
                m_outputIsNewFile ||
                m_document.TryGetImageStack() != ImageStackPtr.Zero;
        }

        public override string getDescription()
        {
            return "Analysis: Copy image data";
        }

        protected override AuditTrailEntry CreateAuditTrailEntry()
        {
            AuditTrailEntry auditTrailEntry = new AuditTrailEntry();
            IImage5D image = m_document.ImageContainer.GetImage(m_scopeId);
            const string FIRST_LAST_RANGE_FORMAT = @"{0} - {1}";

            if (image != null)
            {
                string imageSetLabel = ScopeLabelProvider.GetLabelUndecorated(image);
                auditTrailEntry.AddProperty(@"Image Set", imageSetLabel);
            }

            // write channel information
            string channelInfo;
            string channelAuditKey;
            if (m_outputChannels.Length == 1)
            {
                channelInfo = m_outputChannels[0].Name;
                channelAuditKey = @"Channel";
            }
            else
            {
                channelInfo = string.Format(
                    FIRST_LAST_RANGE_FORMAT,
                    m_outputChannels.First().Name,
                    m_outputChannels.Last().Name);
                channelAuditKey = @"Channels";
            }

            auditTrailEntry.AddProperty(channelAuditKey, channelInfo);

            // write time information
            string timeInfo;
            string timeAuditKey;
            if (m_outputBounds.SizeT == 1)
            {
                timeInfo = (m_outputBounds.T1 + 1).ToString();
                timeAuditKey = @"Time Point";
            }
            else
            {
                timeInfo = string.Format(
                    FIRST_LAST_RANGE_FORMAT,
                    m_outputBounds.T1 + 1,
                    m_outputBounds.T2 + 1);
                timeAuditKey = @"Time Points";
            }

            auditTrailEntry.AddProperty(timeAuditKey, timeInfo);

            // write depth information
            string planeInfo;
            string planeAuditKey;
            if (m_outputBounds.SizeZ == 1)
            {
                planeInfo = (m_outputBounds.Z1 + 1).ToString();
                planeAuditKey = @"Plane";
            }
            else
            {
                planeInfo = string.Format(
                    FIRST_LAST_RANGE_FORMAT,
                    m_outputBounds.Z1 + 1,
                    m_outputBounds.Z2 + 1);
                planeAuditKey = @"Planes";
            }

            auditTrailEntry.AddProperty(planeAuditKey, planeInfo);

            return auditTrailEntry;
        }

        private bool ExecuteCore()
        {
            ChannelIdentifier[] outputChannels = m_output.Extent.Channels;

            ChannelIdentifier[] inputChannels =
                outputChannels.Select(
                    outCh => m_input.Extent.Channels.First(
                        inCh => (outCh.ParentId == inCh.Id)
                    )
                ).ToArray();

            Range outputChannelRange = new Range(0, inputChannels.Length - 1);
            Range inputChannelRange = new Range(0, outputChannels.Length - 1);

            Bounds4D croppedInputBounds = m_input.Extent.CroppedBounds;
            Bounds4D croppedOutputBounds = m_output.Extent.CroppedBounds;

            CopyImageFilter copyFilter
                = new CopyImageFilter(
                    m_input,
                    inputChannels,
                    croppedInputBounds.Bounds2D,
                    croppedInputBounds.Bounds2D,
                    m_output,
                    outputChannels,
                    croppedOutputBounds.Bounds2D,
                    null);

            int te = m_output.Extent.CroppedBounds.SizeT * m_output.Extent.CroppedBounds.SizeZ;
            m_monitor.BeginTask("copy voxel result", te);

            int tN = croppedInputBounds.T1;
            for (int t = croppedOutputBounds.T1; t <= croppedOutputBounds.T2; t++)
            {
                // run filter over output planes
                int zN = croppedInputBounds.Z1;
                for (int z = croppedOutputBounds.Z1; z <= croppedOutputBounds.Z2; z++)
                {
                    SubProgressMonitor subMonitor = new SubProgressMonitor(m_monitor, 1);
                    copyFilter.Run(
                        tN,
                        zN,
                        t,
                        z,
                        subMonitor);
                    if (subMonitor.IsCanceled)
                    {
                        // In case of cancel return and stop any other code
                        // execution since this is undesired
                        return false;
                    }
                    subMonitor.Done();

                    zN++;
                }
                tN++;
            }

            return true;
        }
    }
}
