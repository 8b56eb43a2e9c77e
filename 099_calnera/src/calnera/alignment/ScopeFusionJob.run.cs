using System;
using System.Drawing;

using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.image;
using calnera.browser.jobs;

namespace calnera.alignment
{
    public partial class ScopeFusionJob
    {
        /// <summary>
        /// Resamples the moving image set (its moving frame) onto the grid of the base image set
        /// (its base frame) with the descriptor's transformation, nearest neighbour, and writes
        /// the fused image set as a new image set of the target document: with "blend same
        /// channels" channel c is the mean of both sets where the moving set covers the voxel
        /// (the base value elsewhere); otherwise the moving channels follow the base channels.
        /// </summary>
        public override JobResult run(IProgressMonitor monitor)
        {
            m_monitor = monitor;
            RegistrationDescriptor descriptor = m_registrationDescriptor;
            IImage5D baseScope = descriptor.BaseScope;
            IImage5D movingScope = descriptor.MovingScope;
            Document target = descriptor.TargetDocument ?? Document;
            if (baseScope == null || movingScope == null)
            {
                m_errorDescription = new ErrorDescription("Two image sets are needed for the fusion.");
                return JobResult.Error;
            }
            if (descriptor.HasError)
            {
                m_errorDescription = new ErrorDescription(descriptor.ErrorMessage);
                return JobResult.Error;
            }
            ScopeBasePtr basePtr = baseScope.TryGetScope();
            ScopeBasePtr movingPtr = movingScope.TryGetScope();
            if (basePtr.IsNull || movingPtr.IsNull)
            {
                m_errorDescription = new ErrorDescription("The image sets cannot be read.");
                return JobResult.Error;
            }
            bool blend = descriptor.Channels == ChannelHandling.Separate;
            int baseChannels = basePtr.ChannelCount;
            int movingChannels = movingPtr.ChannelCount;
            int channels = blend ? baseChannels : baseChannels + movingChannels;
            int baseFrame = descriptor.BaseFrame;
            int movingFrame = descriptor.MovingFrame;
            Rectangle baseRect = basePtr.GetPlaneRectangle(baseFrame, 0);
            Rectangle movingRect = movingPtr.GetPlaneRectangle(movingFrame, 0);
            int planes = basePtr.GetPlaneCount(baseFrame);
            int movingPlanes = movingPtr.GetPlaneCount(movingFrame);
            PixelSize basePixel = baseScope.PixelSize;
            PixelSize movingPixel = movingScope.PixelSize;

            // base (µm) = M * moving (µm) + t, so moving = M^-1 * (base - t)
            RegistrationTransformation transformation = descriptor.Transformation;
            double[,] inverse = calnera.geometry.transformation.AffineTransformation.Invert(transformation.Matrix);
            if (inverse == null)
            {
                m_errorDescription = new ErrorDescription("The transformation cannot be inverted.");
                return JobResult.Error;
            }

            monitor?.BeginTask("Image Set Fusion", (double)planes * channels);
            TaskName = "Image Set Fusion";
            ScopeBasePtrReference reference = new ScopeBasePtrReference();
            string scopeId = target.CreateUniqueScopeID(string.IsNullOrEmpty(descriptor.TargetScopeName) ? "FusedVolume" : descriptor.TargetScopeName);
            ScopeDescription description = new ScopeDescription(scopeId, channels, basePtr.PixelType, 1, planes, baseRect);
            AddScopeCommand addScope = new AddScopeCommand(target, reference, description);
            if (!addScope.canExecute() || !addScope.execute())
            {
                m_errorDescription = new ErrorDescription("The fused image set cannot be created.");
                return JobResult.Error;
            }
            m_addScopeCommand = addScope;
            ScopeBasePtr fused = reference.ScopePtr;
            fused.SetPixelSize(basePixel);
            fused.Name = descriptor.TargetScopeName ?? scopeId;

            int size = baseRect.Width * baseRect.Height;
            float[][] movingVolume = new float[movingPlanes][];
            for (int outChannel = 0; outChannel < channels; outChannel++)
            {
                int baseChannel = blend || outChannel < baseChannels ? outChannel : -1;
                int movingChannel = blend ? (outChannel < movingChannels ? outChannel : -1) : outChannel - baseChannels;
                if (movingChannel >= 0)
                {
                    for (int z = 0; z < movingPlanes; z++)
                        movingVolume[z] = ReadPlane(movingPtr, movingRect, movingFrame, z, movingChannel);
                }
                for (int z = 0; z < planes; z++)
                {
                    if (monitor != null && monitor.IsCanceled)
                    {
                        return JobResult.Canceled;
                    }
                    float[] values = baseChannel >= 0 ? ReadPlane(basePtr, baseRect, baseFrame, z, baseChannel) : new float[size];
                    if (movingChannel >= 0)
                    {
                        for (int y = 0; y < baseRect.Height; y++)
                        {
                            for (int x = 0; x < baseRect.Width; x++)
                            {
                                double bx = (baseRect.X + x) * basePixel.X - transformation.Offset[0];
                                double by = (baseRect.Y + y) * basePixel.Y - transformation.Offset[1];
                                double bz = z * basePixel.Z - transformation.Offset[2];
                                int mx = (int)Math.Round((inverse[0, 0] * bx + inverse[0, 1] * by + inverse[0, 2] * bz) / movingPixel.X) - movingRect.X;
                                int my = (int)Math.Round((inverse[1, 0] * bx + inverse[1, 1] * by + inverse[1, 2] * bz) / movingPixel.Y) - movingRect.Y;
                                int mz = movingPixel.Z > 0 ? (int)Math.Round((inverse[2, 0] * bx + inverse[2, 1] * by + inverse[2, 2] * bz) / movingPixel.Z) : 0;
                                if (mx < 0 || my < 0 || mz < 0 || mx >= movingRect.Width || my >= movingRect.Height || mz >= movingPlanes)
                                    continue;
                                float moving = movingVolume[mz][my * movingRect.Width + mx];
                                int i = y * baseRect.Width + x;
                                values[i] = blend && baseChannel >= 0 ? (values[i] + moving) / 2f : moving;
                            }
                        }
                    }
                    WritePlane(fused, baseRect, z, outChannel, values);
                    monitor?.Worked(1);
                }
            }
            target.fireGlobalRegionModified(reference.Scope);
            m_resultScope = reference.Scope;
            monitor?.Done();
            return JobResult.Success;
        }

        private static float[] ReadPlane(ScopeBasePtr scope, Rectangle rect, int frame, int plane, int channel)
        {
            int size = rect.Width * rect.Height;
            float[] values = new float[size];
            switch (scope.PixelType)
            {
                case PixelType.UInt8:
                    byte[] b = new byte[size];
                    scope.ReadChannelData(rect, rect, b, frame, plane, channel);
                    for (int i = 0; i < size; i++) values[i] = b[i];
                    break;
                case PixelType.UInt16:
                    ushort[] s = new ushort[size];
                    scope.ReadChannelData(rect, rect, s, frame, plane, channel);
                    for (int i = 0; i < size; i++) values[i] = s[i];
                    break;
                case PixelType.UInt32:
                    uint[] u = new uint[size];
                    scope.ReadChannelData(rect, rect, u, frame, plane, channel);
                    for (int i = 0; i < size; i++) values[i] = u[i];
                    break;
                default:
                    scope.ReadChannelData(rect, rect, values, frame, plane, channel);
                    break;
            }
            return values;
        }

        private static void WritePlane(ScopeBasePtr scope, Rectangle rect, int plane, int channel, float[] values)
        {
            int size = values.Length;
            switch (scope.PixelType)
            {
                case PixelType.UInt8:
                    byte[] b = new byte[size];
                    for (int i = 0; i < size; i++) b[i] = (byte)Math.Round(values[i]);
                    scope.WriteChannelData(b, rect, 0, plane, channel);
                    break;
                case PixelType.UInt16:
                    ushort[] s = new ushort[size];
                    for (int i = 0; i < size; i++) s[i] = (ushort)Math.Round(values[i]);
                    scope.WriteChannelData(s, rect, 0, plane, channel);
                    break;
                case PixelType.UInt32:
                    uint[] u = new uint[size];
                    for (int i = 0; i < size; i++) u[i] = (uint)Math.Round(values[i]);
                    scope.WriteChannelData(u, rect, 0, plane, channel);
                    break;
                default:
                    scope.WriteChannelData(values, rect, 0, plane, channel);
                    break;
            }
        }
    }
}
