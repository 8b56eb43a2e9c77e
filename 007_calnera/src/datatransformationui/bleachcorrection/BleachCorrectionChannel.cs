/*
 * Holds one channel's bleach-correction choices and turns them into a ChannelSettings. The fitting
 * method is read from the parent model, and fitting parameters are passed on only when manual
 * fitting is on.
 */
using System;
using System.Linq;
using calnera.datatransformation.bleachcorrection;

namespace calnera.datatransformationui.bleachcorrection
{
    class BleachCorrectionChannel
    {

        private BleachCorrectionModel m_parent;
        
        public int Channel;
        public double? Threshold;
        public Double[] ManualParameter;
        public Double[] AutoFittingParameter;
        public bool ManualFitting;
        public ChannelAction Action = ChannelAction.ApplyUntilThreshold;

        public BleachCorrectionChannel(BleachCorrectionModel parent, int channel)
        {
            m_parent = parent;
            Channel = channel;
            Threshold = null;
            ManualParameter = null;
            ManualFitting = false;
            AutoFittingParameter = null;
        }

        /// <summary>
        /// Every channel of one model reports the same method, and this getter needs a non-null
        /// parent.
        /// </summary>
        public BleachCorrectionMethod Method { get => m_parent.Method; }

        public static Double[] GetDefaultParameter()
        {
            // Each call builds a new array, so a caller may change it freely.
            return new Double[] { 0.1, -0.1, 0.0 };
        }

        public ChannelSettings ToSettings()
        {
            var settings = new ChannelSettings() { Channel = Channel, Threshold = Threshold, Action = Action };
            // When manual fitting is off, AutoFittingParameter is not copied and Parameters stays
            // null. When it is on, ToArray copies ManualParameter, so later edits to this channel
            // leave the returned settings unchanged.
            if (ManualFitting)
                settings.Parameters = ManualParameter == null ? null : ManualParameter.ToArray();
            else
                settings.Parameters = null;
            return settings;
        }

    }
}
