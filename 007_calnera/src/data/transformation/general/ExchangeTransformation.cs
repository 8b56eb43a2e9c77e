/*
 * Swaps two dimensions of a multi-dimensional image tile by tile: channels with frames, channels
 * with planes, frames with planes, or channels with the components of a pixel type. The target
 * scope comes from the source range with two counts exchanged. restrictTransformationRange and
 * inverseTransform map a requested result subset back onto source indices. During tiling,
 * copyRegion either reads one source channel at the swapped indices given by transform and writes
 * it unchanged, or splits or merges pixel components through a pair of native buffers. After the
 * base tiling returns, channel, frame and plane names are moved to their new dimension by rename
 * commands on the target document.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Linq;
using imagecore.interop;
using calnera.ImageAbstraction;
using calnera.browser.commands;
using calnera.browser.labelprovider;
using calnera.data.transformation.util;
using calnera.data.transformation.geometry;

namespace calnera.data.transformation.general
{
    internal class ExchangeTransformation : TiledDataTransformation
    {
        #region Properties

        /// <summary>
        /// Selects which pair of dimensions is exchanged; every override below branches on it.
        /// </summary>
        public ExchangeMode ExchangeMode { get; set; }

        #endregion


        #region Constructors

        public ExchangeTransformation()
        {
            Description = "Swapping Data";
            // A transformation built without properties swaps frames and planes.
            ExchangeMode = ExchangeMode.FRAMESPLANES;
        }

        #endregion


        #region Transformation equals

        /// <summary>
        /// Two instances count as equal when both are exchange transformations with the same mode;
        /// no other state is compared.
        /// </summary>
        public override bool equalsTransformation(DataTransformation transformation)
        {
            if (transformation == null)
            {
                return false;
            }

            if (!(transformation is ExchangeTransformation))
            {
                return false;
            }

            if (((ExchangeTransformation)transformation).ExchangeMode != this.ExchangeMode)
            {
                return false;
            }

            return true;
        }

        #endregion


        #region Validation

        public override bool validateParameters(System.Text.StringBuilder error)
        {
            // Only the components mode is restricted; the three dimension swaps always pass.
            if (this.ExchangeMode != ExchangeMode.CHANNELSCOMPONENTS)
            {
                return true;
            }

            // A compound source is split into its components, so its channel count does not
            // matter.
            if (m_sourceRange.Image.PixelType.Info().IsCompound)
            {
                return true;
            }

            // A scalar source is merged into one multi-component channel, so the channel count has
            // to match a component count; with 5 channels the message is appended and false is
            // returned.
            var channelCount = m_sourceRange.Channels.Count;
            if (channelCount == 2 || channelCount == 3 || channelCount == 4 || channelCount == 6)
            {
                return true;
            }

            error.AppendLine("The swapping of channels and components is only supported for images with 2, 3, 4 or 6 channels.");
            return false;
        }

        #endregion

        #region Transformation meta data

        public override void fillAuditTrailEntry(AuditTrailEntry entry)
        {
            // The mode is recorded as the text produced by the description converter.
            entry.AddProperty("Swapping mode", new ExchangeModeEnumConverter().ConvertToInvariantString(ExchangeMode));
        }

        internal override ScopeDescription createFullScopeDescription()
        {
            // Starts from the source counts and exchanges two of them; with 3 channels, 5 frames
            // and 10 planes, CHANNELSFRAMES gives 5 channels, 3 frames and 10 planes.
            var channels = m_sourceRange.Channels.Count;
            var frames = m_sourceRange.Frames.Count;
            var planes = m_sourceRange.Planes.Count;
            var pixelType = m_sourceRange.Image.PixelType;

            switch (ExchangeMode)
            {
                case ExchangeMode.CHANNELSFRAMES:
                    channels = frames;
                    // The source count is read again because the local channels was already
                    // overwritten on the line before; the same holds in the next two cases.
                    frames = m_sourceRange.Channels.Count;
                    break;

                case ExchangeMode.CHANNELSPLANES:
                    channels = planes;
                    planes = m_sourceRange.Channels.Count;
                    break;

                case ExchangeMode.FRAMESPLANES:
                    frames = planes;
                    planes = m_sourceRange.Frames.Count;
                    break;

                case ExchangeMode.CHANNELSCOMPONENTS:
                    // Compound source: each component becomes its own channel of the component
                    // type, so a three-component pixel gives three channels.
                    if (m_sourceRange.Image.PixelType.Info().IsCompound)
                    {
                        channels = m_sourceRange.Image.PixelType.Info().ComponentCount;
                        pixelType = m_sourceRange.Image.PixelType.Info().ComponentType;
                    }
                    else
                    {
                        // Scalar source: all channels collapse into one, whose pixel type is
                        // picked from the channel count; three Gray16 channels give one Bgr48
                        // channel.
                        channels = 1;
                        switch (m_sourceRange.Channels.Count)
                        {
                            case 2:
                                pixelType = PixelType.Invalid; // RG16: the image core has no two-component type
                                break;
                            case 3:
                                pixelType = m_sourceRange.Image.PixelType switch
                                {
                                    PixelType.Gray8  => PixelType.Bgr24,
                                    PixelType.Gray16 => PixelType.Bgr48,
                                    _                => PixelType.Invalid // RGBC16: no such type in the image core
                                };
                                break;
                            case 4:
                                pixelType = PixelType.Bgra32;
                                break;
                            case 6:
                                pixelType = PixelType.Invalid; // RGBCCCC16: no such type in the image core
                                break;
                        }
                    }
                    break;
            }

            // Bounds and pixel size are copied unchanged because no mode touches x or y.
            return new ScopeDescription("temporary", channels, pixelType, frames, planes, m_sourceRange.Bounds)
            {
                PixelSize = m_sourceRange.Image.PixelSize
            };
        }

        internal override void restrictTransformationRange()
        {
            // Clones the source range and narrows its bounds, planes, channels and frames, so that
            // only the source data behind the requested result subset is read.
            var range = m_sourceRange.clone();
            range.Bounds = m_resultSubSet.Bounds;

            switch (ExchangeMode)
            {
                case ExchangeMode.CHANNELSFRAMES:
                    // Each source dimension is narrowed by the result dimension it was moved to:
                    // source channels by result frames, and source frames by result channels.
                    range.Planes = ExtractRange(m_sourceRange.Planes, m_resultSubSet.Planes);
                    range.Channels = ExtractRange(m_sourceRange.Channels, m_resultSubSet.Frames);
                    range.Frames = ExtractRange(m_sourceRange.Frames, m_resultSubSet.Channels);
                    break;
                case ExchangeMode.CHANNELSPLANES:
                    range.Planes = ExtractRange(m_sourceRange.Planes, m_resultSubSet.Channels);
                    range.Channels = ExtractRange(m_sourceRange.Channels, m_resultSubSet.Planes);
                    range.Frames = ExtractRange(m_sourceRange.Frames, m_resultSubSet.Frames);
                    break;
                case ExchangeMode.FRAMESPLANES:
                    range.Planes = ExtractRange(m_sourceRange.Planes, m_resultSubSet.Frames);
                    range.Channels = ExtractRange(m_sourceRange.Channels, m_resultSubSet.Channels);
                    range.Frames = ExtractRange(m_sourceRange.Frames, m_resultSubSet.Planes);
                    break;
                case ExchangeMode.CHANNELSCOMPONENTS:
                    // Components mode leaves all three dimensions in place, so each one is
                    // narrowed by its own result subset.
                    range.Planes = ExtractRange(m_sourceRange.Planes, m_resultSubSet.Planes);
                    range.Channels = ExtractRange(m_sourceRange.Channels, m_resultSubSet.Channels);
                    range.Frames = ExtractRange(m_sourceRange.Frames, m_resultSubSet.Frames);
                    break;
            }

            setTransformationRange(range);
        }

        /// <summary>
        /// Maps a result volume back to the source: x and y pass through, and z becomes the span of
        /// source planes, taken from whichever result dimension holds them.
        /// </summary>
        internal override BoxInt inverseTransform(BoxInt volume)
        {
            // only xy-plane is kept

            var min = 0;
            // Channels and components take the plane range, since that mode leaves frames and
            // planes where they are.
            var max = 1;

            switch (ExchangeMode)
            {
                case ExchangeMode.CHANNELSFRAMES:
                    // Source planes stay planes in this mode.
                    min = m_resultSubSet.Planes.Min();
                    max = m_resultSubSet.Planes.Max();
                    break;

                case ExchangeMode.CHANNELSPLANES:
                    // Source planes became result channels, so the channel subset gives the z
                    // range.
                    min = m_resultSubSet.Channels.Min();
                    max = m_resultSubSet.Channels.Max();
                    break;

                case ExchangeMode.FRAMESPLANES:
                    // Source planes became result frames, so the frame subset gives the z range.
                    min = m_resultSubSet.Frames.Min();
                    max = m_resultSubSet.Frames.Max();
                    break;

                case ExchangeMode.CHANNELSCOMPONENTS:
                    min = m_resultSubSet.Planes.Min();
                    max = m_resultSubSet.Planes.Max();
                    break;
            }

            // Adding one puts the upper z bound one past the last index; result planes 2 to 4 give
            // z from 2 to 5.
            return new BoxInt(volume.Lower.X, volume.Lower.Y, min, volume.Upper.X, volume.Upper.Y, max + 1);
        }

        #endregion


        #region Transformation

        protected override void tiling(IProgressMonitor monitor)
        {
            // Data is copied by the base tiling first and names are transferred afterwards;
            // components mode transfers no names.
            base.tiling(monitor);

            // copy dimension names
            switch (ExchangeMode)
            {
                case ExchangeMode.CHANNELSFRAMES:
                    copyChannelFrameInformation(monitor);
                    break;
                case ExchangeMode.CHANNELSPLANES:
                    copyChannelPlaneInformation(monitor);
                    break;
                case ExchangeMode.FRAMESPLANES:
                    copyFramePlaneInformation(monitor);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Source channel names become frame names, and source frame labels become channel names.
        /// Each plane keeps its label only when that label is the same in every source frame.
        /// </summary>
        protected void copyChannelFrameInformation(IProgressMonitor monitor)
        {
            // transform
            var channelIndex = 0;
            foreach (var channel in m_sourceRange.Channels)
            {
                // On cancel the method returns at once and leaves the names set so far in place.
                if (monitor.IsCanceled) { return; }

                // The name is looked up by source channel number but written at the running
                // position, so source channels 2 and 5 become target frames 0 and 1.
                setFrameName((uint)channelIndex, getChannelName(channel));

                channelIndex++;
            }

            var frameIndex = 0;
            foreach (var frame in m_sourceRange.Frames)
            {
                if (monitor.IsCanceled) { return; }

                setChannelName((uint)frameIndex, getFrameName(frame));

                frameIndex++;
            }

            var planeIndex = 0;
            foreach (var plane in m_sourceRange.Planes)
            {
                if (monitor.IsCanceled) { return; }

                if (checkPlaneName(plane))
                {
                    // The target frame count equals the source channel count, so the plane name is
                    // written into each of those frames. The label is read from the first source
                    // frame, which checkPlaneName has shown to match all the others.
                    setPlaneNameForFrames((uint)m_sourceRange.Channels.Count, (uint)planeIndex, getPlaneName(m_sourceRange.Frames.First, plane));
                }

                planeIndex++;
            }
        }

        /// <summary>
        /// Source channel names become plane names, and consistent plane labels become channel
        /// names.
        /// </summary>
        protected void copyChannelPlaneInformation(IProgressMonitor monitor)
        {
            // transform
            var channelIndex = 0;
            foreach (var channel in m_sourceRange.Channels)
            {
                if (monitor.IsCanceled) { return; }

                // Frames are not swapped here, so each channel name is written as a plane name
                // into as many frames as the source has.
                setPlaneNameForFrames((uint)m_sourceRange.Frames.Count, (uint)channelIndex, getChannelName(channel));

                channelIndex++;
            }

            var planeIndex = 0;
            foreach (var plane in m_sourceRange.Planes)
            {
                if (monitor.IsCanceled) { return; }

                if (checkPlaneName(plane))
                {
                    // Inconsistent plane labels are skipped, and that target channel keeps its own
                    // name.
                    setChannelName((uint)planeIndex, getPlaneName(m_sourceRange.Frames.First, plane));
                }

                planeIndex++;
            }
        }

        /// <summary>
        /// Source frame labels become plane names, and consistent plane labels become frame names.
        /// </summary>
        protected void copyFramePlaneInformation(IProgressMonitor monitor)
        {
            // transform
            var frameIndex = 0;
            foreach (var frame in m_sourceRange.Frames)
            {
                if (monitor.IsCanceled) { return; }

                // Target frames are the source planes, so the name is repeated across as many
                // frames as there are source planes.
                setPlaneNameForFrames((uint)m_sourceRange.Planes.Count, (uint)frameIndex, getFrameName(frame));

                frameIndex++;
            }

            var planeIndex = 0;
            foreach (var plane in m_sourceRange.Planes)
            {
                if (monitor.IsCanceled) { return; }

                if (checkPlaneName(plane))
                {
                    setFrameName((uint)planeIndex, getPlaneName(m_sourceRange.Frames.First, plane));
                }

                planeIndex++;
            }
        }

        /// <summary>
        /// Called for each target tile with target frame, plane and channel indices; it writes
        /// nothing once the monitor is cancelled.
        /// </summary>
        protected override void copyRegion(IProgressMonitor monitor, Rectangle targetBounds, int targetFrame, int targetPlane, int targetChannel)
        {
            if (monitor.IsCanceled)
            {
                return;
            }

            if (this.ExchangeMode == ExchangeMode.CHANNELSCOMPONENTS)
            {
                // exchange channels with components
                if (m_sourceRange.Image.PixelType.Info().IsCompound)
                {
                    copyChannelFromComponentRegion(monitor, targetBounds, targetFrame, targetPlane, targetChannel);
                }
                else
                {
                    copyChannelToComponentRegion(monitor, targetBounds, targetFrame, targetPlane, targetChannel);
                }
            }
            else
            {
                // target data
                var data = m_sourceRange.Image.PixelType.Info().CreateArray(targetBounds.Width * targetBounds.Height);

                // source positions
                transform(targetFrame, targetPlane, targetChannel, out var frame, out var plane, out var channel);

                // read channel (target bounds equals source bounds)
                m_input.ReadChannelData(targetBounds, data, plane, frame, channel);

                // write tile
                m_output.WriteChannelData(data, targetBounds, targetPlane, targetFrame, targetChannel);
            }
        }

        /// <summary>
        /// Splits one compound source channel into ComponentCount scalar target channels. With
        /// three components, target channel 0 reads source channel 0 and writes target channels 0,
        /// 1 and 2, while the calls for targets 1 and 2 return at once.
        /// </summary>
        private void copyChannelFromComponentRegion(IProgressMonitor monitor, Rectangle targetBounds, int targetFrame, int targetPlane, int targetChannel)
        {
            var sourcePixelTypeInfo = m_sourceRange.Image.PixelType.Info();

            // sub channel positions
            var channel = targetChannel / sourcePixelTypeInfo.ComponentCount;

            // not for me
            if ((targetChannel % sourcePixelTypeInfo.ComponentCount) > 0)
            {
                return;
            }

            using (var sourceBuffer = new NativeImageBuffer(m_sourceRange.Image.PixelType, targetBounds.Width, targetBounds.Height, 1, 1))
            {
                sourceBuffer.Allocate();


                using (var targetBuffer = new NativeImageBuffer(m_targetScope.PixelType, targetBounds.Width, targetBounds.Height, 1, 1))
                {
                    targetBuffer.Allocate();

                    // The generic writer is closed over the native struct types at run time,
                    // because the pixel types are only known from the image.
                    var componentWriter = (IComponentWriter)Activator.CreateInstance(typeof(ComponentWriter<,>).MakeGenericType(
                        sourcePixelTypeInfo.ComponentType.Info().NativePixelStructType,
                        m_targetScope.PixelType.Info().NativePixelStructType),
                        /*x*/sourcePixelTypeInfo.ComponentCount, /*y*/1);

                    // Frame and plane are not swapped in this mode, so the target indices address
                    // the source directly.
                    m_input.readChannelData(targetBounds, sourceBuffer.DataPtr, sourceBuffer.BufferSize, targetPlane, targetFrame, channel);

                    for (var component = 0; component < sourcePixelTypeInfo.ComponentCount; component++)
                    {
                        // Extracts one component into the scalar buffer, which is written out
                        // before the next component overwrites it.
                        componentWriter.WriteComponent(sourceBuffer, component, targetBuffer, 0);
                        m_output.writeChannelData(targetBuffer.DataPtr, targetBuffer.BufferSize, targetBounds, targetPlane, targetFrame, targetChannel + component);
                    }
                }
            }
        }

        /// <summary>
        /// Merges scalar source channels into one multi-component target channel; Gray8 source
        /// channels 0, 1 and 2 fill components 0, 1 and 2 of a Bgr24 pixel.
        /// </summary>
        private void copyChannelToComponentRegion(IProgressMonitor monitor, Rectangle targetBounds, int targetFrame, int targetPlane, int targetChannel)
        {
            using (var sourceBuffer = new NativeImageBuffer(m_sourceRange.Image.PixelType, targetBounds.Width, targetBounds.Height, 1, 1))
            {
                sourceBuffer.Allocate();

                using (var targetBuffer = new NativeImageBuffer(m_targetScope.PixelType, targetBounds.Width, targetBounds.Height, 1, 1))
                {
                    targetBuffer.Allocate();

                    var targetPixelTypeInfo = m_targetScope.PixelType.Info();

                    var componentWriter = (IComponentWriter)Activator.CreateInstance(typeof(ComponentWriter<,>).MakeGenericType(
                        m_sourceRange.Image.PixelType.Info().NativePixelStructType,
                        targetPixelTypeInfo.ComponentType.Info().NativePixelStructType),
                        /*x*/1, /*y*/targetPixelTypeInfo.ComponentCount);

                    for (var component = 0; component < targetPixelTypeInfo.ComponentCount; component++)
                    {
                        // The component index is passed directly as the source channel number, and
                        // the source buffer is refilled for each component.
                        m_input.readChannelData(targetBounds, sourceBuffer.DataPtr, sourceBuffer.BufferSize, targetPlane, targetFrame, component);
                        componentWriter.WriteComponent(sourceBuffer, 0, targetBuffer, component);
                    }

                    // The assembled buffer is written once, after all components are in place.
                    m_output.writeChannelData(targetBuffer.DataPtr, targetBuffer.BufferSize, targetBounds, targetPlane, targetFrame, targetChannel);
                }
            }
        }

        /// <summary>
        /// Gives the source frame, plane and channel for a target index triple by reading the input
        /// lists at the swapped positions; with CHANNELSFRAMES, target channel 1 reads
        /// m_input.Frames[1]. copyRegion calls it only for the three dimension swaps, and in
        /// components mode all outputs stay zero.
        /// </summary>
        internal void transform(int targetFrame, int targetPlane, int targetChannel, out int frame, out int plane, out int channel)
        {
            frame = 0;
            plane = 0;
            channel = 0;
            switch (ExchangeMode)
            {
                case ExchangeMode.CHANNELSFRAMES:
                    frame = m_input.Frames[targetChannel];
                    channel = m_input.Channels[targetFrame];
                    plane = m_input.Planes[targetPlane];
                    break;
                case ExchangeMode.CHANNELSPLANES:
                    channel = m_input.Channels[targetPlane];
                    plane = m_input.Planes[targetChannel];
                    frame = m_input.Frames[targetFrame];
                    break;
                case ExchangeMode.FRAMESPLANES:
                    channel = m_input.Channels[targetChannel];
                    plane = m_input.Planes[targetFrame];
                    frame = m_input.Frames[targetPlane];
                    break;
                default:
                    break;
            }
        }

        private string getChannelName(int channel)
        {
            var channelSettings = m_sourceRange.Image.GetChannelSettings(channel);
            return channelSettings.Name;
        }

        private void setChannelName(uint channel, string name)
        {
            // Blank names are skipped, so the target keeps the name it already had.
            if (String.IsNullOrWhiteSpace(name))
            {
                return;
            }

            var command = new RenameChannelCommand(m_targetDocument, m_targetScope, (int)channel, name);
            // A command that cannot execute is dropped without notice; the other setters behave
            // the same way.
            if (command.canExecute())
            {
                command.execute();
            }
        }

        private string getFrameName(int frame)
        {
            // Frame names are the tick labels of the source image.
            return TickLabelProvider.GetLabel(m_sourceRange.Image, frame);
        }

        private void setFrameName(uint frame, string name)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                return;
            }

            var command = new RenameFrameCommand(m_targetDocument, m_targetScope, (int)frame, name);
            if (command.canExecute())
            {
                command.execute();
            }
        }

        /// <summary>
        /// True when the plane label is the same in every source frame, and also when there is at
        /// most one frame; two null labels count as equal.
        /// </summary>
        private bool checkPlaneName(int plane)
        {
            bool first = true;
            String currentName = null;

            foreach (var frame in m_sourceRange.Frames)
            {
                var name = getPlaneName(frame, plane);
                if (first)
                {
                    currentName = name;
                    first = false;
                }
                else
                {
                    // The first mismatch ends the scan, because one difference already rules out a
                    // shared name.
                    if (!String.Equals(currentName, name))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private string getPlaneName(int frame, int plane)
        {
            return PlaneLabelProvider.GetLabel(m_sourceRange.Image, frame, plane);
        }

        /// <summary>
        /// Writes one plane name into target frames 0 to frameCount minus 1.
        /// </summary>
        private void setPlaneNameForFrames(uint frameCount, uint plane, string name)
        {
            // Checking here returns before the loop; setPlaneName repeats the check for direct
            // callers.
            if (String.IsNullOrWhiteSpace(name))
            {
                return;
            }

            for (uint frame = 0; frame < frameCount; frame++)
            {
                setPlaneName(frame, plane, name);
            }
        }

        private void setPlaneName(uint frame, uint plane, string name)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                return;
            }

            var command = new RenamePlaneCommand(m_targetDocument, m_targetScope, (int)frame, (int)plane, name);
            if (command.canExecute())
            {
                command.execute();
            }
        }
        #endregion
    }
}
