/*
 * Connects the opacity panel to EVE render settings. Each call maps a panel channel to an EVE
 * channel through the data reader. When that channel is unmapped or lies past the render settings'
 * channel list, getters return an empty curve and setters do nothing; otherwise the call reads or
 * writes the channel's EveItf points and CTF options. Getters return the points either scaled to
 * the channel's intensity range or normalized. Setters store normalized points, rebuild the
 * opacity buffer, then raise OpacityCurveChanged followed by a Transfer model change.
 * BeginOpacityCurveChanges and EndOpacityCurveChanges bracket interactive edits.
 */
using System;
using System.Linq;
using calnera.browser.opacity;
using calnera.eve.model;
using calnera.eveviewer.OpacityHandling;

namespace calnera.eveviewer.OpacityHandling
{
    internal class OpacityCurveProvider : calnera.browser.opacity.IOpacityCurveProvider
    {
        #region   // Fields //

        private EveViewerModel m_eveViewModel;

        #endregion // Fields //

        #region   // Constructors //

        public OpacityCurveProvider(EveViewerModel eveModel)
        {
            m_eveViewModel = eveModel;
        }

        #endregion // Constructors //

        #region   // Public Properties //        

        /// <summary>
        /// The EVE view model itself serves as the browser's stack view model.
        /// </summary>
        public calnera.browser.StackViewModel StackViewModel
        {
            get { return m_eveViewModel; }
        }

        #endregion // Public Properties //

        #region   // Public Methods //


        public OpacityCurve GetOpacityCurve(int channel)
        {
            int? eveChannel = m_eveViewModel.DataReader.GetEveChannel(channel);

            // The count check keeps the index into GetChannels() below in range.
            if (eveChannel == null || eveChannel.Value >= m_eveViewModel.InternalModel.RenderSettings.GetChannels().Count)
            {
                return OpacityCurve.Empty;
            }

            var channelSettings = m_eveViewModel.InternalModel.RenderSettings.GetChannels()[eveChannel.Value];

            // The cast to EveItf throws if a channel carries another ITF type. Points are mapped
            // onto MinIntensity..MaxIntensity, and Y is divided by 255 for the panel.
            return new OpacityCurve(AtfPresets.MapToRange(((EveItf)channelSettings.ITF).NormalizedOpacityPoints, channelSettings.MinIntensity, channelSettings.MaxIntensity)
              .Select(p => new calnera.browser.opacity.OpacityCurve.Sample(p.X, p.Y / 255))
              .ToArray()) { CtfMapping = ConvertCtfMapping(channelSettings.CtfMapping), InvertCtf = channelSettings.InvertCtf };
        }

        public OpacityCurve GetNormalizedOpacityCurve(int channel)
        {
            int? eveChannel = m_eveViewModel.DataReader.GetEveChannel(channel);

            if (eveChannel == null || eveChannel.Value >= m_eveViewModel.InternalModel.RenderSettings.GetChannels().Count)
            {
                return OpacityCurve.Empty;
            }

            var channelSettings = m_eveViewModel.InternalModel.RenderSettings.GetChannels()[eveChannel.Value];

            // Unlike GetOpacityCurve, the points pass through unchanged.
            return new OpacityCurve(((EveItf)channelSettings.ITF).NormalizedOpacityPoints
              .Select(p => new calnera.browser.opacity.OpacityCurve.Sample(p.X, p.Y))
              .ToArray()) { CtfMapping = ConvertCtfMapping(channelSettings.CtfMapping), InvertCtf = channelSettings.InvertCtf };
        }

        /// <summary>
        /// Values outside the panel enum fall back to intensity mapping.
        /// </summary>
        private static calnera.browser.opacity.CtfMapping ConvertCtfMapping(calnera.eve.CtfMapping mapping)
        {
            // The opacity panel's mappings (intensity, x, y, z axis) stand in the engine's order.
            return Enum.IsDefined(typeof(calnera.browser.opacity.CtfMapping), (int)mapping) ? (calnera.browser.opacity.CtfMapping)(int)mapping : calnera.browser.opacity.CtfMapping.CTF_MODE_INTENSITY;
        }
        /// <summary>
        /// A plain cast with no range check.
        /// </summary>
        private static eve.CtfMapping ConvertCtfMapping(calnera.browser.opacity.CtfMapping mapping)
        {
            return (eve.CtfMapping)(int)mapping;
        }

        public void SetOpacityCurve(int channel, OpacityCurve curve)
        {
            int? eveChannel = m_eveViewModel.DataReader.GetEveChannel(channel);

            if (eveChannel == null || eveChannel.Value >= m_eveViewModel.InternalModel.RenderSettings.GetChannels().Count)
            {
                return;
            }

            var channelSettings = m_eveViewModel.InternalModel.RenderSettings.GetChannels()[eveChannel.Value];
            float minInt = channelSettings.MinIntensity;
            float range = channelSettings.MaxIntensity - minInt;

            // Turns each sample location into its fraction of the channel's range: min 100, max
            // 500 and location 300 give 0.5. Sample values are kept as given. If MaxIntensity
            // equals MinIntensity, the float division yields infinity or NaN instead of throwing.
            var points = curve.Samples.Select(s => new System.Drawing.PointF((float)(s.Location - minInt) / range, (float)s.Value)).ToArray();

            var eveItf = (EveItf)channelSettings.ITF;
            // The points must be set before buildATF so that the rebuilt opacity bytes and
            // pre-integration table reflect them.
            eveItf.NormalizedOpacityPoints = points;
            channelSettings.ITF.applyITF(eveItf);
            eveItf.buildATF();
            channelSettings.InvertCtf = curve.InvertCtf;
            channelSettings.CtfMapping = ConvertCtfMapping(curve.CtfMapping);            

            // Listeners receive the curve as passed in, and only afterwards is the model told that
            // the transfer function changed.
            OpacityCurveChanged?.Invoke(this, new OpacityCurveChangedEventArgs(channel, curve));
            m_eveViewModel.InternalModel.RaiseModelChanges(EveModelChanges.Transfer);
        }

        /// <summary>
        /// Follows the same sequence as SetOpacityCurve, but sample locations are taken as already
        /// normalized.
        /// </summary>
        public void SetNormalizedOpacityCurve(int channel, OpacityCurve curve)
        {
            int? eveChannel = m_eveViewModel.DataReader.GetEveChannel(channel);

            if (eveChannel == null || eveChannel.Value >= m_eveViewModel.InternalModel.RenderSettings.GetChannels().Count)
            {
                return;
            }

            var channelSettings = m_eveViewModel.InternalModel.RenderSettings.GetChannels()[eveChannel.Value];

            var points = curve.Samples.Select(s => new System.Drawing.PointF((float)s.Location, (float)s.Value)).ToArray();

            var eveItf = (EveItf)channelSettings.ITF;
            eveItf.NormalizedOpacityPoints = points;
            channelSettings.ITF.applyITF(eveItf);
            eveItf.buildATF();
            channelSettings.InvertCtf = curve.InvertCtf;
            channelSettings.CtfMapping = ConvertCtfMapping(curve.CtfMapping);
            OpacityCurveChanged?.Invoke(this, new OpacityCurveChangedEventArgs(channel, curve));
            m_eveViewModel.InternalModel.RaiseModelChanges(EveModelChanges.Transfer);
        }

        public bool AllowAxisMapping { get { return true; } }

        /// <summary>
        /// Notifies EVE about changes applied to a channel opacity curve.
        /// </summary>
        public void NotifyOpacityCurvesChanged(int channel)
        {
            var scope = m_eveViewModel.getScope();
            if (scope == null)
            {
                return;
            }

            // ALL_CHANNELS expands to every channel index of the scope, and a single channel
            // becomes a one-item sequence.
            foreach (var c in channel == calnera.browser.ColorSettingsEventArgs.ALL_CHANNELS ? Enumerable.Range(0, scope.Bounds.SizeC) : Enumerable.Repeat(channel, 1))
            {
                var eveChannel = m_eveViewModel.DataReader.GetEveChannel(c);
                if (eveChannel == null) { continue; }
                if (eveChannel.Value >= m_eveViewModel.InternalModel.RenderSettings.GetChannels().Count) { continue; }
                // Passes a null curve, so handlers that need the curve read it back through the
                // getters.
                OpacityCurveChanged?.Invoke(this, new OpacityCurveChangedEventArgs(c, null));
            }
        }

        /// <summary>
        /// Informs EVE that the channel opacity curve(s) are about to change.
        /// </summary>
        public void BeginOpacityCurveChanges()
        {
            // Pair with EndOpacityCurveChanges.
            m_eveViewModel.InternalModel.StartInteractiveOperation();
        }

        /// <summary>
        /// Informs EVE that the channel opacity curve(s) were changed.
        /// </summary>
        public void EndOpacityCurveChanges()
        {
            // Ends the interactive operation before raising a RenderMode change.
            m_eveViewModel.InternalModel.EndInteractiveOperation();
            m_eveViewModel.InternalModel.RaiseModelChanges(EveModelChanges.RenderMode);
        }

        #endregion // Public Methods //

        /// <summary>
        /// Raised by both setters and by NotifyOpacityCurvesChanged.
        /// </summary>
        public event EventHandler<OpacityCurveChangedEventArgs> OpacityCurveChanged;
    }
}
